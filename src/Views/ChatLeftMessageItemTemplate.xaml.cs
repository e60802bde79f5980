using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Views
{
    /// <summary>
    /// A message the partner sent, shown as a bubble on the left: the sender's name, the text and
    /// when it was sent. Its BindingContext is a WinkMessage.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatLeftMessageItemTemplate : ContentView
    {
        public ChatLeftMessageItemTemplate()
        {
            InitializeComponent();
        }
    }
}
