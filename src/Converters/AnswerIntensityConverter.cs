using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Converters
{
    /// <summary>
    /// An answer's intensity -> the questionnaire's wording for it: 1 "No", 2 "If {nickname}
    /// wants to", 3 "I'm into it!". The parameter is a Label whose Text is the partner's
    /// nickname. Any other value, e.g. null, gives an empty text.
    /// </summary>
    public class AnswerIntensityConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case 1:
                    return "No";
                case 2:
                    return $"If {(parameter as Label)?.Text} wants to";
                case 3:
                    return "I'm into it!";
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
