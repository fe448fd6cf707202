/*
 * Converts between DateTime values and two text forms. One is a packed form made of fixed-width
 * digit fields: year, day of year, hour, minute, second and millisecond. The other is a readable
 * form like "D-Mon-YYYY HH:MM:SS.sss". makePaddedString builds every fixed-width field, so both
 * formatters share its clamping and zero-padding. The parser reads the packed form back by
 * position. It turns the day of year into a month and day using month lengths that allow for leap
 * years. The "Current" methods pass the present UTC time to the formatters.
 */
using System;
using System.Windows.Forms;

namespace QuaviNo
{
    public static class SOLDENEXTime
    {
        private static String[] months =
        {
            "Jan","Feb","Mar","Apr","May","Jun","Jul","Aug","Sep","Oct","Nov","Dec",
        };
        /// <summary>
        /// Values wider than width are clamped to all nines, so 12345 with width 4 gives "9999".
        /// Shorter values are padded with leading zeros, so 7 with width 3 gives "007".
        /// </summary>
        private static String makePaddedString(int value, int width)
        {
            String numberRepr = "";

            if (value > Math.Pow(10,width)-1)
                numberRepr = Convert.ToString((int) Math.Pow(10, width) - 1);
            else
                numberRepr = Convert.ToString(value);

            String paddingString = "";
            while ((paddingString.Length + numberRepr.Length) < width)
                paddingString += "0";

            return paddingString + numberRepr;
        }

        public static String GetCurrentSOLDENEXTimeInUCT()
        {
            // Get GMT time
            DateTime gmt = DateTime.Now.ToUniversalTime();
            return GetSOLDENEXTimeFromDateTime(gmt);
        }
        /// <summary>
        /// Joins 4+3+2+2+2+3 digits into a 16-character string. GetDateTimeFromSOLDENEXTime reads
        /// back those same offsets.
        /// </summary>
        public static String GetSOLDENEXTimeFromDateTime(DateTime time)
        {
            String soldenexTime = "";

            // YYYY
            soldenexTime += makePaddedString(time.Year, 4);
            // DDD
            soldenexTime += makePaddedString(time.DayOfYear, 3);
            // HH
            soldenexTime += makePaddedString(time.Hour, 2);
            // MM
            soldenexTime += makePaddedString(time.Minute, 2);
            // SS
            soldenexTime += makePaddedString(time.Second, 2);
            // SSS
            soldenexTime += makePaddedString(time.Millisecond, 3);

            return soldenexTime;
        }
        public static String GetCurrentSOLDENEXReadableTimeInUCT()
        {
            // Get GMT time
            DateTime gmt = DateTime.Now.ToUniversalTime();
            return GetSOLDENEXReadableTimeFromDateTime(gmt);

        }
        /// <summary>
        /// The day and year are not padded, and the month name comes from months at index Month-1.
        /// Any exception is caught, and its message is returned in place of a time, so callers
        /// always get a string.
        /// </summary>
        public static String GetSOLDENEXReadableTimeFromDateTime(DateTime time)
        {
            String readableTime;

            try
            {
                readableTime = time.Day + "-";
                readableTime += months[time.Month-1] + "-";
                readableTime += time.Year + " ";
                readableTime += makePaddedString(time.Hour, 2) + ":";
                readableTime += makePaddedString(time.Minute, 2) + ":";
                readableTime += makePaddedString(time.Second, 2) + ".";
                readableTime += makePaddedString(time.Millisecond, 3);
            }
            catch (Exception e)
            {
                readableTime = e.Message;
            }

            return readableTime;
        }
        public static String GetSOLDENEXReadableTimeFromSOLDENEXTime(String soldenexTime)
        {
            DateTime time = GetDateTimeFromSOLDENEXTime(soldenexTime);
            return GetSOLDENEXReadableTimeFromDateTime(time);
        }
        /// <summary>
        /// Each field is read only when the string is long enough to hold it; otherwise that field
        /// is 0. Convert.ToUInt16 throws on text that is not a number.
        /// </summary>
        public static DateTime GetDateTimeFromSOLDENEXTime(String soldenexTime)
        {
            int Year, Doy, Day, Hr, Min, Sec, Msec;
            int CalcMonth =1;

            if (soldenexTime.Length >= 4)
                Year = Convert.ToUInt16(soldenexTime.Substring(0, 4));
            else
                Year = 0;

            if (soldenexTime.Length >= 7)
                Doy = Convert.ToUInt16(soldenexTime.Substring(4, 3));
            else 
                Doy = 0;

            if (soldenexTime.Length >= 9)
                Hr = Convert.ToUInt16(soldenexTime.Substring(7, 2));
            else
                Hr = 0;

            if (soldenexTime.Length >= 11)
                Min = Convert.ToUInt16(soldenexTime.Substring(9, 2));
            else
                Min = 0;

            if (soldenexTime.Length >= 13)
                Sec = Convert.ToUInt16(soldenexTime.Substring(11, 2));
            else
                Sec = 0;

            if (soldenexTime.Length >= 16)
                Msec = Convert.ToUInt16(soldenexTime.Substring(13, 3));
            else
                Msec = 0;

            System.Globalization.Calendar calendar = new System.Globalization.GregorianCalendar();
            int[] monthDays = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };

            // If leap year, Feb has 29 days
            if (calendar.IsLeapYear(Year))
                monthDays[1] = 29;

            // foreach months, subtract out all days and assume it's the next month
            int i = 0;
            // Whole months are subtracted until the remainder fits in month i. For example, day 60
            // of a non-leap year: 60>31 leaves 29 with i=1, then 29>28 leaves 1 with i=2, giving
            // March 1.
            while (Doy > monthDays[i])
            {
                Doy -= monthDays[i];
                i++;
            }

            Day = Doy; // Doy is decremented so is actually day of month now
            CalcMonth = i + 1;

            return new DateTime(Year, CalcMonth, Day, Hr, Min, Sec, Msec);
        }
    }
}
