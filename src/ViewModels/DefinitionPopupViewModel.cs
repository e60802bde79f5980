/*
 * Holds the text of a definition popup, read from a navigation parameter named DefinitionText. The
 * base gets no navigation service and both navigation callbacks are empty, so the popup only
 * displays that text.
 */
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;

namespace ZenroTix.ViewModels
{
    public class DefinitionPopupViewModel : BaseViewModel
    {
        private string _definitionText;
        [AutoInitialize(false)]
        public string DefinitionText
        {
            get => _definitionText;
            set => SetProperty(ref _definitionText, value);
        }

        public DefinitionPopupViewModel() 
            : base(null)
        {
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            
        }
    }
}
