/*
 * Page with compiled XAML that, each time it appears, makes QuestionListView's row separators span
 * the full width on iOS.
 */
using ZenroTix.Effects;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeAnswerPage : ContentPage
    {
        public ChangeAnswerPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This iOS platform-specific setting has no effect on other platforms.
            QuestionListView.On<iOS>().SetSeparatorStyle(SeparatorStyle.FullWidth);
        }
    }
}
