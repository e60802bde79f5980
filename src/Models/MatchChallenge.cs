/*
 * Holds one challenge text and has no Firestore field mapping attributes.
 */
using Plugin.CloudFirestore.Attributes;
using Newtonsoft.Json;

namespace ZenroTix.Models
{
    public class MatchChallenge : BaseModel
    {
        public string Text { get; set; }
    }
}
