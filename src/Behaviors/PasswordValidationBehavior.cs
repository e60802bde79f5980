/*
 * Maps the strength score of an Entry's text to two read-only bindable properties a page binds to:
 * an empty label with the default colour for a blank score, "Weak" for very weak or weak,
 * "Medium", and "Strong" for any score not listed. The values change only on TextChanged, so they
 * keep their empty defaults until the text changes.
 */
using Xamarin.Forms;
using ZenroTix.Enums;

namespace ZenroTix.Behaviors
{
    /// <summary>
    /// Rates an Entry's password as the user types, for a label to show: LabelText is "Weak",
    /// "Medium" or "Strong" (empty for no password) and ProgressColor the matching ErrorColor,
    /// WarningColor or BrandColorGreen resource. "Weak" is what sign-up refuses.
    /// </summary>
    public class PasswordValidationBehavior : Behavior<Entry>
    {
        /// <summary>
        /// The keys stay private, so only this behavior can set LabelText and ProgressColor;
        /// bindings can read them but not write them.
        /// </summary>
        private static readonly BindablePropertyKey LabelTextPropertyKey =
            BindableProperty.CreateReadOnly(nameof(LabelText), typeof(string), typeof(PasswordValidationBehavior), string.Empty);

        public static readonly BindableProperty LabelTextProperty = LabelTextPropertyKey.BindableProperty;

        private static readonly BindablePropertyKey ProgressColorPropertyKey =
            BindableProperty.CreateReadOnly(nameof(ProgressColor), typeof(Color), typeof(PasswordValidationBehavior), Color.Default);

        public static readonly BindableProperty ProgressColorProperty = ProgressColorPropertyKey.BindableProperty;

        public string LabelText
        {
            get => (string)GetValue(LabelTextProperty);
            private set => SetValue(LabelTextPropertyKey, value);
        }

        public Color ProgressColor
        {
            get => (Color)GetValue(ProgressColorProperty);
            private set => SetValue(ProgressColorPropertyKey, value);
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Text set from code while the behavior is attached is rated here too, but text
            // already present before attaching is not rated.
            switch (PasswordStrength.CheckStrength(e.NewTextValue))
            {
                case PasswordScore.Blank:
                    LabelText = string.Empty;
                    ProgressColor = Color.Default;
                    break;
                case PasswordScore.VeryWeak:
                case PasswordScore.Weak:
                    LabelText = "Weak";
                    ProgressColor = GetColor("ErrorColor");
                    break;
                case PasswordScore.Medium:
                    LabelText = "Medium";
                    ProgressColor = GetColor("WarningColor");
                    break;
                default:
                    LabelText = "Strong";
                    ProgressColor = GetColor("BrandColorGreen");
                    break;
            }
        }

        /// <summary>
        /// The ResourceDictionary indexer throws KeyNotFoundException when the key is absent, and
        /// the cast throws if the resource is not a Color, so all three keys must exist as colours.
        /// </summary>
        private static Color GetColor(string key) => (Color)Application.Current.Resources[key];
    }
}
