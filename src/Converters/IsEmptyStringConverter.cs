/*
 * Binding converter that reports whether a value carries no text: the inverse of
 * IsNotEmptyStringConverter.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Converters
{
    /// <summary>
    /// True for a null or empty string.
    /// </summary>
    public class IsEmptyStringConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-string value, e.g. a number, becomes null through as and so gives true;
            // whitespace-only text counts as text.
            return string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
