/*
 * While the page is visible it listens to the view model's ForceUpdateExpander event, finds the
 * MainLayout child whose ClassId matches the given pack name and makes that expander recompute its
 * size. Tapping an expander rotates a label in its header over 400 ms.
 */
using ZenroTix.ViewModels;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchasedChallengesPage : ContentPage
    {
        /// <summary>
        /// Evaluates to null when BindingContext is not this view model type.
        /// </summary>
        private PurchasedChallengesPageViewModel ViewModel => BindingContext as PurchasedChallengesPageViewModel;
        public PurchasedChallengesPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Each appearance adds one handler and each disappearance removes it, so it stays
            // attached only while shown.
            ViewModel.ForceUpdateExpander += ForceUpdateExpander;
        }

        protected override void OnDisappearing()
        {
            ViewModel.ForceUpdateExpander -= ForceUpdateExpander;
        }

        public void ForceUpdateExpander(string packName)
        {
            // ClassId is bound to PackName. If no row matches, nothing happens.
            var expander = MainLayout.Children.FirstOrDefault(x => x.ClassId == packName);
            if (expander is Expander exp)
            {
                exp.ForceUpdateSize();
            }
        }

        async void Expander_Tapped(System.Object sender, System.EventArgs e)
        {
            var expander = (Expander)sender;

            var grid = expander.Header.FindByName<Grid>("HeaderGrid");

            if (grid != null)
            {
                // Takes the fourth child of HeaderGrid as the icon.
                var icon = (Label)grid.Children[3];

                if (icon != null)
                {
                    // Collapsed sets the icon to 0 degrees and expanded sets it to 180.
                    if (!expander.IsExpanded)
                        await icon.RotateTo(0, 400, Easing.SpringOut);
                    else
                        await icon.RotateTo(180, 400, Easing.SpringIn);
                }
            }
        }
    }
}
