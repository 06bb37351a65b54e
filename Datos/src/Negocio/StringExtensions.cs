/*
 * Extension methods that read text as an integer or a date and format a date as day/month/year
 * text with seconds. TryParseInt and UpperCaseFirst return 0 or the input itself instead of
 * throwing. ToDateTime and ToDateTimeTime work alike: they try an exact pattern first, then
 * Convert.ToDateTime, then DateTime.TryParse, and return DateTime.MinValue when all three fail.
 */
using System;

namespace Negocio
{
    public static class StringExtensions
    {
        /// <summary>The text as an integer; 0 when it isn't one.</summary>
        public static int TryParseInt(this string texto)
        {
            return int.TryParse(texto, out int valor) ? valor : 0;
        }

        /// <summary>The text with its first letter in upper case: "nº serie" gives "Nº serie".</summary>
        public static string UpperCaseFirst(this string texto)
        {
            return string.IsNullOrEmpty(texto) ? texto : char.ToUpper(texto[0]) + texto.Substring(1);
        }

        /// <summary>
        /// The quoted '/' and ':' stay literal whatever the culture is, so DateTime.MinValue gives
        /// "01/01/0001 00:00:00"; ToDMY in DateTimeExtensions builds on this exact shape.
        /// </summary>
        public static string ToFullDateHHMMSString(this DateTime source)
        {
            return string.Format("{0:dd'/'MM'/'yyyy HH':'mm':'ss}", source);
        }

        public static DateTime ToDateTime(this string fecha)
        {
            try
            {
                // The null provider means the current culture, and the pattern has no time part,
                // so any text with a time fails here and goes on to Convert.ToDateTime.
                return DateTime.ParseExact(fecha, "dd'/'MM'/'yyyy", null);
            }
            catch (Exception)
            {
                try
                {
                    // A null input makes ParseExact throw, and Convert.ToDateTime then returns
                    // DateTime.MinValue for it.
                    return Convert.ToDateTime(fecha);
                }
                catch (Exception)
                {
                    return (DateTime.TryParse(fecha, out var pDate) ? pDate : default(DateTime));
                }
            }
        }

        public static DateTime ToDateTimeTime(this string fecha)
        {
            try
            {
                // Here ':' is unquoted, so it must match the current culture's time separator.
                return DateTime.ParseExact(fecha, "dd'/'MM'/'yyyy HH:mm:ss", null);
            }
            catch (Exception)
            {
                try
                {
                    return Convert.ToDateTime(fecha);
                }
                catch (Exception)
                {
                    return (DateTime.TryParse(fecha, out var pDate) ? pDate : default(DateTime));
                }
            }
        }
    }
}
