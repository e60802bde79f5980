/*
 * Outcome of restoring purchases: an error flag and message, a purchased-before flag and the
 * product ID.
 */
namespace ZenroTix.Models
{
    public class RestorePurchasesResponse
    {
        public bool HasError { get; set; }
        public string ErrorMessage {get;set;}
        public bool HasPurchasedPreviously {get;set;}
        public string PreviouslyPurchasesProductId { get; set; }

    }
}
