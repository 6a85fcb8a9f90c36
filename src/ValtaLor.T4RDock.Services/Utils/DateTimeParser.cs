/*
 * Turns a Unix timestamp in seconds, fractions allowed, into local time; for example, "86400"
 * gives midnight of 2 January 1970 UTC converted to local time. Unparsable text yields today's
 * date.
 */
using System;

namespace ValtaLor.T4RDock.Services.Utils
{
    public class DateTimeParser
    {
        public static DateTime ConvertUnixTimeStampToDate(string timeStampString)
        {
            double timeStamp = 0;
            if (double.TryParse(timeStampString, out timeStamp))
            {
                DateTime dt = new DateTime(1970, 1, 1);
                dt = dt.AddMilliseconds(timeStamp * 1000).ToLocalTime();
                return dt;
            }
            return DateTime.Today;
        }
    }
}
