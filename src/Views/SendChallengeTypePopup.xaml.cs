/*
 * Code-behind for a XAML-defined view whose markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendChallengeTypePopup
    {
        public SendChallengeTypePopup()
        {
            // Builds the controls declared in the XAML.
            InitializeComponent();
        }
    }
}
