/*
 * Per-user confession progress in "confession-user-metadata": the order numbers of answered
 * confessions, partner answers as order and partner ID pairs, and purchased confessions.
 * ConfessionUserMetadataCombined pairs the current user's record with the selected partner's.
 */
using System.Collections.Generic;
using Plugin.CloudFirestore;
using Plugin.CloudFirestore.Attributes;

namespace ZenroTix.Models
{
    public class ConfessionUserMetadata
    {
        public static string CollectionPath = "confession-user-metadata";

        [MapTo("answered_confessions")]
        public List<int> AnsweredConfessions { get; set;}

        [MapTo("answered_confessions_by_partner")]
        public List<AnsweredConfession> AnsweredConfessionsByPartner { get; set; }

        [MapTo("purchased_confessions")]
        public List<Confession> PurchasedConfessions { get; set;}

        /// <summary>
        /// All three lists start empty, so a newly constructed record has no null lists.
        /// </summary>
        public ConfessionUserMetadata()
        {
            AnsweredConfessions = new List<int>();
            AnsweredConfessionsByPartner = new List<AnsweredConfession>();
            PurchasedConfessions = new List<Confession>();
        }

        
    }

    public class ConfessionUserMetadataCombined
    {
        public ConfessionUserMetadata CurrentUserMetadata { get; set;}
        public ConfessionUserMetadata SelectedPartnerMetadata { get; set;}

        /// <summary>
        /// Both sides are created empty, so callers can read either one before any data is loaded.
        /// </summary>
        public ConfessionUserMetadataCombined()
        {
            CurrentUserMetadata = new ConfessionUserMetadata();
            SelectedPartnerMetadata = new ConfessionUserMetadata();            
        }
    }

    /// <summary>
    /// Links a confession, by its order number, to a partner ID.
    /// </summary>
    public class AnsweredConfession
    {
        [MapTo("confession_order")]
        public int ConfessionOrder {get; set;}
        
        [MapTo("partner_id")]
        public string PartnerId {get;set;}

    }
}
