using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace ZenroTix.Controls
{
    /// <summary>
    /// A StackLayout that fades in each time it becomes visible.
    /// </summary>
    public class FadeToStackLayout : StackLayout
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
