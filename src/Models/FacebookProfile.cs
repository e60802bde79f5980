/*
 * JSON shapes for a Facebook profile read with Newtonsoft.Json, where FacebookProfile holds a
 * Picture whose Data gives the image URL, size and silhouette flag. JsonProperty maps the
 * snake_case keys, and the other properties rely on Newtonsoft's case-insensitive name matching.
 */
using Newtonsoft.Json;

namespace ZenroTix.Models
{
    public class Data
    {
        [JsonProperty("is_silhouette")]
        public bool IsSilhouette { get; set; }
        public int Height { get; set; }
        public string Url { get; set; }
        public int Width { get; set; }
    }

    public class Picture
    {
        public Data Data { get; set; }
    }
    
    public class FacebookProfile
    {
        public string Email { get; set; }
        public string Id { get; set; }
        public Picture Picture { get; set; }
        [JsonProperty("first_name")]
        public string FirstName { get; set; }
        [JsonProperty("gender")]
        public string Gender { get; set; }
    }
}
