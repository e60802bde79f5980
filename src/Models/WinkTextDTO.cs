/*
 * Transfer object carrying one wink text string.
 */
namespace ZenroTix.Models
{
    public class WinkTextDTO
    {
        public string WinkText { get; set; }
    }
}
