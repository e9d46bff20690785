/*
 * Tests for Output, the hourly series that turns model results into sums, means and chart series.
 * Hours fills the static Output.Datenum with hourly OLE dates from Start. Each Output seems to
 * size itself from Datenum when it is built, so Hours must run before any Output is created. The
 * tests then check plotting and aggregates against hand-worked totals.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms.DataVisualization.Charting;
using WaterModeldll;
using Xunit;

namespace WaterModel.Tests
{
    public class OutputTests
    {
        static readonly DateTime Start = new DateTime(2015, 1, 1);

        /// <summary>
        /// Sets the shared hour axis. Every test calls it first, because the Output instances
        /// created afterwards read this static array.
        /// </summary>
        static void Hours(int count)
        {
            Output.Datenum = Enumerable.Range(0, count).Select(i => Start.AddHours(i).ToOADate()).ToArray();
        }

        [Fact]
        public void PlotPutsHourlyDailyAndCumulativePointsIntoASeries()
        {
            Hours(48);
            var rain = new Output("Rain", OutputType.flow, "l/m2");
            // Hours 0 to 23 get 1 and hours 24 to 47 get 2, so each day's total differs.
            for (int i = 0; i < 48; i++)
                rain.Put(i, i < 24 ? 1 : 2);

            var hourly = new Series();
            // The factor 10 scales the values, so the last hour plots as 2 × 10 = 20 under a "/h"
            // unit.
            rain.Plot(hourly, "mm", 10, false, false);
            Assert.Equal("Rain [mm/h]", hourly.Name);
            Assert.Equal(48, hourly.Points.Count);
            Assert.Equal(20, hourly.Points[47].YValues[0]);

            var daily = new Series();
            // Daily sums are 24 × 1 × 10 = 240 and 24 × 2 × 10 = 480. Each point sits at the start
            // of its day.
            rain.Plot(daily, "mm", 10, true, false);
            Assert.Equal("Rain [mm/day]", daily.Name);
            Assert.Equal(new double[] { 240, 480 }, daily.Points.Select(p => p.YValues[0]));
            Assert.Equal(Start.AddDays(1), DateTime.FromOADate(daily.Points[1].XValue));

            var cumulative = new Series();
            // The cumulative value at the last hour is 240 + 480 = 720. A plot without an axis
            // argument goes on the primary axis.
            rain.Plot(cumulative, "mm", 10, false, true);
            Assert.Equal("Cum. Rain [mm]", cumulative.Name);
            Assert.Equal(720, cumulative.Points[47].YValues[0], 9);
            Assert.Equal(AxisType.Primary, cumulative.YAxisType);

            var temperature = new Output("Tair", OutputType.state, "oC");
            // A state adds the value 24 at hour 30, which is in day two. Its daily means are 0 and
            // 24 / 24 = 1, and its unit has no time suffix.
            temperature.Put(30, 24);
            var means = new Series();
            temperature.Plot(means, "oC", 1, true, false, AxisType.Secondary);
            Assert.Equal("Tair [oC]", means.Name);
            Assert.Equal(new double[] { 0, 1 }, means.Points.Select(p => p.YValues[0]));
            Assert.Equal(AxisType.Secondary, means.YAxisType);
        }

        [Fact]
        public void AggregatesSumAndAverageTheHours()
        {
            Hours(672);
            var flow = new Output("Drain", OutputType.flow, "l/m2");
            // Put adds to the hour, so two calls leave 2 at hour 0. Repeat then carries that value
            // through all 672 hours, which is 28 days.
            flow.Put(0, 1);
            flow.Put(0, 1);
            for (int i = 1; i < 672; i++)
                flow.Repeat(i);
            Assert.Equal(2, flow.Get(671));
            // Each day sums 24 × 2 = 48. The one period covers all 672 hours, which gives 1344,
            // and a run shorter than a year has no yearly sum.
            Assert.Equal(48, flow.DailySum[27]);
            Assert.Equal(2, flow.DailyMean[0]);
            Assert.Equal(new double[] { 1344 }, flow.PeriodSum);
            Assert.Equal(new double[] { 2 }, flow.PeriodMean);
            Assert.Null(flow.YearlySum);
            Assert.Equal(2, flow.Mean);
            // There are 672 / 12 = 56 twelve-hour means, and index 55 is the last one.
            Assert.Equal(2, flow.GetCustomMean(12)[55]);

            var sb = new StringBuilder();
            flow.Display(sb);
            // 13440 is ten times the 1344 l/m2 total.
            Assert.Equal("Drain,13440", sb.ToString().Trim());

            double[] elementMass;
            // Total adds the sums of every given output, 1344 + 1344. It also returns one mass per
            // solution element.
            Assert.Equal(2688, Output.Total(new[] { flow, flow }, out elementMass));
            Assert.Equal(Solution.Count, elementMass.Length);

            // With one hour fewer, there are not enough hours for a period, so PeriodSum stays
            // null.
            Hours(671);
            Assert.Null(new Output("Short", OutputType.flow, "l/m2").PeriodSum);
        }
    }
}
