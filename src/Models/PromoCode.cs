/*
 * A promo code linking a code string to an upgrade name, a decimal price and a DateTime
 * expiration, read from Firestore.
 */
using System;
using Plugin.CloudFirestore.Attributes;

namespace ZenroTix.Models
{
    public class PromoCode
    {
        [MapTo("code")]
        public string Code {get;set;}
        [MapTo("upgrade_name")]
        public string UpgradeName {get;set;}
        [MapTo("app_price")]
        public decimal AppPrice { get; set;}
        [MapTo("expiration_date")]
        public DateTime ExpirationDate {get;set;}
    }
}
