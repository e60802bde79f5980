/*
 * Code-behind for a Xamarin.Forms page whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenroTix.Converters;

namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionnaireCategoryPage : ContentPage
    {
        public QuestionnaireCategoryPage()
        {
            // Builds the controls declared in the XAML, so it must run before any of them are
            // touched.
            InitializeComponent();
        }    
    }
}
