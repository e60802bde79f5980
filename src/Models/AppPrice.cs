/*
 * A Firestore document giving an upgrade's name and its price as a decimal, with the document ID
 * in Id.
 */
using Plugin.CloudFirestore.Attributes;

namespace ZenroTix.Models
{
    public class AppPrice
    {
        [Id]
        public string Id {get;set;}
        [MapTo("upgrade_name")]
        public string UpgradeName {get;set;}
        [MapTo("app_price")]
        public decimal Amount {get;set;}
    }
}
