/*
 * Wraps a plain Button in a ContentView so the control exposes its own SignIn event, Command and
 * ButtonStyle while the inner button draws and takes taps. The colours follow ButtonStyle alone;
 * the text and corner radius are fixed at construction.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZenroTix.Controls
{
    /// <summary>
    /// The "Sign in with Apple" button. A tap raises SignIn and then runs Command, as a Button
    /// raises Clicked and runs its Command.
    /// </summary>
    public class AppleSignInButton : ContentView
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(AppleSignInButton));

        public static readonly BindableProperty ButtonStyleProperty =
            BindableProperty.Create(nameof(ButtonStyle), typeof(AppleSignInButtonStyle), typeof(AppleSignInButton), AppleSignInButtonStyle.Black,
                propertyChanged: (bindable, oldValue, newValue) => ((AppleSignInButton)bindable).ApplyButtonStyle());

        private readonly Button _button;

        public AppleSignInButton()
        {
            _button = new Button
            {
                Text = "Sign in with Apple",
                CornerRadius = 8
            };
            // Taps go through SendSignIn, so calling it from code behaves exactly like a tap.
            _button.Clicked += (sender, e) => SendSignIn();
            Content = _button;
            // Needed because propertyChanged does not fire for the default Black, so without this
            // call the button would keep Button's own colours.
            ApplyButtonStyle();
        }

        public event EventHandler SignIn;

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public AppleSignInButtonStyle ButtonStyle
        {
            get => (AppleSignInButtonStyle)GetValue(ButtonStyleProperty);
            set => SetValue(ButtonStyleProperty, value);
        }

        /// <summary>
        /// Does what a tap does: raises SignIn, then runs Command when it can execute.
        /// </summary>
        public void SendSignIn()
        {
            SignIn?.Invoke(this, EventArgs.Empty);

            // SignIn handlers run even when Command is missing or refuses; the command always gets
            // null as its parameter.
            if (Command?.CanExecute(null) == true)
            {
                Command.Execute(null);
            }
        }

        private void ApplyButtonStyle()
        {
            var isBlack = ButtonStyle == AppleSignInButtonStyle.Black;
            _button.BackgroundColor = isBlack ? Color.Black : Color.White;
            _button.TextColor = isBlack ? Color.White : Color.Black;
            _button.BorderColor = Color.Black;
            // Only WhiteOutline gets a visible border; White is a white button without outline,
            // Black a black button with white text.
            _button.BorderWidth = ButtonStyle == AppleSignInButtonStyle.WhiteOutline ? 1 : 0;
        }
    }
}
