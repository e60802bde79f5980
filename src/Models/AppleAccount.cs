/*
 * Plain holder for an Apple account's identity token, access token, email and name.
 */
namespace ZenroTix.Models
{
    public class AppleAccount
    {
        public string IdToken { get; set; }
        public string AccessToken { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
    }
}
