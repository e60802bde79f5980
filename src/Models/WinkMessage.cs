/*
 * One wink shown as a message: sender data, body, time text, and read and inbound flags.
 */
namespace ZenroTix.Models
{
    public class WinkMessage
    {
        public WinkUserData From { get; set; }
        public string Body { get; set; }
        public string When { get; set; }
        public bool IsRead { get; set; }
        public bool IsInbound {get ;set;}
        

    }
}
