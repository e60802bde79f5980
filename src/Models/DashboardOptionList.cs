using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZenroTix.Models
{
    public class DashboardOptionList : BaseModel
    {
        public string Name {get; set;}
        public string BrandIcon {get;set;}
        public string PageName {get; set;}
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
                // Showing takes effect at once, so a command run on the same tap reads it; hiding
                // takes effect after 250 ms, on a pooled task, unless a later change came first.
                if (value) _isDetailVisible = value;
                var change = ++_detailVisibleChanges;
                Task.Run(async () =>  { await Task.Delay(value ? 0 : 250); if (change != _detailVisibleChanges) return; _isDetailVisible = value; OnPropertyChanged(nameof(IsDetailVisible));});
                
            } 
        }
        public List<string> HelpText {get; set;}
        
    }
}
