/*
 * One confession prompt read from Firestore by text and order; HasPartnerAnswered and UpgradeCard
 * are held only in memory.
 */
using Plugin.CloudFirestore.Attributes;

namespace ZenroTix.Models
{
    public class Confession : BaseModel
    {
        [MapTo("text")] public string QuestionText {get; set;}
        [MapTo("order")] public int Order { get; set; }
        [Ignored] public bool HasPartnerAnswered {get; set;}
        [Ignored] public bool UpgradeCard {get; set;}
    }

}
