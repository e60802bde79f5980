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
        private int _detailVisibleChanges;
        public bool IsDetailVisible
        {
            get
            {
                return _isDetailVisible;
            }
            set 
            {
                // Shown at once, so a command run on the same tap reads it; hidden after 250 ms, on
                // a pooled task, unless a later change came first.
                if (value) _isDetailVisible = value;
                var change = ++_detailVisibleChanges;
                Task.Run(async () =>  { await Task.Delay(value ? 0 : 250); if (change != _detailVisibleChanges) return; _isDetailVisible = value; OnPropertyChanged(nameof(IsDetailVisible));});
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
