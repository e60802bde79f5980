/*
 * Challenge text and its point value, read from the Firestore fields point_value and text.
 */
using Plugin.CloudFirestore.Attributes;

namespace ZenroTix.Models
{
    public class ChallengePack
    {
        [MapTo("point_value")]
        public int PointValue { get; set; }

        [MapTo("text")]
        public string Text { get; set; }
    }
}
