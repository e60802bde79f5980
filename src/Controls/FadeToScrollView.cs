using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace ZenroTix.Controls
{
    /// <summary>
    /// A ScrollView that fades in each time it becomes visible.
    /// </summary>
    public class FadeToScrollView : ScrollView
    {
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == IsVisibleProperty.PropertyName && IsVisible)
            {
                FadeIn.Start(this);
            }
        }
    }
}
