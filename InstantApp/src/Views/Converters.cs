/*
 * Xamarin.Forms binding converters turn bound values into display booleans or text: two test
 * whether a string or DateTime holds a real value, and one formats a DateTime as time or
 * day-plus-time. Any failure, including a wrong value type, is caught and yields false or an empty
 * string, and ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace InstantApp.Views
{
    internal class NotNull : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A null value casts to string and gives false; a non-string throws and lands in
                // the catch.
                return !string.IsNullOrEmpty((string)value);
            } catch
            {
                return false;
            }
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    internal class NotADate : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Unboxing null or a non-DateTime throws, so only a non-default DateTime reaches
                // true.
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

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    internal class FormatDate : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                DateTime date = (DateTime)value;
                if (date == default(DateTime))
                {
                    return "";
                }
                // Parameter "bold,short" splits to ["bold","short"] and matches; a non-string
                // parameter throws and yields "".
                if (
                    (date.Date == DateTime.Now.Date) || 
                    (((string)parameter)?.Split(',').Contains("short") == true)
                )
                {
                    return date.ToString("HH:mm");
                }
                // Uses the current thread culture, not the culture argument.
                return date.ToString("ddd dd-MMM HH:mm");
            } catch
            {
                return "";
            }
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
