using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Converters
{
    /// <summary>
    /// An icon key such as "e902" -> the glyph "\ue902"; null or a key that is no hex code gives
    /// null.
    /// </summary>
    public class FontIconKeyConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return FontIconKeys.TryGetCode(value, out var code) ? char.ConvertFromUtf32(code) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
