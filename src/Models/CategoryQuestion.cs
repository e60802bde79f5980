/*
 * Maps a Firestore document whose "question_list" field holds a list of Question entries.
 */
using System.Collections.Generic;
using Plugin.CloudFirestore.Attributes;

namespace ZenroTix.Models
{
    public class CategoryQuestion
    {
        [MapTo("question_list")]
        public List<Question> QuestionList {get;set;}
    }
}
