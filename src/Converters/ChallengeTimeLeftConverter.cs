using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenroTix.Models;

namespace ZenroTix.Converters
{
    /// <summary>
    /// A PartnerChallenge -> the days left until its due date in local time: "No time limit",
    /// "2 days left", "1 day left", "Due today" or "Overdue". Anything else, e.g. null, gives an
    /// empty text.
    /// </summary>
    public class ChallengeTimeLeftConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is PartnerChallenge challenge))
            {
                return string.Empty;
            }

            if (!challenge.HasTimeLimit)
            {
                return "No time limit";
            }

            var dueDay = challenge.DueDate.ToDateTime().ToLocalTime().Date;
            var daysLeft = (dueDay - DateTime.Now.Date).Days;

            if (daysLeft > 1)
            {
                return $"{daysLeft} days left";
            }

            if (daysLeft == 1)
            {
                return "1 day left";
            }

            return daysLeft == 0 ? "Due today" : "Overdue";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
