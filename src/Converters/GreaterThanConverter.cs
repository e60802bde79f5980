using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Converters
{
    /// <summary>
    /// True when the number is greater than the parameter, a number or a number's text such as
    /// "0"; a null value gives false and a null parameter counts as 0.
    /// </summary>
    public class GreaterThanConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return false;
            }

            var threshold = parameter == null ? 0d : System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
            return System.Convert.ToDouble(value, CultureInfo.InvariantCulture) > threshold;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
