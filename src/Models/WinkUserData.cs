/*
 * A sender's display name and avatar for a wink message.
 */
namespace ZenroTix.Models
{
    public class WinkUserData
    {
        public string Name { get; set; }
        public string Avatar { get; set; }
    }
}
