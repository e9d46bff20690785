using System;
using ElreNia;

namespace Kassimdll {
    public static class Photosynthesis{
        static double EFF0 = 0.017;
        static double RD20 = 0.05;
        static double Q10RD = 2.0;
        static double FAC = 0.99;
        static double refgr = 0.25;
        static double kdif = 0.74;
        static double scv = 0.15;
        static double[] x_gauss = new double[] { 0.1127, 0.5, 0.8873 };
        static double[] w_gauss = new double[] { 0.2778, 0.4444, 0.2778 };


        /// <summary>
        /// Piecewise linear: 0.000001 at 5 °C, rising to 0.004 at 25 °C and down to about 0.000001
        /// at 40 °C; outside 5..40 it stays at 0.000001, so 1/G is never a division by zero.
        /// </summary>
        public static double G_Carboxilation(double temp) {
            if (temp < 5.0)
                return 0.000001 ;
            else if (temp < 25.0)
                return 0.000001 + 0.00019995 * (temp - 5);
            else if (temp <= 40.0)
                return 0.004 + -0.0002666 * (temp - 25);
            else
                return 0.000001 ;
        }

        /// <summary>
        /// Triangle peaking at 2.5 at 30 °C and zero below 5 and above 40 °C.
        /// </summary>
        public static double maxPhot(double temp) {
            if (temp < 5) // p. 289
                return 0.0;
            else if (temp < 30)
                return 0.1 * (temp - 5);
            else if (temp <= 40)
                return 2.5 - 0.25 * (temp - 30);
            else
                return 0.0;
        }

        public static double co2CompensationPoint(double temp) {
            return 42.7 + 1.68 * (temp - 25) + 0.012 * (temp - 25) * (temp - 25);
        }

        public static double lightEff(double temp, double ppm) {
            double Co2CompPoint = co2CompensationPoint(temp);
            // At 25 °C the compensation point is 42.7, so at 1000 ppm the factor is
            // 0.017*957.3/1085.4, about 0.015.
            double EFF = EFF0 * (ppm - Co2CompPoint) / (ppm + 2 * Co2CompPoint);
            if (EFF < 0.0) // negative responses (dark respiration) not included in Kassim
                EFF = 0.0;
            return EFF;
        }

        public static double maxAssimRate(double temp, double ppm, double Rstomata) {
            double co2CompPoint = co2CompensationPoint(temp);
            double co2Limited = (ppm - co2CompPoint) * 1.83 / (Rstomata + 1 / G_Carboxilation(temp));
            double lightLimited = maxPhot(temp);
            // Non-rectangular hyperbola with curvature 0.99 joining the CO2 limited and light
            // limited rates.
            double netRate = (co2Limited + lightLimited - Math.Sqrt(Math.Pow((co2Limited + lightLimited), 2.0) - 4 * FAC * co2Limited * lightLimited)) / (2 * FAC);    //net standing photosynt rate

            double rdm = RD20 * Math.Pow(Q10RD, 0.1 * (temp - 20));
            double Astpot = netRate + rdm;  //standing+hanging gross phot rate

            return Astpot;
        }

        public static double Maintenance(double tcan, double lai) {
            double AResp = 0.015 * Math.Pow(2, 0.1 * (tcan - 20)); //p. 291
            // A two row lookup table: LAI 0 and 20 in column 0, the rescale factor in column 1.
            Matrix table = new Matrix(2, 2);
            table[0, 0] = 0.0;        //LAI
            table[1, 0] = 20.0;

            table[1, 1] = 1.04;       //rescale factor

            double AVRef = table.Table1(lai) * AResp / 86400;

            return AVRef + lai * 0.0001 / 3600.0;
        }

        /// <summary>
        /// Computes total assimilation of a crop based on Leaf photosynthesis
        /// </summary>
        /// <param name="parDir">direct light W/m2 (greenhouse)</param>
        /// <param name="parDif">diffuse light, W/m2 (greenhouse)</param>
        /// <param name="elevat">elevation angle of the sun</param>
        /// <param name="ppm">CO2 concentration</param>
        /// <param name="temp">crop temperature</param>
        /// <param name="lai">actueel lai</param>
        /// <param name="Rstomata">stomatal resistance</param>
        /// <returns></returns>
        public static double Assimilation(double parDir, double parDif, double elevat, double ppm, double temp, double lai, double Rstomata) {

            double Atot = 0.0;
            double Ass, Adifss;
            double Hass;
            double Hss;

            // Only parDif is checked; parDir is ignored when parDif is below 0.1.
            if (parDif < 0.1)
                return 0.0;	//No light -> no extra calculations

            double Astmax = maxAssimRate(temp, ppm, Rstomata);
            double rue = lightEff(temp, ppm); //get extra efficiency per ppm and temperature

            // With scatter 0.15, r1 is about 0.922 and a1 about 0.041.
            double r1 = Math.Sqrt(1.0 - scv);
            double a1 = (1.0 - r1) / (1.0 + r1);
            double E = Math.Exp(-kdif * lai);
            double Rqd = (a1 - refgr) / (refgr - 1 / a1) * E * E;
            double Rho = -a1 * a1 * E * E;
            double ma = (a1 + Rho / a1) / (1.0 + Rho);

            // Elevation is held at 1 degree or more so that ts never reaches zero in the divisions
            // below.
            if (elevat < 1.0)
                elevat = 1.0;

            double ts = Math.Sin(elevat * 6.283184 / 360);

            double KRctld = 0.2 + 0.6 * ts;
            double KRctls = 0.9 + 0.055 * Math.Sin(2.0 * elevat * 6.283184 / 360.0);

            //As affected by light penetration (2-stream model)
            double a = a1 * 2 * KRctld / (KRctld + ts);
            double b = KRctld / ts;
            double Kcam = b * r1;
            double Rb = Math.Exp(-Kcam * lai);
            double Rho2 = -a * a * Rb * Rb;
            double p = Rb * (1.0 - a * a) / (1.0 + Rho2);

            //direct radiation
            double an = refgr * parDir * p / (1.0 - ma * refgr);

            //For all three layers compute gross leaf assimilation
            for (int j = 0; j < 3; j++) {
                // Three point Gauss quadrature at relative depths 0.1127, 0.5 and 0.8873 with
                // weights summing to 1.
                double hlai = lai * x_gauss[j]; //LAI at gauss distributed height
                double si = (1.0 - a1) * kdif * (parDif * (Math.Exp(-kdif * hlai) + Rqd * Math.Exp(kdif * hlai) / a1) / (1.0 + Rqd) + an * (Math.Exp(kdif * (hlai - lai)) + Rho * Math.Exp(kdif * (lai - hlai)) / a1) / (1.0 + Rho));
                Ass = 0.0;

                double sb = (1.0 - a) * parDir * Kcam * (Math.Exp(-Kcam * hlai) + Rho2 * Math.Exp(Kcam * hlai) / a) / (1.0 + Rho2);
                double sg = (1.0 - scv) * parDir * b * Math.Exp(-b * hlai);
                double Hbarss = (1.0 - scv) * parDir / ts;     //diffuse
                double Hbar = Math.Exp(-b * hlai);          //direct

                Adifss = si + (sb - sg);

                for (int i = 0; i < 3; i++) {
                    Hss = Adifss + Hbarss * (KRctld + KRctls * (x_gauss[i] - 0.5));
                    Ass = Ass + w_gauss[i] * Astmax * (1.0 - Math.Exp(-Hss * rue / Astmax));
                }

                //Hass is dependent on both direct and diffuse radiation
                Hass = Astmax * (1.0 - Math.Exp(-rue * Adifss / Astmax));
                // Sunlit share Hbar uses the per leaf angle sum; the shaded share uses diffuse
                // light alone.
                Atot = Atot + (Ass * Hbar + (1.0 - Hbar) * Hass) * w_gauss[j];
            }
            Atot = Atot * lai * 0.000001; //0.000001 to convert to kg m2 s1
            return Atot;
        }

    }
}
