using Xamarin.Forms;

namespace ZenroTix.Effects
{
    /// <summary>
    /// Looks the platform applies to a view. The safe-area settings only act on iOS; on other
    /// platforms they are kept but change nothing.
    /// </summary>
    public static class Effects
    {
        /// <summary>
        /// Which safe-area edges the view adds to its padding.
        /// </summary>
        public static readonly BindableProperty ApplyIOSSafeAreaAsPaddingProperty =
            BindableProperty.CreateAttached("ApplyIOSSafeAreaAsPadding", typeof(IOSSafeArea), typeof(Effects), IOSSafeArea.None);

        /// <summary>
        /// The bottom padding used for the safe area, e.g. 15.
        /// </summary>
        public static readonly BindableProperty IOSSafeAreaBottomSizeProperty =
            BindableProperty.CreateAttached("IOSSafeAreaBottomSize", typeof(double), typeof(Effects), 0d);

        /// <summary>
        /// Rounds the corners of the view's background.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.CreateAttached("CornerRadius", typeof(double), typeof(Effects), 0d);

        public static IOSSafeArea GetApplyIOSSafeAreaAsPadding(BindableObject view) => (IOSSafeArea)view.GetValue(ApplyIOSSafeAreaAsPaddingProperty);

        public static void SetApplyIOSSafeAreaAsPadding(BindableObject view, IOSSafeArea value) => view.SetValue(ApplyIOSSafeAreaAsPaddingProperty, value);

        public static double GetIOSSafeAreaBottomSize(BindableObject view) => (double)view.GetValue(IOSSafeAreaBottomSizeProperty);

        public static void SetIOSSafeAreaBottomSize(BindableObject view, double value) => view.SetValue(IOSSafeAreaBottomSizeProperty, value);

        public static double GetCornerRadius(BindableObject view) => (double)view.GetValue(CornerRadiusProperty);

        public static void SetCornerRadius(BindableObject view, double value) => view.SetValue(CornerRadiusProperty, value);
    }
}
