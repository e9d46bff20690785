using ElreNia;
using System;

namespace Kassimdll {
    public enum CropType { groente, potplant, snijbloem };
    public class MeteoData {
        public double[] Datenum; // serial date in days (as used by Excel)
        public double[] Tout; // Air temperature [oC]
        public double[] RVout; // Relative Humidity [-]
        public double[] XVout; // Absolute humidity [kg kg-1]
        public double[] Iglob; // Global radiation on a horizontal outside surface [J m-2 s-1]
        public double[] Idir; // Direct beam radiation on a horizontal outdoor surface [J m-2 s-1]
        public double[] Idiff; // Diffuse radiation on a horizontal outdoor surface [J m-2 s-1]
        public double[] Windsp; // Wind speed [m/s]
        public double[] Tsky; // Apparent sky temperature [oC]
        public double[] Cloud; // Fraction cloud cover [-] between 0 and 1
        public double[] Rain; // Rain in [mm/h]
        public double[] DailyIglob; //Daily global radiation outside [J m-2 s-1]

        int count; // nr of records, each record is one hour
        /// <summary>
        /// Columns are read by position, so the input needs at least 11 columns in this order.
        /// </summary>
        internal MeteoData(Matrix data) {
            this.count = data.RowCount;
            Datenum = data.GetCol(0).ToVector();
            Tout = data.GetCol(1).ToVector();
            RVout = data.GetCol(2).ToVector();
            XVout = data.GetCol(3).ToVector();
            Iglob = data.GetCol(4).ToVector();
            Idir = data.GetCol(5).ToVector();
            Idiff = data.GetCol(6).ToVector();
            Windsp = data.GetCol(7).ToVector();
            Tsky = data.GetCol(8).ToVector();
            Cloud = data.GetCol(9).ToVector();
            Rain = data.GetCol(10).ToVector();

            // Negative radiation values are clamped to zero, also for the daily totals below.
            clamp(0.0, Iglob, Double.PositiveInfinity);
            clamp(0.0, Idir, Double.PositiveInfinity);
            clamp(0.0, Idiff, Double.PositiveInfinity);
            // Daily totals are built only with at least one full day; otherwise DailyIglob stays
            // null.
            if (count >= 24) {
                DailyIglob = (new Matrix("Iglob", Iglob).blockmean(24) * 3600 * 24).ToVector();

            }

            for (int i = 0; i < count; i++) {
                Rain[i] = Math.Max(0, Rain[i]);
            }

            int rem;
            // Record count must be whole days, and an empty set passes this check.
            Math.DivRem(count, 24, out rem);
            if (rem > 0)
                throw new Exception("Total meteo data size is not a multiple of 24");
            for (int i = 1; i < count; i++) {
                double dif = Math.Abs(Datenum[i] - Datenum[i - 1] - 1.0 / 24.0);
                // Each step must be one hour within a tenth of a second, 1/864000 day.
                if (dif > 1.0 / 864000.0) { // remainder bigger than a tenth of a second ?
                    throw new Exception("Serial date interval in meteo data has wrong interval(s)");
                }
            }
        }

        public DateTime StartDate { get { return DateTime.FromOADate(Datenum[0]); } }
        public DateTime EndDate { get { return DateTime.FromOADate(Datenum[count - 1]); } }
        public int Count { get { return count; } }
        void clamp(double lowerlim, double[] data, double upperlim) {
            for (int i = 0; i < Count; i++)
                data[i] = Math.Max(Math.Min(data[i], upperlim), lowerlim);
        }

    }
}
