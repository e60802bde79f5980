/*
 * Transfer object carrying a single category ID string.
 */
namespace ZenroTix.Models
{
    public class WinkCategoryIdListDTO
    {
        public string CategoryId {get;set;}
    }
}
