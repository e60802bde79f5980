using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZenroTix.Models
{
    public class DashboardOptionList : BaseModel
    {
        public string Name {get; set;}
        public string BrandIcon {get;set;}
        public string PageName {get; set;}
        private bool _isDetailVisible {get;set;}
        public bool IsDetailVisible 
        { 
            get 
            { 
                return _isDetailVisible; 
            }
            set 
            {
                // Showing takes effect at once, so a command run on the same tap reads it; hiding
                // takes effect after 250 ms, on a pooled task.
                if (value) _isDetailVisible = value;
                Task.Run(async () =>  { await Task.Delay(value ? 0 : 250); _isDetailVisible = value; OnPropertyChanged(nameof(IsDetailVisible));})   ;                 
                
            } 
        }
        public List<string> HelpText {get; set;}
        
    }
}
