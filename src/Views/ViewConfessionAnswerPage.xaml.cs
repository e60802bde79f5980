/*
 * Code-behind for a XAML page that builds its controls, gives the community answers list
 * full-width separators on iOS, and scrolls the page when an entry gains focus.
 */
using ZenroTix.Behaviors;
using ZenroTix.Converters;
using ZenroTix.Effects;
using Syncfusion.XForms.Buttons;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using ListView = Xamarin.Forms.ListView;

namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewConfessionAnswerPage : ContentPage
    {
        public ViewConfessionAnswerPage()
        {
            InitializeComponent();

            // Must follow InitializeComponent, which creates CommunityAnswersList; this
            // platform-specific setting affects only iOS.
            CommunityAnswersList.On<iOS>().SetSeparatorStyle(SeparatorStyle.FullWidth);
        }

        private async void Entry_Focused(object sender, FocusEventArgs e)
        {
            // Animates the scroll view to a fixed vertical offset of 85, with the horizontal
            // offset kept at 0.
            await AnswerConfessionScrollView.ScrollToAsync(0, 85, true);
        }
    }
}
