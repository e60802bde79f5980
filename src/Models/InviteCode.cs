using Plugin.CloudFirestore.Attributes;

namespace ZenroTix.Models
{
    /// <summary>
    /// An invite document in "invite-codes" whose document ID is the code itself, linking a user ID
    /// to a partner ID.
    /// </summary>
    public class InviteCode
    {
        public static string CollectionPath = "invite-codes";
        [Id]
        public string Code { get; set; }
        [MapTo("user_id")]
        public string UserId { get; set; }
        
        [MapTo("partner_id")]
        public string PartnerId { get; set; }
    }
}
