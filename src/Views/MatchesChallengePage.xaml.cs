/*
 * Shows a Xamarin.Forms page that, while visible, listens for its view model's ForceUpdateExpander
 * event and re-measures the Expander in MainLayout whose ClassId matches the given category id.
 * Tapping an expander animates the chevron label in its header. ViewModel is read from
 * BindingContext on each access, so BindingContext must already be that view model when the page
 * appears.
 */
using System;
using System.Linq;
using ZenroTix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MatchesChallengePage : ContentPage
    {
        public MatchesChallengePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null if BindingContext is unset or of another type, and then subscribing or
        /// unsubscribing throws.
        /// </summary>
        MatchesChallengePageViewModel ViewModel
        {
            get { return BindingContext as MatchesChallengePageViewModel; }
        }


        protected override void OnAppearing()
        {
            ViewModel.ForceUpdateExpander += ForceUpdateExpander;
        }

        protected override void OnDisappearing()
        {            
            // Removes the handler added on appearing, so repeated appearances do not stack
            // handlers.
            ViewModel.ForceUpdateExpander -= ForceUpdateExpander;
        }

        public void ForceUpdateExpander(string categoryId)
        {
            // ClassId is bound to the category Id; with no match nothing is resized.
            var expanderForReload = this.MainLayout.Children.FirstOrDefault(x => x.ClassId == categoryId);

            if (expanderForReload != null)
            {
                ((Expander)expanderForReload).ForceUpdateSize();
            }
        }

        private async void Expander_Tapped(object sender, EventArgs e)
        {
            Expander expander = (Expander)sender;

            var headerGrid = expander.Header.FindByName<Grid>("HeaderGrid");

            if (headerGrid != null)
            {
                // Takes the third child of HeaderGrid as the chevron, and the cast throws if it is
                // not a Label.
                var chevronIcon = (Label)headerGrid.Children[2];

                if (chevronIcon != null)
                {

                    // Rotates to 0 degrees when not expanded and to 180 when expanded, each over
                    // 400 ms.
                    if (!expander.IsExpanded)
                    {
                        await chevronIcon.RotateTo(0, 400, Easing.SpringIn);
                    }
                    else
                    {
                        await chevronIcon.RotateTo(180, 400, Easing.SpringIn);
                    }
                }
            }
        }
    }
}
