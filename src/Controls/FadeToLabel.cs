using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace ZenroTix.Controls
{
    /// <summary>
    /// A Label that fades in each time it becomes visible or its Text changes, so new text
    /// appears softly instead of at once.
    /// </summary>
    public class FadeToLabel : Label
    {
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if ((propertyName == IsVisibleProperty.PropertyName || propertyName == TextProperty.PropertyName) && IsVisible)
            {
                FadeIn.Start(this);
            }
        }
    }
}
