/*
 * Tests for the water model. Run builds a Model and runs it on a gem node, the water types and
 * five days of synthetic June weather. The tests then check the hourly Outputs. Data.Gem takes
 * "path=value" overrides, which switch on one part of the model at a time. The tests at the end
 * cover Solution and Storage directly.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using ElreNia;
using WaterModeldll;
using Xunit;

namespace WaterModel.Tests
{
    public class WaterModelTests
    {
        static readonly DateTime June = new DateTime(2015, 6, 1);

        /// <summary>Five sunny June days: enough radiation for two supply batches.</summary>
        static Outputs Run(XmlNode gem)
        {
            var model = new Model();
            model.Run(gem, Data.Load("watertypes.xml"), Data.Meteo(June, 5, 800, 15));
            // Only the outputs are kept, and the model itself is discarded.
            return model.outputs;
        }

        [Fact]
        public void SubstrateRunUsesUpEachBatchAndRecyclesDrain()
        {
            Outputs o = Run(Data.Gem());
            Assert.True(o.DrainRecl.Sum > 0);
            // Two batches of 2.2 l/m2 per 1000 J/cm2, just over 5000 J/cm2 each.
            Assert.InRange(o.ResSupply.Sum, 22, 26);
        }

        [Fact]
        public void SoilRunSuppliesByRadiationWithoutDrain()
        {
            Outputs o = Run(Data.Gem("greenhouse/closedSystem=false"));
            // With closedSystem=false there is no drain. Supply is zero at hour 2 and rises from
            // hour 8 to hour 13.
            Assert.Equal(0, o.Drain.Sum);
            Assert.Equal(0, o.ResSupply.Get(2));
            Assert.True(o.ResSupply.Get(13) > o.ResSupply.Get(8));
            Assert.True(o.ResSupply.Get(8) > 0);
        }

        [Fact]
        public void EvaporationTypesSetTheCropsWaterUse()
        {
            Outputs daily = Run(Data.Gem("evaporation/type=daily", "evaporation/daily/evaporation=24"));
            // 24 m3/ha per day is 1 m3/ha an hour, or 0.1 l/m2. The value is the same at hour 3
            // and at noon.
            Assert.Equal(0.1, daily.Transpiration.Get(3), 9);
            Assert.Equal(0.1, daily.Transpiration.Get(12), 9);

            XmlNode gem = Data.Gem("evaporation/type=kassim");
            Outputs kassim = Run(gem);
            var climate = new Kassimdll.Model(gem, Data.Meteo(June, 5, 800, 15));
            climate.Run();
            // Kassim transpiration is per second, so multiplying by 3600 gives the hourly value.
            Assert.Equal(climate.Output.Transpiration[12] * 3600, kassim.Transpiration.Get(12), 9);
        }

        [Fact]
        public void SodiumDischargesTheDrainTankOnlyWhereDrainIsRecycled()
        {
            // MaxNaConc=0 makes any sodium exceed the limit. A start of 20 m3/ha is 2 l/m2 in the
            // drain tank.
            string[] pars = { "greenhouse/dischargeStrategy=draintankFull", "greenhouse/MaxNaConc=0", "storage/draintank/startcap=20" };
            Outputs substrate = Run(Data.Gem(pars));
            // A full discharge empties all 2 l/m2 at hour 0, and later drain adds more.
            Assert.Equal(2.0, substrate.DrainDischarge.Get(0), 9);
            Assert.True(substrate.DrainDischarge.Sum > 2.0);

            Outputs fraction = Run(Data.Gem("greenhouse/dischargeStrategy=draintankFrac", "greenhouse/draintankDischargeFrac=0.25",
                pars[1], pars[2]));
            // A fraction of 0.25 takes 0.5 of the 2 l/m2, then 0.25 × 1.5 = 0.375 of what is left.
            Assert.Equal(0.5, fraction.DrainDischarge.Get(0), 9);
            Assert.Equal(0.375, fraction.DrainDischarge.Get(1), 9);

            Outputs soil = Run(Data.Gem(pars[0], pars[1], pars[2], "greenhouse/closedSystem=false"));
            Assert.Equal(0, soil.DrainDischarge.Sum);
        }

        [Fact]
        public void OsmosisFillsItsTankWhenTheBasinIsLowWithinItsDays()
        {
            Outputs on = Run(Data.Gem("greenhouse/osmosisEnabled=true", "storage/basin/startcap=300"));
            // 25 m3/ha/day is 0.1042 l/m2 an hour.
            Assert.Equal(25 / 240.0, on.ToOsmosisTank.Get(0), 9);

            // The June run days all lie past day 100, so osmosis is already off.
            Outputs off = Run(Data.Gem("greenhouse/osmosisEnabled=true", "storage/basin/startcap=300", "greenhouse/daynumOsmosisOff=100"));
            Assert.Equal(0, off.ToOsmosisTank.Sum);
        }

        [Fact]
        public void FilterFlushGoesToDischargeOrDrainTank()
        {
            // A very low cleaning limit makes the filter flush. By default all flush water is
            // discharged.
            Outputs discharged = Run(Data.Gem("greenhouse/filterCleanLim=0.01"));
            Assert.True(discharged.FlushFilter.Sum > 0);
            Assert.Equal(discharged.FlushFilter.Sum, discharged.FilterDischarge.Sum, 9);

            Outputs kept = Run(Data.Gem("greenhouse/filterCleanLim=0.01", "greenhouse/filterCleanWaterDst=draintank"));
            Assert.True(kept.FlushFilter.Sum > 0);
            Assert.Equal(0, kept.FilterDischarge.Sum);
        }

        [Fact]
        public void SourcesAreDrawnInOrderOfPriority()
        {
            // The default basin, with priority 1, covers all supply, so no tap water is used.
            Assert.Equal(0, Run(Data.Gem()).UsedTap.Sum);

            Outputs tapFirst = Run(Data.Gem("storage/tapwatertank/priority=1", "storage/basin/priority=2"));
            Assert.True(tapFirst.UsedTap.Sum > 0);
            Assert.True(tapFirst.UsedBasin.Sum > 0);

            // Priority 1 for the tap clashes with the basin's default priority of 1.
            var e = Assert.Throws<Exception>(() => Run(Data.Gem("storage/tapwatertank/priority=1")));
            Assert.Equal("Source priority is not consistent", e.Message);
        }

        [Fact]
        public void RunStopsOnWaterShortageAndMediumOverflow()
        {
            // With both sources at priority 0, nothing can supply water.
            var e = Assert.Throws<Exception>(() => Run(Data.Gem("storage/basin/priority=0", "storage/tapwatertank/priority=0")));
            Assert.StartsWith("Water shortage!", e.Message);

            // A full 30 m3/ha medium with little evaporation has no room for more water.
            e = Assert.Throws<Exception>(() => Run(Data.Gem("evaporation/type=daily", "evaporation/daily/evaporation=1",
                "storage/medium/maxcap=30", "storage/medium/startcap=30")));
            Assert.StartsWith("Medium overflow!", e.Message);
        }

        [Fact]
        public void ProgressBarCountsTheRunsHours()
        {
            var progressBar = new ProgressBar();
            new Model(progressBar).Run(Data.Gem(), Data.Load("watertypes.xml"), Data.Meteo(June, 3, 800, 15));
            // Three days give 72 hours as the maximum.
            Assert.Equal(72, progressBar.Maximum);
            Assert.True(progressBar.Value >= 24);
        }

        [Fact]
        public void CreateParFileWritesTheParametersTheRunRead()
        {
            using (var dir = new TempDir())
            {
                // Clearing the registered parameters means the template holds only the parameters
                // this run reads.
                XmlParameter.ClearRegistered();
                XmlNode gem = Data.Gem();
                var model = new Model();
                model.Run(gem, Data.Load("watertypes.xml"), Data.Meteo(June, 2, 800, 15));
                model.CreateParFile(gem, "template.xml");

                var doc = new XmlDocument();
                doc.Load("template.xml");
                Assert.Equal("tomaat", doc.SelectSingleNode("root/greenhouse/parameter[name='croptype']/value").InnerText);
                XmlNode drainperc = doc.SelectSingleNode("root/greenhouse/parameter[name='drainperc']");
                Assert.Equal("30", drainperc["value"].InnerText);
                Assert.Equal("%", drainperc["unit"].InnerText);
                Assert.Equal("1", doc.SelectSingleNode("root/storage/basin/parameter[name='priority']/value").InnerText);
            }
        }

        [Fact]
        public void SolutionEcCountsTheCationCharges()
        {
            var s = new Solution();
            s[(int)ElementType.NH4].Conc = 1;
            s[(int)ElementType.K].Conc = 5;
            s.Na.Conc = 1;
            s[(int)ElementType.Ca].Conc = 2;
            s[(int)ElementType.Mg].Conc = 1;
            s[(int)ElementType.NO3].Conc = 10;
            // NO3 is left out of the sum. The charges are NH4 1 + K 5 + Na 1 + Ca 2×2 + Mg 1×2 =
            // 13.
            Assert.Equal(0.19 + 0.095 * 13, s.EC, 9);
        }

        [Fact]
        public void WaterTypeIsReadFromXmlWithAbsentElementsZero()
        {
            var tap = new Solution(Data.Load("watertypes.xml"), "tap");
            Assert.Equal(1.0, tap.Na.Conc);
            Assert.Equal(2.5, tap[(int)ElementType.HCO3].Conc);
            // NH4 has no entry for tap water, so it reads as 0.
            Assert.Equal(0, tap[(int)ElementType.NH4].Conc);
        }

        [Fact]
        public void StorageFillMixesByVolumeUpToItsCapacity()
        {
            // 10 m3/ha is 1 l/m2; the drain tank holds 25 m3/ha.
            var tank = new WaterModeldll.Storage(Data.Gem("storage/draintank/startcap=10"), StorageType.draintank, 3600, 25, 10000, 0);
            tank.solution[(int)ElementType.K].Conc = 10;
            var inflow = new Solution();
            inflow[(int)ElementType.K].Conc = 4;

            // 0.5 l/m2 fits, and all of it is taken. The mix is (1 × 10 + 0.5 × 4) / 1.5 = 8.
            Assert.Equal(0.5, tank.Fill(inflow, 0.5));
            Assert.Equal(8, tank.solution[(int)ElementType.K].Conc, 9);
            // Only 2.5 − 1.5 = 1.0 l/m2 of the 5 fits, so the tank ends at its capacity.
            Assert.Equal(1.0, tank.Fill(inflow, 5), 9);
            Assert.Equal(2.5, tank.Cap, 9);
        }
    }
}
