using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Converters
{
    /// <summary>
    /// An icon key -> the application Style that draws it: BrandIcon for a brand icon (e900 to
    /// e904), FontIconFill for any other key; a null key gives no style.
    /// </summary>
    public class FontIconStyleConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            return (Style)Application.Current.Resources[FontIconKeys.IsBrandIcon(value) ? "BrandIcon" : "FontIconFill"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
