/*
 * Holds a single count read from a Firestore field named count.
 */
using Plugin.CloudFirestore.Attributes;

namespace ZenroTix.Models
{
    public class ChallengePackCount
    {
        [MapTo("count")]
        public int Count { get; set; }
    }
}
