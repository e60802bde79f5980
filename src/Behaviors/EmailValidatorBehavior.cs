using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace ZenroTix.Behaviors
{
    /// <summary>
    /// Checks an Entry's text as an e-mail address: IsValid says whether it is one, and text
    /// that is not one is shown in the ErrorColor resource until it is fixed or cleared.
    /// </summary>
    public class EmailValidatorBehavior : Behavior<Entry>
    {
        private static readonly BindablePropertyKey IsValidPropertyKey =
            BindableProperty.CreateReadOnly(nameof(IsValid), typeof(bool), typeof(EmailValidatorBehavior), false);

        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        private bool _showsError;
        private Color _validTextColor;

        public bool IsValid
        {
            get => (bool)GetValue(IsValidProperty);
            private set => SetValue(IsValidPropertyKey, value);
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

        /// <summary>
        /// The entry's own text colour is kept while the error colour shows, and given back once
        /// the text is valid or empty.
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            IsValid = e.NewTextValue != null && EmailRegex.IsMatch(e.NewTextValue);

            var showError = !IsValid && !string.IsNullOrEmpty(e.NewTextValue);
            if (showError == _showsError)
            {
                return;
            }

            if (showError)
            {
                _validTextColor = entry.TextColor;
                entry.TextColor = (Color)Application.Current.Resources["ErrorColor"];
            }
            else
            {
                entry.TextColor = _validTextColor;
            }
            _showsError = showError;
        }
    }
}
