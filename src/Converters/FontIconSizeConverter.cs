using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Converters
{
    /// <summary>
    /// An icon key -> its font size: 30 for a brand icon (e900 to e904), 24 for any other key or
    /// null.
    /// </summary>
    public class FontIconSizeConverter : IValueConverter, IMarkupExtension
    {
        private const double BrandIconSize = 30;
        private const double FontIconSize = 24;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return FontIconKeys.IsBrandIcon(value) ? BrandIconSize : FontIconSize;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
