using System;
using ElreNia;
using Kassimdll;

namespace WaterModeldll
{
    /// <summary>
    /// Precipitation model
    /// </summary>
    public class Precipitation
    {
        public double[] Bruto, Netto;
        private Matrix data = new Matrix("precipitation");

        public Precipitation(double[] data)
        {
            Bruto = new double[data.Length];
            System.Array.Copy(data, Bruto, data.Length);
            Netto = new double[data.Length];
            System.Array.Copy(data, Netto, data.Length);
            // Brut value is kept to be displayed. netto gets adjusted for simulations
            // if precipitation is below the 2 mm the hour counts only if 2 mm is already reached in one day
            // Calculation here works on day basis. Thats why at every day the brut < 2 mm looked.
            double Sum, LimitForReset = 2;
            // Trailing hours that do not make up a full day are not filtered.
            int Days = data.Length / 24;
            for (int i = 0; i < Days; i++)
            {
                Sum = 0;
                for (int j = 0; j < 24; j++)
                {
                    double p = Bruto[i * 24 + j] * 3600 * (1 / 1000.0) * 10000;
                    Sum += p;
                    // The hour that crosses the limit and every later hour keep their gross value.
                    if (Sum > LimitForReset) break;
                    Netto[i * 24 + j] = 0;
                }
            }
        }
    }
}
