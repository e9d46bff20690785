using System;

namespace Kassimdll {
    /// <summary>
    /// Greenhouse heating functions
    /// </summary>
    public static class GHfun {
        /// <summary>
        /// Heat output of a heating pipe [W per m pipe]: free convection to the air, 1.32 *
        /// (dT/D)^0.25 W/m2K, plus radiation with emissivity 0.9 to surroundings at 20 oC.
        /// </summary>
        /// <param name="dT">pipe temperature above the air [K]</param>
        /// <param name="diameter">outer diameter [mm]</param>
        public static double Ppipe(double dT, double diameter) {
            double d = diameter / 1000.0;
            double tair = 293.15;
            double convection = 1.32 * Math.Pow(dT / d, 0.25) * dT;
            double radiation = 0.9 * 5.67E-8 * (Math.Pow(tair + dT, 4) - Math.Pow(tair, 4));
            return Math.PI * d * (convection + radiation);
        }
    }
}
