namespace Entidades
{
    /// <summary>
    /// Date helpers.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Always gives day/month/year with two-digit day and month, whatever the device culture.
        /// </summary>
        public static string ToShortDateString2(this System.DateTime source)
        {
            // The slashes are quoted, so they are written literally instead of being replaced by
            // the current culture's date separator. Day 5 and month 3 always come out as "05/03/"
            // followed by the four-digit year.
            return string.Format("{0:dd'/'MM'/'yyyy}", source);
        }
    }
}
