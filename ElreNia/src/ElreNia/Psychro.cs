using System;


namespace ElreNia {
    public class Psychro {
        
        /// <summary>
        /// Calculates the saturation pressure of water
        /// [Pa]
        /// </summary>
        /// <param name="t">Temperature in [K] or [C]. If t less than 200 t = t + 273.15</param>
        public static double Psatu(double t) {
            double x;
            // Values above 200 are taken as kelvin, others as Celsius; so -80 C and below cannot
            // be passed in Celsius.
            if (t > 200) x = t; else x = t + 273.15;
            double Tsquare = x * x;
            // Separate fits below and above 273.15 K: saturation over ice versus over liquid
            // water.
            if (x <= 273.15d) {
                double a = -0.5674359E04;
                double b = 0.63925247E01;
                double c = -0.96778430E-02;
                double d = 0.62215701E-06;
                double e = 0.20747825E-08;
                double f = -0.94840240E-12;
                double g = 0.41635019E01;
                return Math.Exp(a / x + b + c * x + d * Tsquare + e * Tsquare * x + f * Tsquare * Tsquare + g * Math.Log(x));
            }
            else {
                double a = -0.58002206E04;
                double b = 0.13914993E01;
                double c = -0.48640239E-01;
                double d = 0.41764768E-04;
                double e = -0.14452093E-07;
                double g = 0.65459673E01;
                return Math.Exp(a / x + b + c * x + d * Tsquare + e * Tsquare * x + g * Math.Log(x));
            }
        }
        /// <summary>
        /// Calculates the partial vapour pressure [Pa]
        /// </summary>
        /// <param name="xv">
        /// Water vapour concentration
        ///</param>
        ///<param name="t">Temperature in [K] or [C]. If t less than 200 t = t + 273.15</param>
        public static double XvT_to_VP(double xv, double t) {
            double T;
            if (t > 200)
                T = t;
            else
                T = t + 273.15;
            // Ideal gas law p = rho*R*T/M with xv as vapour density in kg/m3.
            return xv * (Constants.GasConstant * T) / Constants.MolH2O;
        }
        
        public static double XVsatu(double t) {
            double T;
            if (t > 200)
                T = t;
            else
                T = t + 273.15;
            double Psat = Psatu(T);
            // Saturation vapour density in kg/m3; Psatu gets kelvin here so its own conversion is
            // skipped.
            return Psat * Constants.MolH2O / (Constants.GasConstant * T);
        }

        public static double Xsatu(double t) {
            double T;
            if (t > 200)
                T = t;
            else
                T = t + 273.15;
            double Psat = Psatu(T);
            // Saturation moisture content as a mass ratio relative to air at standard pressure.
            return Psat * Constants.MolH2O / (Constants.Pair * Constants.MolAir);
        }

        public static double XvT_to_RV(double xv, double t) {
            return XvT_to_VP(xv, t) / Psatu(t) * 100;
        }
        public static double rhoAir(double t) {
            if (t < 200) t = t + 273.15;
            return Constants.Pair * Constants.MolAir / (Constants.GasConstant * t);
        }
        public static double Twetbulb(double t, double RV) {
            // Estimate placing the wet-bulb temperature one third of the way from air temperature
            // to dew point. Dewpoint gives Celsius, so it is raised to kelvin for a kelvin t.
            return t - (t - Dewpoint(t, RV) - (t > 200 ? 273.15 : 0)) / 3;
        }
        public static double Twetbulb2(double t, double RV) {
            return t - (t - Dewpoint(t, RV) - (t > 200 ? 273.15 : 0)) / 3;
        }

        public static double Dewpoint(double t, double RV) {
            double psat = Psatu(t) * RV;
            // RV above 1.5 is read as a percentage, otherwise as a fraction; e.g. 50 and 0.5 give
            // the same result.
            if (RV > 1.5) psat = psat / 100; 
            // Magnus-type formula in Celsius with 611 Pa as the reference pressure at 0 C.
            return 237.7 * Math.Log10(psat / 611.0) / (7.5 - Math.Log10(psat / 611.0));
        }
        public static double AbsHum(double T, double RH) {
            RH /= 100.0;
            // 0.625 approximates MolH2O/MolAir; result is kg water per kg dry air for RH in
            // percent.
            return 0.625 * (Psatu(T) * RH) / (Constants.Pair - Psatu(T) * RH);
        }

    }
}
