/*
 * DateTime helpers for rounding to whole minutes, the hour of the year, Matlab day numbers, week
 * or day numbers to dates, and daylight saving. The Matlab conversions add or remove the fixed
 * offset between Matlab day numbers and OLE Automation dates.
 */
using System;

namespace ElreNia {
    public static class Time {
        public enum eRoundingDirection { Up = 0, Down, Nearest }; //used by RoundTo

        /// <summary>
        /// Rounds <code>DateTime</code> to specified precision.
        /// 
        /// For the nearest calculation we assign a half <paramref name="minutes"/> to the time
        /// before we truncate.
        /// 
        /// For the direction up or down half <paramref name="minutes"/> is ignore and we 
        /// round up or down respectively.
        /// </summary>
        /// <param name="dt">DateTime instance to round</param>
        /// <param name="minutes">Rounding precision in minutes</param>
        public static DateTime RoundTo(DateTime dt, int minutes, eRoundingDirection direction) {
            TimeSpan ts;
            switch (direction) {
                case eRoundingDirection.Up:
                    ts = dt.Subtract(DateTime.MinValue).Add(new TimeSpan(0, minutes, 0));
                    break;
                case eRoundingDirection.Down:
                    ts = dt.Subtract(DateTime.MinValue);
                    break;
                default:
                    ts = dt.Subtract(DateTime.MinValue).Add(new TimeSpan(0, minutes / 2, 0));
                    break;
            }

            // The integer division truncates to a multiple of minutes. With 15 and Nearest, 10:07
            // plus 7 gives 10:14, which becomes 10:00, while 10:08 becomes 10:15. Up adds a whole
            // step, so an exact 10:15 becomes 10:30.
            return DateTime.MinValue.Add(new TimeSpan(0, ((int)ts.TotalMinutes / minutes) * minutes, 0));
        }



        public static int HourOfYear(DateTime time) {
            // One-based: 00:30 on 1 January gives floor(0 + 0.5 + 1) = 1.
            return (int)Math.Floor((time.DayOfYear - 1) * 24 + time.TimeOfDay.TotalHours + 1);
        }

        public static string toMatlabDate(DateTime date) {
            return string.Format("{0,15:F9}", date.Year * 365 + (date.Year - 1) / 4 + date.DayOfYear - 14 + date.TimeOfDay.TotalHours / 24.0);
        }

        public static DateTime FromMatlabDate(double datenum) {
            // Subtracting the offset turns a Matlab day number into an OLE Automation date.
            return DateTime.FromOADate(datenum - 693960);
        }

        public static double ToMatlabDate(DateTime datetime) {
            return datetime.ToOADate() + 693960;
        }

        public static DateTime weeknr2date(int week, int year) {
            int dagnr = (week - 1) * 7 + 1; //the first day of the week
            if (dagnr < 1) dagnr = 1;
            if (dagnr > 365) dagnr = 365;

            int[] aantaldagen = new int[] { 0, 31, 59, 90, 120, 151, 181, 212, 243, 273, 304, 334, 400 };
            // The table holds cumulative days before each month of a non-leap year, and 400 ends
            // the search. Week 10 gives day 64, and since 59 < 64 <= 90 that is day 5 of month 3.
            int id = 1;
            while (aantaldagen[id] < dagnr) id++;
            int dagvdmaand = dagnr - aantaldagen[id - 1];
            DateTime result = new DateTime(year, id, dagvdmaand, 0, 0, 0);
            return result;
        }

        public static DateTime dagnr2date(int dagnr, int year) {
            int[] aantaldagen = new int[] { 0, 31, 59, 90, 120, 151, 181, 212, 243, 273, 304, 334, 400 };
            int restjaar; Math.DivRem(year, 4, out restjaar);
            // Any year divisible by 4 counts as a leap year, so in 2004 day 60 gives 29 February.
            if (restjaar == 0) {
                for (int i = 2; i < 13; i++) aantaldagen[i]++; //alleen in schrikkeljaren, bijv 2004
            }
            int id = 1;
            while (aantaldagen[id] < dagnr) id++;
            int dagvdmaand = dagnr - aantaldagen[id - 1];
            DateTime result = new DateTime(year, id, dagvdmaand, 0, 0, 0);
            return result;
        }

        public static int IsSummerTime(DateTime time) {
            return Convert.ToInt32(time.IsDaylightSavingTime());
        }

        public static System.DateTime ToLocalWinterTime(System.DateTime time) {
            // An hour is subtracted during daylight saving, so the result is local standard time.
            DateTime result = time.ToLocalTime();
            if (result.IsDaylightSavingTime()) {
                result -= new TimeSpan(1, 0, 0);
            }
            return result;
        }
    }
}
