/*
 * Plain data holder for one achievement of a user, with its order, description and earned flag.
 */
namespace ZenroTix.Models
{
    public class Achievement
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public bool HasEarned { get; set; }
        public string UserId { get; set; }
        public int Order { get; set; }
        public string Description { get; set; }
    }
}
