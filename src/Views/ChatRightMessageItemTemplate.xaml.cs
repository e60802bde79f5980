using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Views
{
    /// <summary>
    /// A message the user sent, shown as a bubble on the right: the sender's name, the text and
    /// when it was sent. Its BindingContext is a WinkMessage.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatRightMessageItemTemplate : ContentView
    {
        public ChatRightMessageItemTemplate()
        {
            InitializeComponent();
        }
    }
}
