/*
 * Code-behind for a page whose XAML is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddPartnerPage
    {
        public AddPartnerPage ()
		{
            // Builds the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent ();
		}
	}
}
