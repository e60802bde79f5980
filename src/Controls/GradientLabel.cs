/*
 * Stores two bindable colours on a Label, both starting as Color.Default; no code here reacts to
 * them, so a change is seen only by whatever reads the properties.
 */
using Xamarin.Forms;

namespace ZenroTix.Controls
{
    /// <summary>
    /// A label whose text runs from TextColor1 to TextColor2; the platform draws the gradient.
    /// </summary>
    public class GradientLabel : Label
    {
        /// <summary>
        /// Being bindable, these can be set by styles and bindings like the base TextColor.
        /// </summary>
        public static readonly BindableProperty TextColor1Property =
            BindableProperty.Create(nameof(TextColor1), typeof(Color), typeof(GradientLabel), Color.Default);

        public static readonly BindableProperty TextColor2Property =
            BindableProperty.Create(nameof(TextColor2), typeof(Color), typeof(GradientLabel), Color.Default);

        public Color TextColor1
        {
            get => (Color)GetValue(TextColor1Property);
            set => SetValue(TextColor1Property, value);
        }

        public Color TextColor2
        {
            get => (Color)GetValue(TextColor2Property);
            set => SetValue(TextColor2Property, value);
        }
    }
}
