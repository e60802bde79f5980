/*
 * Page constructor loads its XAML layout, then makes the answers list's row separators span the
 * full width on iOS.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace ZenroTix.Views
{
	public partial class AnswerConfessionPage : ContentPage
	{
		public AnswerConfessionPage()
		{
			InitializeComponent();
			// Must come after InitializeComponent, which creates CommunityAnswersList from the
			// XAML.
			CommunityAnswersList.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetSeparatorStyle(SeparatorStyle.FullWidth);
		}
	}
}
