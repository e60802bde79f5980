/*
 * Answer document in the community-confession-answers Firestore collection. It is tied to a
 * confession by its order number and carries a rank and an answer time. All its properties are
 * plain and raise no change notices.
 */
using Plugin.CloudFirestore;
using Plugin.CloudFirestore.Attributes;
using System;

namespace ZenroTix.Models
{
    public class CommunityConfessionAnswer : BaseModel
    {
        public static string CollectionPath = "community-confession-answers";

        [Id]
        public string Id { get; set; }

        [MapTo("confession_order")]
        public int ConfessionOrder { get; set; }

        [MapTo("answer")]
        public string Answer { get; set; }

        [MapTo("stripped_answer")]
        public string StrippedAnswer { get; set; }

        [MapTo("date_answered")]
        public DateTimeOffset DateAnswered { get; set; }

        [MapTo("rank")]
        public int Rank { get; set; }
    }
}
