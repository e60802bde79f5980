/*
 * Code-behind for a page that animates each expander's header icon on tap and lets its view model
 * ask for a given category's expander to be resized. OnAppearing subscribes ForceUpdateExpander to
 * the view model's event, and Destroy unsubscribes it.
 */
using System.Linq;
using ZenroTix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WinkListPage : ContentPage, Prism.Navigation.IDestructible
    {
        /// <summary>
        /// Yields null when BindingContext is not a WinkListPageViewModel, so OnAppearing and
        /// Destroy would then throw.
        /// </summary>
        private WinkListPageViewModel ViewModel => BindingContext as WinkListPageViewModel;

        public WinkListPage()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            // Removing before adding keeps a single subscription even when the page appears
            // several times.
            ViewModel.ForceUpdateExpander -= ForceUpdateExpander;
            ViewModel.ForceUpdateExpander += ForceUpdateExpander;
        }

        public void ForceUpdateExpander(string categoryId)
        {
            // Each Expander's ClassId is bound to its category Id; unmatched ids are ignored.
            var child = MainLayout.Children.FirstOrDefault(x => x.ClassId == categoryId);
            if (child != null)
            {
                ((Expander)child).ForceUpdateSize();
            }
        }

        private async void Expander_Tapped(object sender, System.EventArgs e)
        {
            var expander = (Expander)sender;
            var header = (Grid)expander.Header.FindByName("HeaderGrid");
            if (header != null)
            {
                // Takes the third child of HeaderGrid as the icon; the cast throws if that child
                // is not a Label.
                var buttonIcon = (Label)header.Children[2];
                if (buttonIcon != null)
                {
                    // Rotates the icon to 180 degrees while expanded and back to 0 when collapsed,
                    // over 400 ms.
                    if (!expander.IsExpanded)
                    {
                        await buttonIcon.RotateTo(0, 400, Easing.SpringIn);
                    }
                    else
                    {
                        await buttonIcon.RotateTo(180, 400, Easing.SpringIn);
                    }
                }
            }
        }

        public void Destroy()
        {
            ViewModel.ForceUpdateExpander -= ForceUpdateExpander;
        }
    }
}
