/*
 * Formats dates as two-digit day and month with a four-digit year, optionally adding 24-hour time.
 * The quoted slashes stay literal whatever the culture.
 */
using System;

namespace Sincronizacion
{
    public static class DateTimeExtensions
    {
        public static string ToShortDateString3(this DateTime source)
        {
            return source.ToString("dd'/'MM'/'yyyy");
        }

        public static string ToFullDateString(this DateTime source)
        {
            return source.ToString("dd'/'MM'/'yyyy HH:mm:ss");
        }

    }
}
