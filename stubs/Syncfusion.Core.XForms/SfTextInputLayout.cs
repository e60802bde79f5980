// Stand-in for the Syncfusion SfTextInputLayout (Syncfusion.Core.XForms, not served here): a frame
// around an input view (an Entry) with an optional view at its trailing end. Nothing is drawn; the
// input view and the trailing view sit side by side in a grid and share its binding context.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    public enum ContainerType
    {
        Filled,
        Outlined
    }

    public enum TrailingViewPosition
    {
        Inside,
        Outside
    }

    [ContentProperty(nameof(InputView))]
    public class SfTextInputLayout : Grid
    {
        public static readonly BindableProperty ContainerBackgroundColorProperty =
            BindableProperty.Create(nameof(ContainerBackgroundColor), typeof(Color), typeof(SfTextInputLayout), Color.Default);

        public static readonly BindableProperty FocusedColorProperty =
            BindableProperty.Create(nameof(FocusedColor), typeof(Color), typeof(SfTextInputLayout), Color.Default);

        public static readonly BindableProperty UnfocusedColorProperty =
            BindableProperty.Create(nameof(UnfocusedColor), typeof(Color), typeof(SfTextInputLayout), Color.Default);

        public static readonly BindableProperty OutlineCornerRadiusProperty =
            BindableProperty.Create(nameof(OutlineCornerRadius), typeof(double), typeof(SfTextInputLayout), 0d);

        View _inputView;
        View _trailingView;

        public SfTextInputLayout()
        {
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        }

        /// <summary>
        /// The view the user types into (first column).
        /// </summary>
        public View InputView
        {
            get => _inputView;
            set => _inputView = Place(_inputView, value, 0);
        }

        /// <summary>
        /// The view at the trailing end, e.g. a show-password icon (second column).
        /// </summary>
        public View TrailingView
        {
            get => _trailingView;
            set => _trailingView = Place(_trailingView, value, 1);
        }

        public Color ContainerBackgroundColor
        {
            get => (Color)GetValue(ContainerBackgroundColorProperty);
            set => SetValue(ContainerBackgroundColorProperty, value);
        }

        public Color FocusedColor
        {
            get => (Color)GetValue(FocusedColorProperty);
            set => SetValue(FocusedColorProperty, value);
        }

        public Color UnfocusedColor
        {
            get => (Color)GetValue(UnfocusedColorProperty);
            set => SetValue(UnfocusedColorProperty, value);
        }

        public double OutlineCornerRadius
        {
            get => (double)GetValue(OutlineCornerRadiusProperty);
            set => SetValue(OutlineCornerRadiusProperty, value);
        }

        public ContainerType ContainerType { get; set; }

        public TrailingViewPosition TrailingViewPosition { get; set; }

        public Thickness InputViewPadding { get; set; }

        public bool ReserveSpaceForAssistiveLabels { get; set; }

        public bool ShowHint { get; set; }

        View Place(View oldView, View newView, int column)
        {
            if (oldView != null)
            {
                Children.Remove(oldView);
            }
            if (newView != null)
            {
                Children.Add(newView, column, 0);
            }
            return newView;
        }
    }
}
