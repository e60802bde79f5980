using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace ZenroTix.Controls
{
    /// <summary>
    /// A Button that fades in each time it becomes visible.
    /// </summary>
    public class FadeToButton : Button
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
