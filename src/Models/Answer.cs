/*
 * Describes one answer record that lives in two stores: the Firestore "answers" collection and a
 * local SQLite table "Answer". Firestore reads MapTo, Id and Ignored, while SQLite reads Table,
 * PrimaryKey and Ignore, so each property's attributes decide which store sees it. QuestionText
 * and Intensity notify bound views through BaseModel.SetProperty; the other properties are plain.
 */
using System;
using Plugin.CloudFirestore;
using Plugin.CloudFirestore.Attributes;
using SQLite;

namespace ZenroTix.Models
{
    [Table("Answer")]
    public class Answer : BaseModel, IEntity
    {
        public static string CollectionPath = "answers";

        /// <summary>
        /// SQLite's auto-increment key; [Ignored] keeps it out of Firestore.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        [Ignored]
        public int LocalId { get; set; }

        [Id]
        public string DocumentId {get;set;}

        private string _questionText;
        [MapTo("question_text")]
        public string QuestionText 
        { 
            get
            {
                return _questionText;
            }
            set
            {
                SetProperty(ref _questionText, value, () => QuestionText);
            }   
        }

        [MapTo("category_id")]
        public string CategoryId {get;set;}

        [MapTo("command")]
        public string Command { get; set; }

        [MapTo("wink_text")]
        public string WinkText {get;set;}

        /// <summary>
        /// The Firestore key is "question_Id" with an upper-case I, and it must match the stored
        /// documents exactly.
        /// </summary>
        [MapTo("question_Id")]
        public string QuestionId {get; set; }

        [MapTo("related_question")]
        public string RelatedQuestionId {get;set;}

        /// <summary>
        /// SQLite skips both list properties; LocalAction and LocalType below are the string
        /// columns the local table does store, and Firestore ignores them.
        /// </summary>
        [MapTo("action")]
        [Ignore]
        public System.Collections.Generic.List<string> Action {get; set;}

        [MapTo("type")]
        [Ignore]
        public System.Collections.Generic.List<string> Type {get;set;}

        [Ignored]
        public string LocalAction { get; set; }

        [Ignored]
        public string LocalType { get; set; }

        [MapTo("order")]
        public int Order {get; set;}

        [MapTo("include")]
        public bool IncludeInGame {get;set;}

        [MapTo("done_it")]
        public bool DoneIt {get;set;}

        int _intensity;
        [MapTo("intensity")]
        public int Intensity 
        { 
            get
            {
                return _intensity;
            }
            set
            {
                SetProperty(ref _intensity, value, () => Intensity);
            }   
        }

        [MapTo("user_id")]
        public string UserId {get;set;}

        [MapTo("partner_id")]
        public string SelectedPartnerId {get;set;}
        /// <summary>
        /// Firestore's Timestamp is not stored in SQLite, while DateAnswered and the seconds and
        /// nanoseconds fields are stored only in SQLite.
        /// </summary>
        [Ignore]
        [MapTo("date_answered")]
        public Timestamp ServerDateAnswered {get;set;}
        [Ignored]
        public DateTime DateAnswered { get; set; }
        [Ignored]
        public long TimestampSeconds {get;set;}
        [Ignored]
        public int TimestampNanoseconds {get;set;}

        /// <summary>
        /// Marked for neither store, so DefinitionWord and Definition exist only in memory.
        /// </summary>
        [Ignore]
        [Ignored]
        public string DefinitionWord { get; set; }

        [Ignore]
        [Ignored]
        public string Definition { get; set; }

    }
}
