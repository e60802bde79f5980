/*
 * A numbered series of Confession prompts in the "confession-series" collection.
 */
using System.Collections.Generic;
using Plugin.CloudFirestore.Attributes;

namespace ZenroTix.Models
{
    public class ConfessionSeries
    {
        public static string CollectionPath = "confession-series";
        [Id]
        public string Id {get; set;}
        [MapTo("series")] public int Series {get; set;}
        [MapTo("confession_list")] public List<Confession> ConfessionList {get; set;}

        /// <summary>
        /// Starts ConfessionList empty, so reading a new series gives an empty list rather than
        /// null.
        /// </summary>
        public ConfessionSeries()
        {
            ConfessionList = new List<Confession>();
        }
        
    }
}
