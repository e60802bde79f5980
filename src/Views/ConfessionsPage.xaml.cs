/*
 * Code-behind for a XAML-compiled page that loads its layout and gives its answered-confessions
 * list full-width row separators on iOS each time the page appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using ListView = Xamarin.Forms.ListView;

namespace ZenroTix.Views {
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfessionsPage : ContentPage {

        #region Constructor

        public ConfessionsPage() {
            // Builds the XAML-declared elements, including AnsweredConfessionsList, which
            // OnAppearing later uses.
            this.InitializeComponent();
        }

        #endregion

        #region Overriden Methods

        protected override void OnAppearing() {
            base.OnAppearing();
            // Runs on every appearance, so the separator style is set again each time the page is
            // shown.
            this.AnsweredConfessionsList.On<iOS>()
                .SetSeparatorStyle( SeparatorStyle.FullWidth ); // Scenario only applies on iOS
        }


        #endregion

    }
}
