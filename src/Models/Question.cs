/*
 * A question as plain data: text, command, related question ID, action and type lists, order,
 * definition word and text, and wink text. It carries no Firestore or SQLite attributes.
 */
using System;
using System.Collections.Generic;

namespace ZenroTix.Models
{
    public class Question
    {
        public string QuestionId { get; set; }
        public string SubCategoryName { get; set; }
        public string QuestionText { get; set; }
        public string Command { get; set; }
        public string RelatedQuestionId {get;set;}
        public List<string> Action { get; set; }
        public List<string> Type { get; set; }
        public int Order {get;set;}
        public string Definition {get;set;}
        public string DefinitionWord {get;set;}
        public string WinkText {get;set;}

    }
}
