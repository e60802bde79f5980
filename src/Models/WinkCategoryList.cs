/*
 * A wink category, given by ID and name, with its wink texts. Replacing WinkTextList raises a
 * change notification, but adding to or removing from the list does not.
 */
using System.Collections.Generic;
namespace ZenroTix.Models
{
    public class WinkCategoryList : BaseModel
    {
        public string CategoryId {get; set;}
        public string CategoryName {get; set;}

        private List<string> _winkTextList;
        public List<string> WinkTextList 
        {
            get
            {
                return _winkTextList;
            }
            set
            {
                SetProperty(ref _winkTextList, value, () => WinkTextList);
            }
        }
    }
}
