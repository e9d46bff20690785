/*
 * Physical constants shared by the gas calculations; the fields are mutable statics, not readonly.
 */
namespace ElreNia {
    internal static class Constants {
        /// <summary>
        /// Gasconstant;  [J/(kmol*K)]
        /// </summary>
        public static double GasConstant = 8314;
        public static double Pair = 101325;

        public static double MolAir = 28.9645;
        public static double MolH2O = 18.01528;


    }
}
