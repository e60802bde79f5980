using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZenroTix.Models
{
    public class WinkCategoryGroup : BaseModel
    {
        public string Id { get; set; }
        public string CategoryName { get; set; }
        public string BrandIcon {get;set;}

        private bool _isDetailVisible;
        public bool IsDetailVisible
        {
            get
            {
                return _isDetailVisible;
            }
            set 
            {
                // Shown at once, hidden after 250 ms; the getter returns the old value until the
                // pooled task runs.
                Task.Run(async () =>  { await Task.Delay(value ? 0 : 250); _isDetailVisible = value; OnPropertyChanged(nameof(IsDetailVisible));}) ;                 
            }
        }

        private List<WinkItem> _winkList;
        public List<WinkItem> WinkList
        {
            get
            {
                return _winkList;
            } 
            set
            {
                // Only assigning a new list notifies; adding to the existing List raises nothing.
                SetProperty(ref _winkList, value, () => WinkList);
            }
        }

        
    }

    public class WinkItem : BaseModel
    {
        public string Text {get;set;}
    }
}
