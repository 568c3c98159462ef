using System;
using System.Linq;

namespace InstantApp.Views
{
    internal class NotNull : Xamarin.Forms.IValueConverter
    {
        object Xamarin.Forms.IValueConverter.Convert(object value, global::System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
        {
            try
            {
                return !string.IsNullOrEmpty((string)value);
            } catch
            {
                return false;
            }
        }

        object Xamarin.Forms.IValueConverter.ConvertBack(object value, global::System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
        {
            throw new global::System.NotSupportedException();
        }
    }

    internal class NotADate : Xamarin.Forms.IValueConverter
    {
        object Xamarin.Forms.IValueConverter.Convert(object value, global::System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
        {
            try
            {
                if ((DateTime)value == default(DateTime))
                {
                    return false;
                }
            } catch
            {
                return false;
            }
            return true;
        }

        object Xamarin.Forms.IValueConverter.ConvertBack(object value, global::System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
        {
            throw new global::System.NotSupportedException();
        }
    }

    internal class FormatDate : Xamarin.Forms.IValueConverter
    {
        object Xamarin.Forms.IValueConverter.Convert(object value, global::System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
        {
            try
            {
                DateTime date = (DateTime)value;
                if (date == default(DateTime))
                {
                    return "";
                }
                if (
                    (date.Date == DateTime.Now.Date) || 
                    (((string)parameter)?.Split(',').Contains("short") == true)
                )
                {
                    return date.ToString("HH:mm");
                }
                return date.ToString("ddd dd-MMM HH:mm");
            } catch
            {
                return "";
            }
        }

        object Xamarin.Forms.IValueConverter.ConvertBack(object value, global::System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
        {
            throw new global::System.NotSupportedException();
        }
    }
}
