/*
 * A selectable language entry with a display name, a code and a selected flag.
 */
namespace ZenroTix.Models
{
    public class Language
    {
        public string Name {get;set;}
        public string Code {get;set;}
        public bool Selected { get; set; }
    }
}
