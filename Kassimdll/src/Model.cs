/*
 * Runs an hourly greenhouse simulation over the span of the meteo data. Model builds MeteoData
 * from a matrix and a Bedrijf from XML parameters. Run then steps the static SimObj clock, calls
 * the daily, update and simulate hooks of the business and its compartment (afd) in a fixed order,
 * tallies screen and lamp hours in static counters, and lets Output copy the compartment's state
 * into arrays at SimObj.Index. Transpiration supplies latent heat, either from a crop-type factor
 * or from an empirical resistance model.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using ElreNia;

namespace Kassimdll {
    /// <summary>
    /// Controller KASSIM
    /// </summary>
    public class Model {
        /// <summary>
        /// Set by the caller before Run; SimObj uses it only when it is not null.
        /// </summary>
        public ProgressBar progressBar;
        XmlNode paramNode;
        /// <summary>
        /// These counters are static, so every Model shares them, and Run adds to them without
        /// resetting them first.
        /// </summary>
        static internal int Eschermdicht = 0;
        static internal int Sschermdicht = 0;
        static internal int nUur = 0;
        static internal int nZomer = 0;
        static internal int nWinter = 0;
        static internal double ppm = 0.0;
        static internal double Tzomer = 0.0, Twinter = 0.0;
        static internal int nBelUur = 0;
        public Output Output;
        public MeteoData Meteo;
        /// <summary>
        /// Static so that Output.Update can reach it through Model.bedrijf; constructing another
        /// Model replaces it for all users.
        /// </summary>
        internal static Bedrijf bedrijf;

        public Model(XmlNode paramNode, Matrix meteo) {
            this.paramNode = paramNode;
            // MeteoData throws here if the row count is not a multiple of 24 or the dates are not
            // hourly, so Bedrijf is never built from bad data.
            this.Meteo = new MeteoData(meteo);
            bedrijf = new Bedrijf(paramNode, this);
        }
        public void Run() {
            Output = new Output(Meteo);
            // Created only for its side effect: the constructor resets SimObj's static clock. The
            // 3600 s step matches one meteo row per hour.
            new SimObj(Meteo.StartDate, Meteo.EndDate, 3600, progressBar);
            while (SimObj.Step()) {
                if (SimObj.NewDay) {
                    bedrijf.Daily();
                    bedrijf.afd.Daily();
                }
                // Per step the order is daily hooks (on a new day only), then Update, then
                // Simulate, each on bedrijf before afd.
                bedrijf.Update();
                bedrijf.afd.Update();
                bedrijf.Simulate();
                bedrijf.afd.Simulate();   // has to occur after bedrijf simulate,(contains values used in this afd.Simulate())
                if (bedrijf.afd.Sschermdicht) {
                    Sschermdicht++;
                }
                if (bedrijf.afd.Eschermdicht) {
                    Eschermdicht++;
                }
                if (bedrijf.afd.Plamp > 0) {
                    nBelUur++;
                }
                // Written after both Simulate calls, so each output row holds the state at the end
                // of that hour.
                Output.Update();
            }
        }
        public int Count { get { return Meteo.Count; } }
        public DateTime StartDate { get { return Meteo.StartDate; } }
        public DateTime EndDate { get { return Meteo.EndDate; } }
    }

    public class Output {
        MeteoData meteo;
        int count;

        public double[] SpTair;
        public double[] Tair;
        public double[] RHair;
        public double[] GrowStage;
        public double[] PARcrop;
        public double[] RADcrop;
        public double[] Tpipe;
        public double[] Transpiration;
        public double[] Biomass;
        public double[] Condensation;
        public double[] Pketel;
        public double[] Gas;
        public double[] Warmtevraag;
        public double[] Ventilation;
        public double[] CO2dose;

        /// <summary>
        /// Every array has one slot per meteo record, which matches the steps SimObj produces for
        /// hourly data.
        /// </summary>
        internal Output(MeteoData meteo) {
            this.meteo = meteo;
            this.count = meteo.Count;
            this.SpTair = new double[count];
            this.Tair = new double[count];
            this.RHair = new double[count];
            this.GrowStage = new double[count];
            this.PARcrop = new double[count];
            this.RADcrop = new double[count];
            this.Tpipe = new double[count];
            this.Transpiration = new double[count];
            this.Biomass = new double[count];
            this.Condensation = new double[count];
            this.Pketel = new double[count];
            this.Gas = new double[count];
            this.Warmtevraag = new double[count];
            this.Ventilation = new double[count];
            this.CO2dose = new double[count];
        }

        /// <summary>
        /// Stores at SimObj.Index, which is 0 on the first step and rises by one per later step.
        /// </summary>
        internal void Update() {
            SpTair[SimObj.Index] = Model.bedrijf.afd.spTair;
            Tair[SimObj.Index] = Model.bedrijf.afd.Tkas;
            RHair[SimObj.Index] = Model.bedrijf.afd.RVkas;
            GrowStage[SimObj.Index] = Model.bedrijf.afd.groeistadium;
            RADcrop[SimObj.Index] = Model.bedrijf.afd.RADcrop;
            PARcrop[SimObj.Index] = Model.bedrijf.afd.PARcrop;
            Tpipe[SimObj.Index] = Model.bedrijf.afd.Tpipe;
            Transpiration[SimObj.Index] = Model.bedrijf.afd.verdamping;
            Biomass[SimObj.Index] = Model.bedrijf.afd.biomass;
            Condensation[SimObj.Index] = Model.bedrijf.afd.condensatie;
            Pketel[SimObj.Index] = Model.bedrijf.Pketel;
            Gas[SimObj.Index] = Model.bedrijf.gasverbruik;
            Warmtevraag[SimObj.Index] = Model.bedrijf.Wvraag;
            Ventilation[SimObj.Index] = Model.bedrijf.afd.vent;
            CO2dose[SimObj.Index] = Model.bedrijf.afd.CO2gift;

        }

        /// <summary>
        /// Writes a header of %-prefixed lines with the first and last dates, then one
        /// tab-separated row per record holding only the date serial and Tout.
        /// </summary>
        public void Save(string filename) {
            System.IO.StreamWriter writer = new System.IO.StreamWriter(filename);
            writer.WriteLine("%{0}:{1}", DateTime.FromOADate(meteo.Datenum[0]).ToString("dd-MM-yyyy"), DateTime.FromOADate(meteo.Datenum[meteo.Count - 1]).ToString("dd-MM-yyyy"));
            writer.WriteLine("%(1) DateTime [Excel]");
            writer.WriteLine("%(2) Tout [oc]");
            for (int i = 0; i < count; i++) {
                // F6 keeps 1e-6 day, about 0.09 s, so the hourly date serials survive the round
                // trip.
                writer.Write("{0,1:F6}\t", meteo.Datenum[i]);
                writer.Write("{0,1:F1}\t", meteo.Tout[i]);
                writer.WriteLine();
            }
            writer.Close();
        }
    }

    public class SimObj {
        static DateTime startdate, enddate;
        static int count;
        static DateTime time;
        static bool initialized;
        static int step; // seconds
        static int index;
        static double sunrise;
        static double sunset;
        static ProgressBar progressBar = null;
        static bool newday = false;

        /// <summary>
        /// The bar is passed as object and cast with 'as', so anything that is not a ProgressBar
        /// becomes null and is ignored.
        /// </summary>
        public SimObj(DateTime _startdate, DateTime _enddate, int _step, object _progressBar) {
            startdate = _startdate;
            enddate = _enddate;
            step = _step;
            time = startdate;
            index = 0;
            initialized = false;
            // The cast applies to the ceiling before the division. For 24 hourly records the span
            // is 82800 s, 82800 / 3600 = 23, and adding 1 gives 24 steps.
            count = (int)Math.Ceiling(enddate.Subtract(startdate).TotalSeconds) / step + 1;
            progressBar = _progressBar as ProgressBar;
            if (progressBar != null) {
                progressBar.Maximum = Count;
                progressBar.Value = 0;
                progressBar.Show();
            }
        }

        public static int Count { get { return count; } }
        public static int CountPerDay { get { return (86400 / step); } }
        public static double Progress { get { return (double)index / count; } }

        /// <summary>
        /// The first call does not advance time and returns true at startdate with index 0. Each
        /// later call adds step seconds and increments index. The day number is read before the
        /// advance so that a change can be detected.
        /// </summary>
        public static bool Step() {
            int simday = SimDay;
            if (initialized) {
                time = time.AddSeconds(step);
            }
            // The one-second margin keeps the step that lands exactly on enddate.
            if (time > enddate.AddSeconds(1))
                return false;
            // A step is a new day on the first call, or when SimDay changed and the previous step
            // was not already a new day.
            if (!initialized || (!newday && simday != SimDay)) {
                newday = true;
            } else {
                newday = false;
            }
            if (newday) {
                double[] sunTimes = Astro.ZonOpOn(time.DayOfYear, 52.0);
                sunrise = sunTimes[0];
                sunset = sunTimes[1];
                if (progressBar != null) {
                    // After index is set, it is lowered to index-1 when positive; the bar
                    // therefore lags one step behind.
                    progressBar.Value = index;
                    if (index > 0)
                        progressBar.Value = index - 1;
                    progressBar.Refresh();
                }
            }
            if (initialized)
                index++;
            initialized = true;
            return true;
        }
        public static int Index { get { return index; } }
        public static DateTime Time { get { return time; } }
        public static int SimSecs { get { return (int)(time.Subtract(startdate).TotalSeconds); } }
        /// <summary>
        /// Counts whole days elapsed since startdate, not calendar days.
        /// </summary>
        public static int SimDay { get { return (int)Math.Floor(time.Subtract(startdate).TotalDays); } }
        public static int DayOfYear { get { return time.DayOfYear; } }
        /// <summary>
        /// Floors DayOfYear/7, so days 1 to 6 give week 0 and day 7 gives week 1.
        /// </summary>
        public static int WeekOfYear { get { return (int)Math.Floor(time.DayOfYear / 7.0); } }
        public static bool NewDay { get { return newday; } }
        public static bool WorkDay { get { return (time.DayOfWeek != DayOfWeek.Saturday && time.DayOfWeek != DayOfWeek.Sunday); } }
        /// <summary>
        /// True from 07:00 through 22:59 on Monday to Friday.
        /// </summary>
        public static bool PeakHour { get { return (time.Hour >= 7 && time.Hour < 23 && WorkDay); } }
        public static int HourOfDay { get { return time.Hour; } }
        public static double SunRise { get { return sunrise; } }
        public static double SunSet { get { return sunset; } }
        public static double DayLength { get { return (sunset - sunrise); } }
        /// <summary>
        /// Compares the integer hour strictly against the sunrise and sunset values, so the hours
        /// equal to them count as night.
        /// </summary>
        public static bool DayTime { get { if ((HourOfDay > SunRise) && (HourOfDay < SunSet)) return true; return false; } }
    }

    public class Transpiration {

        /// <summary>
        /// Returns the larger of LAI*factor and 0.6*PswGewas. For example, groente with LAI 3 gives
        /// 11.25, and PswGewas 100 gives 60, so the result is 60.
        /// </summary>
        public static double LatentHeat(CropType croptype, double LAI, double PswGewas) {
            double factor = 3.0;
            switch (croptype) {
                case CropType.groente: factor = 3.75; break;
                case CropType.potplant: factor = 2.8; break;
                case CropType.snijbloem: factor = 3.5; break;
                default: throw new Exception("Unknown crop type");
            }
            return Math.Max(LAI * factor, PswGewas * 0.6);

        }

        /// <summary>
        /// Empirical transpiration in W/m2 from crop, air, radiation and CO2 state. LAI 0 returns 0
        /// before any checks, and LAI above 5.2 throws.
        /// </summary>
        public static double LatentHeat(double RH, double LAI, double Tair, double swRadCrop, double ppm, double Tcov, double Tpipe, double Tfloor) {
            if (LAI == 0) {
                return 0;
            }
            if (LAI > 5.2)
                throw new Exception("Transpiration calculation not valid for LAI exceeding 5.2");

            // Averages the cover temperature with a pipe and floor mix weighted 0.07/0.93.
            double Tambiance = (Tcov + 0.07 * Tpipe + 0.93 * Tfloor) / 2.0;
            double Gtdw = 0.14 * LAI;
            double CPa = 65.8;                             // moist air heat capacity, taken constant
            double saturatedVP = Psychro.Psatu(Tair);   // AH32
            // RH is in percent here, so 85 gives 0.85 of the saturated pressure.
            double currentVP = RH / 100.0 * saturatedVP;   // AH33

            // Held at 1 or more, which keeps the (rbS1 + C3) divisor in W1 positive.
            double rbS1 = Math.Max(1, Gtdw * swRadCrop / (2.0 * LAI));               // AH35
            double Gtb;
            if (swRadCrop <= 10)
                Gtb = Tair + 0.16 * (Tambiance - Tair) - 0.1 * (saturatedVP - currentVP) / CPa;
            else
                Gtb = Tair + 0.006 * swRadCrop + 0.08 * (Tambiance - Tair) - 0.25 * (saturatedVP - currentVP) / CPa;

            //AH23-AH26
            // W1 is Leaf stomatal resistance (s/m)
            // W3 is Turbulent exchange resistance (-)
            // W4 is Boundary layer resistance (-)
            double C1 = 658.5;
            double C2 = 0.0;
            double C3 = 0.0;
            double C4 = 0.005;
            double C5 = 33.6;
            var AHpowerFormula = 2.0;
            var AHC6rateplus = 200;
            double C6 = 1.1E-11;
            var AHC6powerFormula = 5.2;
            var AHC7maxvalue = 3.8;
            // Above 10 W/m2 the daylight coefficient set is used; 10 itself counts as night, as in
            // the Gtb choice above.
            if (swRadCrop > 10)     //>10 = daglicht   //<=10 = nacht     
            {
                C1 = 82;
                C2 = 4.3;
                C3 = 0.54;
                C4 = 0.023;
                C5 = 24.5;
                C6 = 6.1E-07;
                AHC6powerFormula = 4.3;
            }

            // W3 grows with the square of ppm above 200 and is capped at 1.5. W4 grows with the
            // vapour pressure deficit and is capped at AHC7maxvalue (3.8).
            double W3 = Math.Min(1.5, 1 + C6 * Math.Pow(ppm - 200.0, 2.0));            // AH24
            double W4 = Math.Min(AHC7maxvalue, 1 + AHC6powerFormula / 1000000.0 * Math.Pow(saturatedVP - currentVP, AHpowerFormula));            // AH25
            // Stomatal resistance is a base curve in rbS1 and a quadratic penalty for Gtb away
            // from C5, scaled by the CO2 and humidity factors.
            double W1 = C1 * (rbS1 + C2) / (rbS1 + C3) * (1 + C4 * Math.Pow(Gtb - C5, 2.0)) * W3 * W4;           // AH23
            // Larger W1 lowers the flux. The flux rises with radiation, with ambient temperature
            // above Gtb, and with the vapour deficit.
            double waterVapourFlux = 15.0 * LAI / (3.0 + W1 / AHC6rateplus) * (swRadCrop / 40.0 + (Tambiance - Gtb) / 3.0 + (saturatedVP - currentVP) / CPa);   // AH27
            return waterVapourFlux;

        }

        /// <summary>
        /// Divides the crop-type latent heat by 2.26E6 J/kg to give a water vapour flow.
        /// </summary>
        public static double Transp(CropType croptype, double LAI, double PswGewas) {
            return LatentHeat(croptype, LAI, PswGewas) / 2.26E6;
        }

    }
}
