/*
 * Result of a payment attempt: a success flag and a message.
 */
namespace ZenroTix.Models
{
    public class PaymentResponse
    {
        public bool IsSuccessful {get;set;}
        public string Message {get;set;}
    }
}
