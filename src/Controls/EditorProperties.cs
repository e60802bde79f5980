/*
 * Declares attached properties that an Editor, or any other bindable object, can carry in XAML as
 * EditorProperties.BorderStyle and the like, together with the BorderStyle choices. Nothing here
 * draws: the values are only stored on the view for a platform renderer to read, and setting them
 * does nothing by itself.
 */
using Xamarin.Forms;

namespace ZenroTix.Controls
{
    /// <summary>
    /// The values of the BorderStyle attached property, whose default is None.
    /// </summary>
    public enum BorderStyle
    {
        None,
        Line,
        Rounded
    }

    /// <summary>
    /// The look of an Editor that Xamarin.Forms itself has no property for; the platform's
    /// renderer draws it.
    /// </summary>
    public static class EditorProperties
    {
        /// <summary>
        /// XAML finds each attached property through its static GetX and SetX pair and the "X" name
        /// string, so a rename must change all three together.
        /// </summary>
        public static readonly BindableProperty PlaceholderColorProperty =
            BindableProperty.CreateAttached("PlaceholderColor", typeof(Color), typeof(EditorProperties), Color.Default);

        /// <summary>
        /// The default is written as 0d because a bindable property's default must be of its
        /// declared type; an int 0 would make creation fail.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.CreateAttached("BorderWidth", typeof(double), typeof(EditorProperties), 0d);

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.CreateAttached("BorderColor", typeof(Color), typeof(EditorProperties), Color.Default);

        public static readonly BindableProperty BorderStyleProperty =
            BindableProperty.CreateAttached("BorderStyle", typeof(BorderStyle), typeof(EditorProperties), BorderStyle.None);

        public static readonly BindableProperty BorderCornerRadiusProperty =
            BindableProperty.CreateAttached("BorderCornerRadius", typeof(double), typeof(EditorProperties), 0d);

        public static readonly BindableProperty HorizontalPaddingProperty =
            BindableProperty.CreateAttached("HorizontalPadding", typeof(double), typeof(EditorProperties), 0d);

        /// <summary>
        /// Each getter casts without checks and returns the default when the property was never set
        /// on that view.
        /// </summary>
        public static Color GetPlaceholderColor(BindableObject view) => (Color)view.GetValue(PlaceholderColorProperty);

        public static void SetPlaceholderColor(BindableObject view, Color value) => view.SetValue(PlaceholderColorProperty, value);

        public static double GetBorderWidth(BindableObject view) => (double)view.GetValue(BorderWidthProperty);

        public static void SetBorderWidth(BindableObject view, double value) => view.SetValue(BorderWidthProperty, value);

        public static Color GetBorderColor(BindableObject view) => (Color)view.GetValue(BorderColorProperty);

        public static void SetBorderColor(BindableObject view, Color value) => view.SetValue(BorderColorProperty, value);

        public static BorderStyle GetBorderStyle(BindableObject view) => (BorderStyle)view.GetValue(BorderStyleProperty);

        public static void SetBorderStyle(BindableObject view, BorderStyle value) => view.SetValue(BorderStyleProperty, value);

        public static double GetBorderCornerRadius(BindableObject view) => (double)view.GetValue(BorderCornerRadiusProperty);

        public static void SetBorderCornerRadius(BindableObject view, double value) => view.SetValue(BorderCornerRadiusProperty, value);

        public static double GetHorizontalPadding(BindableObject view) => (double)view.GetValue(HorizontalPaddingProperty);

        public static void SetHorizontalPadding(BindableObject view, double value) => view.SetValue(HorizontalPaddingProperty, value);
    }
}
