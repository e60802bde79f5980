/*
 * A user's answer to a confession, stored in "confession-answers" with the prompt text, the
 * answering user and partner IDs, a Firestore Timestamp and the confession's order.
 * HasPartnerAnswered is not mapped to Firestore.
 */
using Plugin.CloudFirestore;
using Plugin.CloudFirestore.Attributes;

namespace ZenroTix.Models
{
    public class ConfessionAnswer : BaseModel
    {
        public static string CollectionPath = "confession-answers";
        [Id]
        public string Id {get; set;}
        [MapTo("text")] public string QuestionText {get; set;}
        [MapTo("answer")] public string Answer {get; set;}
        [MapTo("user_id")] public string UserId {get; set;}
        [MapTo("partner_id")] public string PartnerId {get; set;}
        [MapTo("date_answered")] public Timestamp DateAnswered {get; set;}
        [MapTo("confession_order")] public int ConfessionOrder {get; set;}
        [Ignored] public bool HasPartnerAnswered { get; set;}
    }
}
