/*
 * A wink stored in the Firestore "winks" collection and in a local SQLite table, sent from one
 * user ID to another and tied to a question and category.
 */
using System;
using Plugin.CloudFirestore;
using Plugin.CloudFirestore.Attributes;
using SQLite;

namespace ZenroTix.Models
{
    public class Wink : BaseModel, IEntity
    {
        public static string CollectionPath = "winks";

        /// <summary>
        /// LocalId is the SQLite key and Firestore skips it; ID is the Firestore document ID.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        [Ignored]
        public int LocalId { get; set; }

        [Id]
        public string ID {get;set;}

        [MapTo("text")]
        public string Text {get;set;}

        /// <summary>
        /// [ServerTimestamp] asks Firestore to fill date_sent with the server time. SQLite skips
        /// this field and keeps DateSent and the seconds and nanoseconds fields instead, which
        /// Firestore ignores.
        /// </summary>
        [Ignore]
        [ServerTimestamp]
        [MapTo("date_sent")]
        public Timestamp ServerDateSent {get;set;}
        [Ignored]
        public DateTime DateSent {get;set;}
        [Ignored]
        public long TimestampSeconds {get;set;}
        [Ignored]
        public int TimestampNanoseconds {get;set;}

        [MapTo("to_user_id")]
        public string ToUserId {get;set;}

        [MapTo("from_user_id")]
        public string FromUserId {get;set;}

        [MapTo("question_id")]
        public string QuestionId {get;set;}

        [MapTo("category_id")]
        public string CategoryId {get;set;}


        [MapTo("command_text")]
        public string CommandText {get;set;}

        [MapTo("has_read")]
        public bool HasRead {get;set;}
    }
}
