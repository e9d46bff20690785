/*
 * Simulates a greenhouse's water and nutrient flows hour by hour. Run reads greenhouse, water-type
 * and evaporation settings from the parameter XML and builds storages for the medium, mix tank,
 * drain tank, basin and the supply sources. It takes hourly evapotranspiration and condensation
 * either from the Kassimdll climate model or from fixed daily rates. In each simulated hour it
 * fills the mix tank from recycled drain and then from sources in priority order, doses recipe
 * nutrients toward an EC target, and feeds the medium. It then removes crop uptake, leakage and
 * drain, flushes the filter, discharges drain when sodium is too high, refills the basin and
 * tanks, and records everything in outputs. The properties depend on state created by Run, and
 * Ready becomes true only when Run completes without throwing.
 */
using System;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using Kassimdll;
using ElreNia;

namespace WaterModeldll
{
    public class Model
    {
        /// <summary>
        /// Optional; it is handed to the climate model and to SimObj, and stays null when the
        /// parameterless constructor is used.
        /// </summary>
        private ProgressBar progressBar;
        /// <summary>
        /// Filled by Run with one series per recorded quantity, indexed by simulation hour; it is
        /// rebuilt on every call.
        /// </summary>
        public Outputs outputs;
        /// <summary>
        /// Created inside Run, so Count and Meteo, which read through it, are usable only after Run
        /// has reached that point.
        /// </summary>
        private Kassimdll.Model kassim;
        private double maxNaConc;
        /// <summary>
        /// Cleared at the start of Run and set only after the hourly loop ends, so any exception
        /// leaves it false.
        /// </summary>
        private bool ready;

        /// <summary>
        /// Sorting based on Priority, number less than 1 is not enabled
        /// </summary>
        private static int comparePriority(Storage x, Storage y)
        {
            // Gives an ascending order, so a source with a smaller Priority number is drained
            // first when the mix tank is topped up.
            if (x.Priority > y.Priority)
                return 1;
            else if (x.Priority < y.Priority)
                return -1;
            else
                return 0;
        }

        public Model()
        {
        }

        public Model(ProgressBar progressBar)
        {
            this.progressBar = progressBar;
        }

        /// <summary>
        /// Only one overload exists, and exceptions end it early: an unknown enum text, an unknown
        /// filter water source, duplicate source priorities, a source shortage, mix tank shortfall
        /// in soil mode, medium overflow or unmet crop demand.
        /// </summary>
        public void Run(XmlNode parNode, XmlNode watertypesNode, Matrix meteoData)
        {
            // Suppresses XML parameter messages for the run; the stream is closed again before
            // each throw and at the end.
            Xml.ShowMessages = false;
            Xml.MessagesStream = null;
            ready = false;
            CropName cropType = (CropName)Enum.Parse(typeof(CropName), new XmlParameter(parNode, "greenhouse", "croptype", "tomaat").AsString, true);
            CultivationSystem system = CultivationSystem.substrate;
            // closedSystem true gives a recirculating substrate system, and false gives soil,
            // which later forces the drain percentage to zero.
            if (new XmlParameter(parNode, "greenhouse", "closedSystem", true, "boolean", "").AsBool)
                system = CultivationSystem.substrate;
            else
                system = CultivationSystem.soil;
            DischargeStrategy dischargeStrategy = (DischargeStrategy)Enum.Parse(typeof(DischargeStrategy), new XmlParameter(parNode, "greenhouse", "dischargeStrategy", DischargeStrategy.none.ToString()).AsString, true);
            // Kept as a percent here; it is divided by 100 into drainPercFactor at each new day.
            double drainPerc = new XmlParameter(parNode, "greenhouse", "drainperc", 30, "%").AsDouble;
            double percCondensRecycled = new XmlParameter(parNode, "greenhouse", "percCondensRecycled", 80, "%").AsDouble/100.0;
            double percTranspRecycled = new XmlParameter(parNode, "greenhouse", "percTranspRecycled", 0, "%").AsDouble/100.0;
            double draintankDischargeFrac = new XmlParameter(parNode, "greenhouse", "draintankDischargeFrac", 0.1, "-").AsDouble;
            // The multiplier 1000/10000/3600 turns m3 per hectare per hour into litres per square
            // metre per second, and the hourly loop multiplies by 3600 again. For example, 0.2
            // m3/ha/h becomes about 5.56e-6 l/m2/s, which is 0.02 l/m2 each hour.
            double tapwaterCap = new XmlParameter(parNode, "greenhouse", "tapwaterCapacity", 0.2, "m3/ha/h").AsDouble * 1000.0 / 10000.0 / 3600.0;
            double rainwaterCap = new XmlParameter(parNode, "greenhouse", "rainwaterCapacity", 100, "m3/ha/h").AsDouble * 1000.0 / 10000.0 / 3600.0;
            double draintankMinlevel = new XmlParameter(parNode, "greenhouse", "draintankMinlevel", 0.75, "-").AsDouble/100;
            double leakageLim = new XmlParameter(parNode, "greenhouse", "leakage", 1.5, "%").AsDouble/100;
            // Dividing by 10 converts m3/ha into l/m2, so the default 1.63 becomes 0.163. The next
            // two filter values use the same conversion and are applied per hourly step without
            // further scaling.
            double filterFlushLim = new XmlParameter(parNode, "greenhouse", "filterCleanFrac", 1.63, "m3/ha").AsDouble/10.0;
            double filterFlushCap = new XmlParameter(parNode, "greenhouse", "filterCleanCap", 1.0, "m3/ha/h").AsDouble/10.0;
            double filterContent = new XmlParameter(parNode, "greenhouse", "filterCleanLim", 150, "m3/ha").AsDouble/10.0;
            maxNaConc = new XmlParameter(parNode, "greenhouse", "MaxNaConc", 3, "mmol/l", "Max drain Na-concentration [mmol/l]").AsDouble;

            // When the cap is disabled it becomes infinite, so the hourly Math.Min on rainfall
            // always passes the net precipitation through unchanged.
            if (!new XmlParameter(parNode, "greenhouse", "rainwaterCapacityEna", false, "bool").AsBool)
                rainwaterCap = double.PositiveInfinity;
             
            // Each water type picks its solution by the type name given under watertypes/<name>.
            // Na is then overwritten for five of them. Condensate keeps the Na of its named type.
            Solution surfaceSolution = new Solution(watertypesNode, new XmlParameter(parNode, "watertypes/" + WaterType.surfacewater.ToString(), "type").AsString);
            Solution tapSolution = new Solution(watertypesNode, new XmlParameter(parNode, "watertypes/" + WaterType.tapwater.ToString(), "type").AsString);
            Solution rainSolution = new Solution(watertypesNode, new XmlParameter(parNode, "watertypes/" + WaterType.rainwater.ToString(), "type").AsString);
            Solution groundSolution = new Solution(watertypesNode, new XmlParameter(parNode, "watertypes/" + WaterType.groundwater.ToString(), "type").AsString);
            Solution osmosisSolution = new Solution(watertypesNode, new XmlParameter(parNode, "watertypes/" + WaterType.osmosiswater.ToString(), "type").AsString);
            Solution condensSolution = new Solution(watertypesNode, new XmlParameter(parNode, "watertypes/" + WaterType.condenswater.ToString(), "type").AsString);

            surfaceSolution.Na.Conc = new XmlParameter(parNode, "watertypes/" + WaterType.surfacewater.ToString(), "Na").AsDouble;
            tapSolution.Na.Conc = new XmlParameter(parNode, "watertypes/" + WaterType.tapwater.ToString(), "Na").AsDouble;
            rainSolution.Na.Conc = new XmlParameter(parNode, "watertypes/" + WaterType.rainwater.ToString(), "Na").AsDouble;
            groundSolution.Na.Conc = new XmlParameter(parNode, "watertypes/" + WaterType.groundwater.ToString(), "Na").AsDouble;
            osmosisSolution.Na.Conc = new XmlParameter(parNode, "watertypes/" + WaterType.osmosiswater.ToString(), "Na").AsDouble;

            // Only substrate, mixTank and draintank are counted in the start and end system
            // totals, so the balance over those outputs covers these three storages.
            Storage substrate   = new Storage(parNode, StorageType.medium, 3600, 500, double.PositiveInfinity, 250); //init substrate storage, mixTank and draintank
            Storage mixTank     = new Storage(parNode, StorageType.mixtank, 3600, 25, 10000, 0);
            Storage draintank = new Storage(parNode, StorageType.draintank, 3600, 25, 10000, 0);
            Storage basin       = new Storage(parNode, StorageType.basin, 3600, 1500, double.PositiveInfinity, 500);
            Storage tapwaterTank = new Storage(parNode, StorageType.tapwatertank, 3600, 60, double.PositiveInfinity, 0);
            Storage osmosisTank = new Storage(parNode, StorageType.osmosistank, 3600, double.PositiveInfinity, 100, 0);
            Storage surfaceWater = new Storage(parNode, StorageType.surfacewater, 3600, double.PositiveInfinity, 100, double.PositiveInfinity);
            Storage groundWater = new Storage(parNode, StorageType.groundwater, 3600, double.PositiveInfinity, 100, double.PositiveInfinity);

            Storage filterCleanWaterSrc;
            // Only basin or draintank are accepted as the water source for filter flushing; any
            // other parsed StorageType throws.
            switch ((StorageType)Enum.Parse(typeof(StorageType), new XmlParameter(parNode, "greenhouse", "filterCleanWaterSrc", StorageType.basin.ToString()).AsString, true))
            {
                case StorageType.basin:
                    filterCleanWaterSrc = basin;
                    break;
                case StorageType.draintank:
                    filterCleanWaterSrc = draintank;
                    break;
                default:
                    throw new Exception("Unknown filterCleanWaterType");
            }

            Storage filterCleanWaterDst;
            // Any text other than "draintank", compared case-insensitively, leaves the destination
            // null, and the flush water is then counted as discharge.
            if (new XmlParameter(parNode, "greenhouse", "filterCleanWaterDst", "discharge").AsString.Equals("draintank", StringComparison.CurrentCultureIgnoreCase))
            {
                filterCleanWaterDst = draintank;
            }
            else
            {
                filterCleanWaterDst = null;
            }
            
            var otherSources = new System.Collections.Generic.List<Storage>();  
            otherSources.Add(basin);
            otherSources.Add(groundWater);
            otherSources.Add(surfaceWater);
            otherSources.Add(tapwaterTank);
            otherSources.Add(osmosisTank);
            
            // Sources with priority 0 or marked disabled never supply the mix tank.
            otherSources.RemoveAll(s => s.Priority == 0 || !s.Enabled); //disabled
            // Grouping by Priority and keeping one per group leaves fewer entries than
            // otherSources whenever two enabled sources share a priority, and that mismatch throws
            // on the next line.
            var groups = otherSources.GroupBy(x => x.Priority).Select(y => y.First()); //check same priority
            if (otherSources.Count != groups.Count())
                throw new System.Exception("Source priority is not consistent");
            otherSources.Sort(comparePriority); //sort by priority
            
            // The climate model is built from the same parameter node plus the meteo matrix, and
            // its hour count sizes the condensation and evapotranspiration arrays.
            kassim = new Kassimdll.Model(parNode, meteoData);
            kassim.progressBar = progressBar;
            // Precipitation keeps the raw rain as Bruto and a reduced Netto; only Netto enters the
            // basin, while Bruto is recorded as output.
            Precipitation precip = new Precipitation(kassim.Meteo.Rain);
            CropUptake cropNutrUptake = new CropUptake(parNode, substrate, cropType);
            Recipe recipe = new Recipe(parNode);

            surfaceWater.solution.Set(surfaceSolution);
            tapwaterTank.solution.Set(tapSolution);
            osmosisTank.solution.Set(osmosisSolution);
            basin.solution.Set(rainSolution);
            groundWater.solution.Set(groundSolution);
            // The medium starts with rainwater composition, as does the basin.
            substrate.solution.Set(rainSolution);
            
            //Setting up water recycling
            double capOsmosis = 0;
            // With osmosis disabled capOsmosis stays 0, which skips the whole osmosis block in the
            // hourly loop. 25 m3/ha/day converts to about 2.9e-5 l/m2/s, about 0.104 l/m2 per
            // hour.
            if (new XmlParameter(parNode, "greenhouse", "osmosisEnabled", false, "boolean").AsBool)
                capOsmosis = new XmlParameter(parNode, "greenhouse", "osmosisCapacity", 25, "m3/ha/day").AsDouble * 1000.0 / 10000.0 / 86400;
            double osmosisFillOn = new XmlParameter(parNode, "greenhouse", "basinOsmosisOn", 25, "% basincap").AsDouble / 100.0;
            double osmosisFillOff = new XmlParameter(parNode, "greenhouse", "basinOsmosisOff", 75, "% basincap").AsDouble / 100.0;
            int osmosisOn = new XmlParameter(parNode, "greenhouse", "daynumOsmosisOn", 1).AsInt;
            int osmosisOff = new XmlParameter(parNode, "greenhouse", "daynumOsmosisOff", 237).AsInt;
            double EC_sp = new XmlParameter(parNode, "greenhouse", "ECsp", 3.5, "mS/cm", "Setpoint EC medium").AsDouble;
            // ECco and ECconst are read here but not used anywhere else in Run.
            double ECco = new XmlParameter(parNode, "greenhouse/EC", "coefficient", -1e-4).AsDouble;
            double ECconst = new XmlParameter(parNode, "greenhouse/EC", "intercept", 1.4).AsDouble;

            double[] waterCondensate = new double[kassim.Count];
            Evapotranspiration evapotranspiration = new Evapotranspiration(cropType, kassim.Count);
            EvaporationType evapotranspirationType = (EvaporationType)Enum.Parse(typeof(EvaporationType), new XmlParameter(parNode, "evaporation", "type", "degraaf").AsString, true);
            // Both kassim and degraaf run the full climate simulation and take condensation from
            // it. They differ only in whether transpiration is copied from the climate output or
            // computed by CalcDeGraaf from air temperature, crop radiation, pipe temperature and
            // growth stage.
            switch (evapotranspirationType)
            {
                case EvaporationType.kassim:
                case EvaporationType.degraaf:
                    Console.WriteLine("Simulating greenhouse climate");
                    kassim.Run();
                    if (evapotranspirationType == EvaporationType.kassim)
                        evapotranspiration.Set(kassim.Output.Transpiration);
                    if (evapotranspirationType == EvaporationType.degraaf)
                        evapotranspiration.CalcDeGraaf(parNode, cropType, kassim.Output.Tair, kassim.Output.RADcrop, kassim.Output.Tpipe, kassim.Output.GrowStage);
                    //Set condenstion
                    for (int i = 0; i < waterCondensate.Length; i++)
                         waterCondensate[i] = kassim.Output.Condensation[i];
                    break;
                case EvaporationType.daily:
                    // The daily mode skips the climate run. The same per-second rate, converted
                    // from m3/ha/day by 1000/10000/86400, is used for every hour, so 20 m3/ha/day
                    // gives about 0.083 l/m2 each hour.
                    double dailyEvapotransp = new XmlParameter(parNode, "evaporation/daily", "evaporation", 20, "m3/ha/day").AsDouble;
                    double dailyCondens = new XmlParameter(parNode, "evaporation/daily", "condensation", 2, "m3/ha/day").AsDouble;
                    double[] dailyEValues = new double[kassim.Count];
                    for (int i = 0; i < kassim.Count; i++)
                    {
                        dailyEValues[i] = dailyEvapotransp * 1000.0 / 10000.0/86400;
                        waterCondensate[i] = dailyCondens  * 1000.0 / 10000.0 / 86400;
                    }
                    evapotranspiration.Set(dailyEValues);
                    break;
                default:
                    throw new Exception("Uknown evaporation type");
            }
            // The instance is not kept; the loop works through SimObj's static Step, Index, NewDay
            // and DayOfYear after this construction, with an hourly step from the climate model's
            // start to end date.
            new SimObj(kassim.StartDate, kassim.EndDate, 3600, progressBar);
            {
                // State that carries over between hours: the supply EC target, the daily radiation
                // totals, the substrate irrigation batch still to deliver, and the filter's
                // accumulated throughput and remaining flush volume.
                double ECwater = EC_sp;
                double dayIglob = 0;
                double recRate_Iglob = 0;
                double drainPercFactor = 0;
                bool osmosisFlag = false;
                double radiationSum = 0;
                double supplyBatch = 0;
                double filterCounter = 0;
                double filterFlushRemaining = 0;

                Output.Datenum = kassim.Meteo.Datenum;
                outputs = new Outputs(parNode, this);
                outputs.SystemStart.Put(0, mixTank.Cap);
                outputs.SystemStart.Put(0, substrate.Cap);
                outputs.SystemStart.Put(0, draintank.Cap);
                // A soil system has no drain collection, so the drain fraction is zero. That makes
                // the draintank prefill and drain release zero, and ECwater equals EC_sp.
                if (system == CultivationSystem.soil)
                    drainPerc = 0;

                Console.WriteLine("Simulating water flows");
                while (SimObj.Step()) // hourly calculations
                {
                    int i = SimObj.Index;
                    // Every storage is stepped once at the start of each hour, before any Fill or
                    // Empty for that hour.
                    substrate.Step();
                    mixTank.Step();
                    draintank.Step();
                    basin.Step();
                    tapwaterTank.Step();
                    osmosisTank.Step();
                    surfaceWater.Step();
                    groundWater.Step();
                    outputs.Datenum.Put(i, kassim.Meteo.Datenum[i]);
                    if (SimObj.NewDay)
                    {
                        // drainPercFactor is refreshed only at day boundaries, so it holds its
                        // previous value between them.
                        drainPercFactor = drainPerc / 100;
                        
                        //Calculate photosynthesis based recycles
                        double sumEvapotrans = 0;
                        double sumIglob = 0;
                        // Sums the 24 hours starting at the current index, so each day's supply is
                        // planned from that whole day's evapotranspiration and radiation.
                        for (int j = 0; j < 24; j++)
                        {
                            sumEvapotrans += evapotranspiration.WaterUptake[i + j] * 3600;
                            sumIglob      += kassim.Meteo.Iglob[i + j];
                        }
                        dayIglob     = sumIglob;
                        // Raises the day's water need so that the drain and leakage fractions can
                        // be taken off the supply. For example, 3 l/m2 of uptake with a drain
                        // factor of 0.3 and leakage of 0.015 gives 3 / 0.685 ≈ 4.38 l/m2 to
                        // supply.
                        recRate_Iglob = sumEvapotrans * (1 / (1 - drainPercFactor - leakageLim));
                    }

                    // Running radiation total for the substrate batch trigger; it is reset only
                    // when a batch starts.
                    radiationSum += kassim.Meteo.Iglob[i]*3600/10000.0;
                    
                    //WATERFLOWS
                    double supplyFill = 0;
                    double supplied = 0;
                    double naInflow = 0;
                    double filterFlush = 0;

                    switch (system) // semi-open or open system
                    {
                        case CultivationSystem.soil:
                            // Soil supply follows the sun: each hour gets its share of the day's
                            // global radiation times the day's supply need.
                            supplyFill = kassim.Meteo.Iglob[i] / dayIglob * recRate_Iglob;
                            break;
                        case CultivationSystem.substrate:
                            // A new batch starts only after the previous one has been fully
                            // delivered and once accumulated radiation exceeds 5000. For example,
                            // a total of 5500 gives a batch of 2.2 × 5500 / 1000 = 12.1, which is
                            // then delivered over as many hours as the mix tank allows.
                            if (radiationSum > 5000 && supplyBatch <= 0)
                            {
                                supplyBatch = 2.2 * radiationSum / 1000;
                                radiationSum = 0;
                            }
                            supplyFill = supplyBatch;
                            break;
                    }
                    if (supplyFill > 0) // operation during supply (fertigation) hours
                    {
                        // Recycled drain goes in first. It is limited to what lies above the
                        // draintank's minimum level and to the drain fraction of this hour's
                        // supply, and the amount actually taken also advances the filter counter.
                        double RestDraintankLevel = draintank.RestCapLevel(draintankMinlevel);
                        double prefilldraintank = Math.Min(RestDraintankLevel, supplyFill * drainPercFactor);
                        prefilldraintank = draintank.Empty(prefilldraintank);
                        filterCounter += prefilldraintank;
                        mixTank.Fill(draintank, prefilldraintank);
                        outputs.DrainRecl.Put(i, prefilldraintank);

                        // Sources top the mix tank up to the hour's supply volume, within its free
                        // space. For example, a supply of 4 with 1.2 already in the tank and a
                        // MaxCap of 10 gives min(8.8, 2.8) = 2.8 to draw.
                        double RestMixtank = Math.Min(mixTank.MaxCap - mixTank.Cap, Math.Max(0, supplyFill - mixTank.Cap));
                        // Sources are emptied in priority order, each giving what it can until the
                        // gap is closed. The Na they bring is tallied for the dailyNaInput
                        // discharge strategy.
                        if (RestMixtank > 0)
                            foreach (Storage storage in otherSources)
                            {
                                double fill = storage.Empty(RestMixtank);
                                mixTank.Fill(storage, fill);
                                RestMixtank -= fill;
                                naInflow += storage.solution.Na.Conc * fill;
                            }
                        if (RestMixtank > 0)
                        {
                            if (Xml.MessagesStream != null) Xml.MessagesStream.Close();
                            throw new Exception("Water shortage! Adjust parameters");
                        }
                        // Sets the supply EC so that, once mixed with the drain fraction at the
                        // medium's EC, the medium reaches the setpoint. For example, a setpoint of
                        // 3.5, a drain factor of 0.3 and a substrate EC of 4 give (3.5 − 1.2) /
                        // 0.7 ≈ 3.29.
                        ECwater = (EC_sp - drainPercFactor * (substrate.EC)) / (1 - drainPercFactor);
                        //Addition of recipe
                        double fillRecipe = ((mixTank.Cap * (ECwater - 0.19)) - (mixTank.Cap * (mixTank.EC - 0.19))) / (recipe.EC - 0.19);
                        // The two products reduce to Cap × (ECwater − mix EC) / (recipe EC −
                        // 0.19). This is the recipe volume that lifts the mix tank's EC above the
                        // 0.19 offset to the target.
                        mixTank.AddElements(recipe.solution, fillRecipe);
                        
                        outputs.ConcMixtank.Put(i, mixTank.solution);
                        outputs.EcSupply.Put(i, mixTank.EC);
                        // The amount actually released may fall short of supplyFill. Soil supply
                        // must be met within 0.99999, while a substrate batch just carries its
                        // undelivered rest into the next hour.
                        supplied = mixTank.Empty(supplyFill);//fertigation mixtank filling
                        if ((system == CultivationSystem.soil) && (supplied < (0.99999 * supplyFill)))
                        {
                            if (Xml.MessagesStream != null) Xml.MessagesStream.Close();
                            throw new Exception("Mix tank capacity insufficient! Adjust parameters");
                        }
                        //Substract transfered tapwater amount
                        if (system == CultivationSystem.substrate)
                            supplyBatch -= supplied;

                        // Whatever the medium does not accept counts as overflow and stops the
                        // run.
                        double supplyUntakenPart = supplied - substrate.Fill(mixTank, supplied);
                        if (supplyUntakenPart > 0) // rockwool overflow
                        {
                            if (Xml.MessagesStream != null) Xml.MessagesStream.Close();
                            throw new Exception("Medium overflow! Adjust parameters");
                        }
                    }
                    else // no fertigation supply
                    {
                        // In hours without supply the previous mix tank concentration and EC are
                        // carried forward.
                        outputs.ConcMixtank.Repeat(i);
                        outputs.EcSupply.Repeat(i);
                    }

                    double waterUptake = evapotranspiration.WaterUptake[i] * 3600;
                    // The crop takes this hour's water uptake from the medium; receiving less than
                    // the demand stops the run.
                    double waterResUptake = substrate.Empty(waterUptake, false, false);
                    outputs.ResUptake.Put(i, waterResUptake);
                    outputs.Transpiration.Put(i, evapotranspiration.Evapotransp[i] * 3600);
                    // The part of root uptake not transpired is recorded as water used for growth.
                    outputs.ForGrowth.Put(i, waterResUptake - evapotranspiration.Evapotransp[i] * 3600);
                    if (waterResUptake < waterUptake) // demand 
                    {
                        if (Xml.MessagesStream != null) Xml.MessagesStream.Close();
                        throw new Exception("Substrate capacity unsufficient for crop demand! Adjust parameters");
                    }
                    // For each element, the crop uptake is computed from the water actually taken
                    // up and removed from the medium. RemoveElement's return value is the amount
                    // used in the Na tally.
                    for (int j = 0; j < Solution.Count; j++)
                    {
                        double resorption = cropNutrUptake.Calc(waterResUptake, j);
                        double UptakeC = substrate.RemoveElement(j, resorption);
                        // Na taken up by the crop is subtracted from the inflow tally.
                        if (j == (int)ElementType.Na) naInflow -= UptakeC;
                    }

                    //RELEASE
                    double leakage = substrate.Empty(leakageLim * supplied); //leakage
                    outputs.Leakage.Put(i, leakage);
                    // Leakage and drain are both fractions of this hour's delivered supply, so
                    // hours without supply release neither. Drain that the draintank cannot accept
                    // becomes overflow discharge carrying the medium's composition.
                    double drain = substrate.Empty(drainPercFactor * supplied); // drain of supply
                    double overflow = drain - draintank.Fill(substrate, drain); 
                    outputs.Drain.Put(i, drain);
                    outputs.OverflowDraintank.Put(i, overflow);
                    outputs.Discharge.Put(i, overflow);
                    outputs.ElementsDischarged.Put(i,substrate.solution,overflow );

                    // A flush starts once recycled drain through the filter exceeds filterContent
                    // and no flush is running. It draws at most filterFlushCap per hour, so the
                    // defaults 0.163 and 0.1 flush over two hours: 0.1, then 0.063.
                    if (filterCounter > filterContent && filterFlushRemaining <= 0)
                        filterFlushRemaining = filterFlushLim;
                    if (filterFlushRemaining > 0)
                    {
                        filterFlush = filterCleanWaterSrc.Empty(System.Math.Min(filterFlushRemaining, filterFlushCap));
                        outputs.FlushFilter.Put(i, filterFlush);
                        // Flushing back into the draintank discharges only what the draintank
                        // cannot hold, at the draintank's composition. Otherwise the whole flush
                        // is discharged at the source's composition.
                        if (filterCleanWaterDst != null && filterCleanWaterDst.Type == StorageType.draintank)
                        {
                            overflow = filterFlush - draintank.Fill(filterCleanWaterSrc.solution, filterFlush);
                            outputs.OverflowDraintank.Put(i, overflow);
                            outputs.Discharge.Put(i, overflow);
                            outputs.ElementsDischarged.Put(i, draintank.solution, overflow);
                        }
                        else
                        {
                            outputs.FilterDischarge.Put(i, filterFlush);
                            outputs.Discharge.Put(i, filterFlush);
                            outputs.ElementsDischarged.Put(i, filterCleanWaterSrc.solution, filterFlush);
                        }
                        // Only water actually drawn from the source counts, so a short source
                        // stretches the flush over more hours. The counter resets only when the
                        // full volume has been delivered.
                        filterFlushRemaining -= filterFlush;//remaining flush volume
                        if (filterFlushRemaining <= 0)
                        {
                            filterCounter = 0; // filter is clean again
                        }                       
                    }

                    double directDischarge = 0;
                    // Sodium-driven discharge only happens in a substrate system, where drain is
                    // recycled, and only when the medium's Na exceeds the limit.
                    if (system == CultivationSystem.substrate && substrate.solution.Na.Conc > maxNaConc)
                    {
                        // Sets how much draintank water leaves while Na is above the limit.
                        // dailyNaInput discharges the volume that carries this hour's net Na gain;
                        // for example, a net inflow of 0.5 at a draintank Na of 5 gives 0.1. The
                        // Math.Max below turns a negative result into no discharge.
                        switch (dischargeStrategy)
                        {
                            case DischargeStrategy.none:
                                directDischarge = 0;
                                break;
                            case DischargeStrategy.draintankFull:
                                directDischarge = draintank.Cap;
                                break;
                            case DischargeStrategy.draintankFrac:
                                directDischarge = draintankDischargeFrac * draintank.Cap;
                                break;
                            case DischargeStrategy.dailyDrain:
                                directDischarge = drain;
                                break;
                            case DischargeStrategy.dailyNaInput:
                                directDischarge = naInflow / draintank.solution.Na.Conc;
                                break;
                        }
                        // The draintank releases no more than it holds, and the released amount is
                        // what gets recorded.
                        directDischarge = draintank.Empty(Math.Max(0,directDischarge));
                        outputs.DrainDischarge.Put(i, directDischarge);
                        outputs.Discharge.Put(i, directDischarge);
                        outputs.ElementsDischarged.Put(i, draintank.solution, directDischarge);
                    }
                    // Net rain is capped by the hourly rainwater capacity, and the basin's Fill
                    // result is the volume actually stored and recorded.
                    double rainfall = Math.Min(precip.Netto[i], rainwaterCap * 3600);
                    double rain = basin.Fill(rainSolution, rainfall);
                    double EvaporationOPEN = Math.Min(evapotranspiration.Evapotransp[i], waterCondensate[i]);
                    // Recycled condensate is capped by the basin's free space.
                    double condensationFromGreenhouse = Math.Min(basin.RestCap, EvaporationOPEN * percCondensRecycled * 3600);
                    basin.Fill(condensSolution, condensationFromGreenhouse);
                    double condensationYetRest = (evapotranspiration.Evapotransp[i]-EvaporationOPEN) * 3600 * percTranspRecycled;
                    basin.Fill(condensSolution, condensationYetRest); 

                    outputs.RainToBasin.Put(i, rain);
                   //Osmosis control strategies
                   if (capOsmosis > 0)
                    {
                        // Hysteresis inside the day-of-year window: osmosis switches on when the
                        // basin's relative fill drops below osmosisFillOn and off when it rises
                        // above osmosisFillOff, and between the two it keeps its last state. With
                        // the defaults 0.25 and 0.75, a basin at 0.5 changes nothing.
                        if ((SimObj.DayOfYear >= (osmosisOn)) && (SimObj.DayOfYear < osmosisOff))
                        {
                            if (basin.RelCap < osmosisFillOn)
                                osmosisFlag = true;
                            if (basin.RelCap > osmosisFillOff)
                                osmosisFlag = false;
                        }
                        else
                        {
                            osmosisFlag = false;//set by period osmosisOn and osmosisOff
                        }
                        if (osmosisFlag == true)
                        {
                            // Osmosis fills the osmosis tank, not the basin, at its hourly
                            // capacity; the accepted volume is recorded.
                            double OstoBasin = osmosisTank.Fill(osmosisSolution, capOsmosis * 3600);
                            outputs.ToOsmosisTank.Put(i, OstoBasin);
                        }
                    }
                    // The tapwater tank is refilled every hour at its fixed rate, independent of
                    // use.
                    tapwaterTank.Fill(tapSolution, tapwaterCap * 3600);

                    
                    // In daily evaporation mode the climate model is never run, so the climate
                    // series are recorded only when its output exists.
                    if (kassim.Output != null)
                    {
                        outputs.GrowStage.Put(i, kassim.Output.GrowStage[i]);
                        outputs.SpTair.Put(i, kassim.Output.SpTair[i]);
                        outputs.Tair.Put(i, kassim.Output.Tair[i]);
                    }

                    // Each source's From for this hour is passed to SystemIn, the Used series and
                    // TotalSource, so inflow into the system equals water drawn from the sources.
                    outputs.SystemIn.Put(i, basin.From);
                    outputs.SystemIn.Put(i, osmosisTank.From);
                    outputs.SystemIn.Put(i, surfaceWater.From);
                    outputs.SystemIn.Put(i, groundWater.From);
                    outputs.SystemIn.Put(i, tapwaterTank.From);

                    outputs.SystemOut.Put(i, leakage);
                    // Outflow combines leakage, crop uptake and this hour's discharge as recorded
                    // in the outputs.
                    outputs.SystemOut.Put(i, outputs.ResUptake.Get(i));
                    outputs.SystemOut.Put(i, outputs.Discharge.Get(i));

                    outputs.CondensToBasin.Put(i, condensationFromGreenhouse);

                    outputs.UsedBasin.Put(i, basin.From);
                    outputs.UsedSurf.Put(i, surfaceWater.From);
                    outputs.UsedGround.Put(i, groundWater.From);
                    outputs.UsedTap.Put(i, tapwaterTank.From);
                    outputs.UsedOsmosis.Put(i, osmosisTank.From);

                    outputs.TotalSource.Put(i, basin.From);
                    outputs.TotalSource.Put(i, surfaceWater.From);
                    outputs.TotalSource.Put(i, groundWater.From);
                    outputs.TotalSource.Put(i, tapwaterTank.From);
                    outputs.TotalSource.Put(i, osmosisTank.From);

                    outputs.SpDrain.Put(i, drainPercFactor);
                    // Water released from the mix tank is recorded as the supply actually
                    // delivered.
                    outputs.ResSupply.Put(i, mixTank.From);

                    outputs.CapBasin.Put(i, basin.Cap);
                    outputs.CapSubstrate.Put(i, substrate.Cap);
                    outputs.CapDraintank.Put(i, draintank.Cap);
                    outputs.CapTapwaterTank.Put(i, tapwaterTank.Cap);
                    outputs.CapOsmosisTank.Put(i, osmosisTank.Cap);

                    outputs.EcSubstrate.Put(i, substrate.EC);
                    outputs.EcDraintank.Put(i, draintank.EC);

                    outputs.ConcSubstrate.Put(i, substrate.solution);
                    outputs.ConcDraintank.Put(i, draintank.solution);

                    outputs.Precipitation.Put(i, precip.Bruto[i]);
                    outputs.Tout.Put(i, kassim.Meteo.Tout[i]);
                    // Same radiation scaling as radiationSum, recorded per hour rather than
                    // accumulated.
                    outputs.Radiation.Put(i, kassim.Meteo.Iglob[i]*3600/10000.0);

                    // Nitrogen discharged is N converted from element mass to mol and multiplied
                    // by 14, summed over NO3 and NH4.
                    outputs.NDischarged.Put(i, 14 * (outputs.ElementsDischarged[(int)ElementType.NO3].Get(i) / Solution.MolarMass[(int)ElementType.NO3] +
                                outputs.ElementsDischarged[(int)ElementType.NH4].Get(i) / Solution.MolarMass[(int)ElementType.NH4]));
                }
                // Final capacities of the same three storages recorded at start close the water
                // balance.
                outputs.SystemEnd.Put(0, mixTank.Cap);
                outputs.SystemEnd.Put(0, substrate.Cap);
                outputs.SystemEnd.Put(0, draintank.Cap);
            }
            // The stream is closed here on success, or before each throw on failure.
            if (Xml.MessagesStream != null) Xml.MessagesStream.Close();
            ready = true;
        }

        public void CreateParFile(XmlNode node, String filename)
        {
            // Writes the parameter definitions under the node to the given file.
            XmlParameter.GenerateXmlFile(node, filename);
        }

        public int Count
        {
            // Valid only after Run has created the climate model; before that the model reference
            // is null.
            get { return kassim.Meteo.Count; }
        }

        public MeteoData Meteo
        {
            get { return kassim.Meteo; }
        }

        public double MaxNaConc
        {
            // Holds the Na limit read by the latest Run, and 0 before any run.
            get { return maxNaConc; }
        }

        public bool Ready
        {
            get { return ready; }
        }
    }
}
