/*
 * Extension methods that write a DateTime as day/month/year text at several precisions, and read
 * such text back. ToDMY round-trips a value through StringExtensions' formatter and
 * ToDateTimeFormat. ToDateTimeFormat tries a pattern under the invariant culture, then a fixed
 * pattern, then Convert.ToDateTime, then TryParse. When none of them succeeds it returns
 * DateTime.MinValue.
 */
using System;
using System.Globalization;

namespace Negocio
{
    public static class DateTimeExtensions
    {
        public static string ToFullDateString(this DateTime source)
        {
            // '/' is quoted but ':' is not, so the time separator follows the current culture,
            // unlike DATEFORMAT.
            return string.Format("{0:dd'/'MM'/'yyyy HH:mm:ss}", source);
        }
        public static string ToFullDateHHMMString(this DateTime source)
        {
            return string.Format("{0:dd'/'MM'/'yyyy HH:mm}", source);
        }

        /// <summary>Date and time without a leading zero in the hour: MinValue gives "01/01/0001 0:00".</summary>
        public static string ToFullDateTimeString(this DateTime source)
        {
            // "H" gives a one-digit hour before ten, while the other formatters here pad it with
            // "HH".
            return string.Format("{0:dd'/'MM'/'yyyy H:mm}", source);
        }

        public static string ToHHMMString(this DateTime source)
        {
            return string.Format("{0:HH:mm}", source);
        }
        /// <summary>
        /// The round trip through text drops everything below a second: 10:20:30.456 comes back as
        /// 10:20:30. Any failure returns the value unchanged.
        /// </summary>
        public static DateTime ToDMY(this DateTime value)
        {
            try
            {
                var f = value.ToFullDateHHMMSString();
                return f.ToDateTimeFormat(DATEFORMAT);

            }
            catch (Exception ex)
            {
                return value;
            }
        }
        private const string DATEFORMAT = "dd'/'MM'/'yyyy HH':'mm':'ss";

        public static DateTime ToDateTimeFormat(this string fecha, string format = DATEFORMAT)
        {
            try
            {
                var date = DateTime.ParseExact(fecha, format, CultureInfo.InvariantCulture,
                    DateTimeStyles.None);
                return date;
            }
            catch (Exception)
            {
                try
                {
                    try
                    {
                        // Under the invariant culture the unquoted ':' is still ':', so this only
                        // adds a chance when the caller passed a different format.
                        return DateTime.ParseExact(fecha, "dd'/'MM'/'yyyy HH:mm:ss", CultureInfo.InvariantCulture,
                            DateTimeStyles.None);
                    }
                    catch (Exception)
                    {
                        return Convert.ToDateTime(fecha);
                    }
                }
                catch (Exception)
                {
                    return (DateTime.TryParse(fecha, out var pDate) ? pDate : default(DateTime));
                }
            }
        }
        public static string ToDateTimeString(this DateTime source)
        {
            try
            {
                return string.Format("{0:dd'/'MM'/'yyyy HH:mm}", source);
            }
            catch (Exception)
            {
                // The fallback text has no time part, unlike the normal "dd/MM/yyyy HH:mm" output.
                return "01/01/1900";
            }
        }
    }
}
