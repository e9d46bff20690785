/*
 * Tests of the greenhouse climate model and the functions it is built from. The Model runs use the
 * example GEM input, sometimes with one parameter changed through Data.Gem, and hourly synthetic
 * meteo from Data.Meteo. Each Model output index is therefore one hour after 1 January 2015: index
 * 26 is 02:00 on 2 January, at night, and index 36 is 12:00 on that day, near the sunshine peak.
 * The remaining tests call EnergyBalanceModel, Photosynthesis, Transpiration, Astro and GHfun
 * directly, with fixed inputs.
 */
using System;
using System.IO;
using ElreNia;
using Kassimdll;
using Xunit;

namespace WaterModel.Tests
{
    public class KassimTests
    {
        static readonly DateTime January = new DateTime(2015, 1, 1);

        [Fact]
        public void ClimateRunHeatsToTheSetpointsAndTranspiresByDay()
        {
            // Three dry days at 0 oC with a 300 W/m2 sunshine peak, so the run gives 72 hourly
            // outputs.
            var model = new Model(Data.Gem(), Data.Meteo(January, 3, 300, 0));
            model.Run();
            Output o = model.Output;
            for (int i = 0; i < 72; i++)
                Assert.True(o.Tair[i] >= o.SpTair[i] - 1e-9);
            // At 02:00 the heating holds the air at the night setpoint of 18 exactly, with the
            // pipe hotter than the air. At noon the setpoint is 20 and Meteo gives about 300 *
            // sin(6/14 pi), roughly 292 W/m2, so transpiration must be over five times the night
            // value.
            Assert.Equal(18, o.SpTair[26]);
            Assert.Equal(18, o.Tair[26], 9);
            Assert.Equal(20, o.SpTair[36]);
            Assert.True(o.Tpipe[26] > o.Tair[26]);
            Assert.True(o.Transpiration[36] > 5 * o.Transpiration[26]);
            Assert.InRange(o.GrowStage[36], 0.1, 1);

            // More and thicker pipes give off the same heat at a lower temperature.
            var morePipes = new Model(Data.Gem("bedrijf/afdeling1/npijpPerKap=10"), Data.Meteo(January, 3, 300, 0));
            morePipes.Run();
            Assert.True(morePipes.Output.Tpipe[26] < o.Tpipe[26]);
            var thickerPipes = new Model(Data.Gem("bedrijf/afdeling1/pijpdiameter=80"), Data.Meteo(January, 3, 300, 0));
            thickerPipes.Run();
            Assert.True(thickerPipes.Output.Tpipe[26] < o.Tpipe[26]);
        }

        [Fact]
        public void EqualPlantingAndClearingDaysGiveACropAllYear()
        {
            // Planting and clearing on the same day still leaves a crop transpiring at noon on day
            // two.
            var model = new Model(Data.Gem("bedrijf/afdeling1/plantdag=1", "bedrijf/afdeling1/ruimdag=1"), Data.Meteo(January, 3, 300, 10));
            model.Run();
            Assert.True(model.Output.Transpiration[36] > 0);
        }

        [Fact]
        public void SaveWritesDatesAndOutsideTemperature()
        {
            using (new TempDir())
            {
                var model = new Model(Data.Gem(), Data.Meteo(January, 2, 300, 3.5));
                model.Run();
                model.Output.Save("climate.txt");

                string[] lines = File.ReadAllLines("climate.txt");
                // The first line holds the first and last day of the run; after it come 48 hourly
                // rows and two more lines.
                Assert.Equal("%01-01-2015:02-01-2015", lines[0]);
                Assert.Equal(3 + 48, lines.Length);
                var m = new Matrix("climate");
                m.Load("climate.txt");
                // Matrix.Load skips the % line, so row 47 is the last hour: column 0 is its OLE
                // date and column 1 the outside temperature of 3.5.
                Assert.Equal(January.AddHours(47).ToOADate(), m[47, 0], 5);
                Assert.Equal(3.5, m[47, 1]);
            }
        }

        [Fact]
        public void EnergyBalanceSolvesOneStep()
        {
            var open = new EnergyBalanceModel();
            // With the eighth argument at 0, Ventilation is 0.00013 times the third argument, 2,
            // times 3600. The cover losses Hcov plus Rcov come to 6 W/m2K times the rise of the
            // air above the first argument, 5.
            Assert.True(open.Simulate(5, 0, 2, 80, 0.5, 60, 0.051, 0, 0, false, false, 2));
            Assert.InRange(open.TempAir, 5.1, 40);
            Assert.InRange(open.RHair, 10, 100);
            Assert.Equal(0.00013 * 2 * 3600, open.Ventilation, 9);
            Assert.True(open.CO2conc >= 200);
            Assert.Equal((open.TempAir - 5) * 0.00013 * 2 * 1200, open.VentSens, 6);
            Assert.Equal(open.Hcov + open.Rcov, 6.0 * (open.TempAir - 5), 6);

            var screened = new EnergyBalanceModel();
            // Setting the eleventh argument makes the air warmer than in the open house.
            screened.Simulate(5, 0, 2, 80, 0.5, 60, 0.051, 0, 0, false, true, 2);
            Assert.True(screened.TempAir > open.TempAir);

            var vented = new EnergyBalanceModel();
            // An eighth argument of 1 cools the air, and Ventilation becomes 25 * 5 = 125.
            vented.Simulate(5, 0, 2, 80, 0.5, 60, 0.051, 1, 0, false, false, 2);
            Assert.True(vented.TempAir < open.TempAir);
            Assert.Equal(25.0 * 5, vented.Ventilation, 9);

            // With the windows open the cover's insulation hardly counts, so double glass, which
            // lets less sunlight in, is warmed less by the sun than single glass.
            Func<bool, double, double> sunlit = (doubleGlass, iglob) =>
            {
                var house = new EnergyBalanceModel();
                house.Simulate(5, iglob, 2, 80, 0.5, 60, 0.051, 1, 0, doubleGlass, false, 2);
                return house.TempAir;
            };
            // Subtracting the run at 0 W/m2 from the run at 500 leaves only the warming by the
            // sun.
            Assert.True(sunlit(true, 500) - sunlit(true, 0) < sunlit(false, 500) - sunlit(false, 0));
        }

        [Fact]
        public void PhotosynthesisAndTranspirationRules()
        {
            // With the second argument at 0.05 assimilation is exactly 0. At 100 it is positive
            // and grows when the fourth argument goes from 400 to 1000.
            Assert.Equal(0, Photosynthesis.Assimilation(100, 0.05, 40, 800, 20, 3, 300));
            double low = Photosynthesis.Assimilation(100, 100, 40, 400, 20, 3, 300);
            Assert.True(low > 0);
            Assert.True(Photosynthesis.Assimilation(100, 100, 40, 1000, 20, 3, 300) > low);
            Assert.True(Photosynthesis.Maintenance(25, 3) > Photosynthesis.Maintenance(15, 3));

            Assert.Equal(0, Transpiration.LatentHeat(80, 0, 20, 100, 800, 15, 40, 18));
            // Both LatentHeat overloads throw plain Exceptions, one for a second argument of 5.3
            // and one for a CropType of 9.
            Assert.Throws<Exception>(() => Transpiration.LatentHeat(80, 5.3, 20, 100, 800, 15, 40, 18));
            Assert.Throws<Exception>(() => Transpiration.LatentHeat((CropType)9, 2, 100));
        }

        [Fact]
        public void SunAndSkyFollowDayAndCloud()
        {
            // At 52 degrees the sun rises between 3.5 and 4.5 h on day 172 and between 7.5 and 8.5
            // h on day 355. Because ZonOpOn returns 12 minus and plus the same half day, each pair
            // adds up to 24.
            double[] summer = Astro.ZonOpOn(172, 52);
            double[] winter = Astro.ZonOpOn(355, 52);
            Assert.InRange(summer[0], 3.5, 4.5);
            Assert.InRange(winter[0], 7.5, 8.5);
            Assert.Equal(24, summer[0] + summer[1], 9);
            Assert.Equal(24, winter[0] + winter[1], 9);

            Assert.True(Astro.Elevation(172, 0) < 0);
            // On day 172 the declination is almost +23.45 degrees, so the noon elevation is 90 -
            // 52 + 23.45 = 61.45 degrees.
            Assert.Equal(90 - 52 + 23.45, Astro.Elevation(172, 12) * 180 / Math.PI, 1);
            Assert.Equal(Astro.Elevation(80, 9), Astro.Elevation(80, 15), 9);

            // A clear sky at 10 oC is 0.0552 * 283.15^1.5, about 263 K or -10 oC. At 8 octas the
            // cloud weight n is 1, so TSky returns the outside temperature exactly.
            Assert.True(Astro.TSky(10, 0) < 0);
            Assert.Equal(10, Astro.TSky(10, 8), 9);
            Assert.True(Astro.TSky(10, 4) > Astro.TSky(10, 0));

            // Convection grows as dT^1.25 and radiation faster than linearly, so doubling dT more
            // than doubles the output. A 51 mm pipe gives more per metre than a 28 mm one.
            Assert.True(GHfun.Ppipe(20, 51) > 2 * GHfun.Ppipe(10, 51));
            Assert.True(GHfun.Ppipe(10, 51) > GHfun.Ppipe(10, 28));
        }
    }
}
