using System;

namespace ElreNia {
    /// <summary>
    /// Position of the sun and temperature of the sky, in solar time.
    /// </summary>
    public static class Astro {
        static double deg = Math.PI / 180.0;

        /// <summary>
        /// Declination of the sun in radians, from -23.45 degrees at midwinter to +23.45 at
        /// midsummer.
        /// </summary>
        static double declination(double dayOfYear) {
            return -23.45 * deg * Math.Cos(2.0 * Math.PI * (dayOfYear + 10.0) / 365.0);
        }

        /// <summary>
        /// Sunrise and sunset in hours of solar time, symmetric about noon
        /// </summary>
        /// <param name="latitude">degrees north</param>
        public static double[] ZonOpOn(int dayOfYear, double latitude) {
            double cosHourAngle = -Math.Tan(latitude * deg) * Math.Tan(declination(dayOfYear));
            // Clamped for polar day and night, where the sun does not rise or set.
            double halfDay = Math.Acos(Math.Max(-1.0, Math.Min(1.0, cosHourAngle))) / deg / 15.0;
            return new double[] { 12.0 - halfDay, 12.0 + halfDay };
        }

        /// <summary>
        /// Elevation of the sun above the horizon in radians at latitude 52 degrees north;
        /// negative at night
        /// </summary>
        /// <param name="hour">solar time in hours</param>
        public static double Elevation(double dayOfYear, double hour) {
            double lat = 52.0 * deg;
            double decl = declination(dayOfYear);
            double hourAngle = 15.0 * deg * (hour - 12.0);
            return Math.Asin(Math.Sin(lat) * Math.Sin(decl) + Math.Cos(lat) * Math.Cos(decl) * Math.Cos(hourAngle));
        }

        /// <summary>
        /// Apparent sky temperature [oC]. A clear sky radiates as Swinbank's 0.0552 * T^1.5 [K]; a
        /// clouded part radiates at the outside temperature.
        /// </summary>
        /// <param name="tout">outside temperature [oC]</param>
        /// <param name="cloud">cloud cover in octas, 0 clear to 8 overcast</param>
        public static double TSky(double tout, double cloud) {
            double t = tout + 273.15;
            double tclear = 0.0552 * Math.Pow(t, 1.5);
            double n = cloud / 8.0;
            return Math.Pow((1.0 - n) * Math.Pow(tclear, 4) + n * Math.Pow(t, 4), 0.25) - 273.15;
        }
    }
}
