using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Converters
{
    /// <summary>
    /// Outlines the partner picture that is the default one. The value is the partner's
    /// SelfUploadedPictureDefault; the parameter names the picture: "0" the self-uploaded one,
    /// "1" the profile picture. The default picture gets a BrandColorOrange brush, the other
    /// (and a null value) a transparent one.
    /// </summary>
    public class DefaultImageStrokeColorConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool selfUploadedIsDefault))
            {
                return Brush.Transparent;
            }

            var isSelfUploadedPicture = parameter?.ToString() == "0";
            if (selfUploadedIsDefault != isSelfUploadedPicture)
            {
                return Brush.Transparent;
            }

            return new SolidColorBrush((Color)Application.Current.Resources["BrandColorOrange"]);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
