using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Converters
{
    /// <summary>
    /// Points -> a font size that fits the number in the 40-unit points circle: 16 for up to two
    /// digits (and null), 13 for three, 10 for more.
    /// </summary>
    public class ChallengePointsFontSizeConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var points = value == null ? 0 : Math.Abs(System.Convert.ToInt64(value, CultureInfo.InvariantCulture));

            if (points < 100)
            {
                return 16d;
            }

            return points < 1000 ? 13d : 10d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
