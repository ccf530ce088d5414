/*
 * Formats a DateTime as a relative age for WPF bindings, picking a format string from application
 * resources by age bucket and filling in one count.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;

namespace AntiLogger.ViewModel.Converter
{
    public class TimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than a boxed DateTime makes this cast throw.
            DateTime upperTime = (DateTime)value;
            DateTime nowTime = DateTime.Now;

            TimeSpan diffTime = nowTime.Subtract(upperTime);

            // Hours < 1 and Days < 1 limit this to under an hour; a future time gives negative
            // parts and also lands here.
            if (diffTime.Minutes < 60 && diffTime.Days < 1 && diffTime.Hours < 1)
            {
                if(diffTime.Minutes == 0)
                {
                    return string.Format((string)Application.Current.Resources["AntiLogger.Notifications.Timer.Minutes"], "<1");
                }
                else
                {
                    return string.Format((string)Application.Current.Resources["AntiLogger.Notifications.Timer.Minutes"], diffTime.Minutes);
                }
            }
            else if (diffTime.Hours < 24 && diffTime.Days < 1)
            {
                return string.Format((string)Application.Current.Resources["AntiLogger.Notifications.Timer.Hours"], diffTime.Hours);
            }
            else if(diffTime.Days < 7)
            {
                return string.Format((string)Application.Current.Resources["AntiLogger.Notifications.Timer.Days"], diffTime.Days);
            }
            else if(diffTime.Days >= 7 && diffTime.Days <= 28)
            {
                return string.Format((string)Application.Current.Resources["AntiLogger.Notifications.Timer.Weeks"], diffTime.Days / 7);
            }
            else if(diffTime.Days > 28 && diffTime.Days <= 365)
            {
                return string.Format((string)Application.Current.Resources["AntiLogger.Notifications.Timer.Month"], Math.Max(1, diffTime.Days / 30));
            }
            else
            {
                // Older than 365 days shows a fixed ">1" instead of a count.
                return string.Format((string)Application.Current.Resources["AntiLogger.Notifications.Timer.Years"], ">1");
            }
        }

        /// <summary>
        /// One-way only; any binding that writes back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
