/*
 * Records model results as hourly series on one shared time axis and turns them into daily,
 * 28-day, yearly and cumulative aggregates for charts and text reports. Values are added per hour
 * with Put or carried forward with Repeat. The first read of an aggregate, or a Plot call, runs
 * process once and caches the results. Plot chooses which cached array to draw from the output
 * type and the daily and cumulative flags, placing day i at the time of hour i*24. SolutionOutput
 * keeps one Output for each selected solution element and forwards each hourly write to all of
 * them.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Text;
using ElreNia;

namespace WaterModeldll
{
    /// <summary>
    /// Holds one hourly series. All series share the static time axis, so Datenum must be set
    /// before any Output is created.
    /// </summary>
    public class Output
    {
        /// <summary>
        /// Shared OLE Automation dates, one per hour. Every series is indexed against this array,
        /// and Count reads its length.
        /// </summary>
        private static double[] datenum;
        /// <summary>
        /// Set once process has filled the cached aggregates below. Nothing resets it to false
        /// after the constructor.
        /// </summary>
        private bool processed = false;
        private double sum, mean;
        private double[] dailyMean;
        private double[] dailyMeanCum;
        private double[] dailySum;
        private double[] periodSum;
        private double[] periodMean;
        private double[] yearlySum;
        private double[] yearlyMean;
        private string name;
        private OutputType type;
        private double[] flows;
        /// <summary>
        /// Running total of flows, filled only for flow outputs; e.g. hourly values {1, 2, 3} give
        /// {1, 3, 6}.
        /// </summary>
        private double[] flowscum;
        private string unit;
        private string description;

        /// <summary>
        /// Chains to the full constructor with an empty description.
        /// </summary>
        public Output(string name, OutputType type, string unit) : this(name, type, unit, "")
        {
        }

        public Output(string name, OutputType type, string unit, string description)
        {
            this.name = name;
            this.type = type;
            this.unit = unit;
            this.description = description;
            processed = false;
            // Array lengths are fixed from Datenum when the object is built.
            flows = new double[datenum.Length];
            flowscum = new double[datenum.Length];
        }

        public void Plot(Series series, string unit, double factor, bool daily, bool cum)
        {
            this.Plot(series, unit, factor, daily, cum, AxisType.Primary);
        }

        public void Plot(Series series, string unit, double factor, bool daily, bool cum, AxisType axisType)
        {
            process();
            series.YAxisType = axisType;
            // A flow series can be drawn as daily totals, daily means of the running total, hourly
            // running totals or hourly values, while conc and state series are drawn as daily
            // means or hourly values. A type not listed here leaves the series without points.
            switch (type)
            {
                case OutputType.flow:
                    if (daily)
                    {
                        if (cum)
                        {
                              series.Name = "Cum. " + name + " [" + unit + "]";
                              // Day i is plotted at datenum[i*24], the first hour of that day,
                              // with its value scaled by factor.
                              for (int i = 0; i < dailyMeanCum.Length; i++)
                                  series.Points.AddXY(DateTime.FromOADate(datenum[i*24]), dailyMeanCum[i]* factor);
                        }
                        else
                        {
                            series.Name = name + " [" + unit + "/day]";
                            for (int i = 0; i < DailySum.Length; i++)
                                series.Points.AddXY(DateTime.FromOADate(datenum[i*24]), DailySum[i]*factor);
                        }
                    }
                    else
                    {
                        if (cum)
                        {
                            series.Name = "Cum. " + name + " [" + unit + "]";
                            for (int i = 0; i < flowscum.Length; i++)
                                series.Points.AddXY(DateTime.FromOADate(datenum[i]), flowscum[i] * factor);
                        }
                        else
                        {
                            // Hourly values carry the per-hour unit in the series name.
                            series.Name = name + " [" + unit + "/h]";
                            for (int i = 0; i < flows.Length; i++)
                                series.Points.AddXY(DateTime.FromOADate(datenum[i]), flows[i] * factor);
                        }
                    }
                    break;
                case OutputType.conc:
                case OutputType.state:
                    series.Name = name + " [" + unit + "]";
                    if (daily)
                    {
                        for (int i = 0; i < DailyMean.Length; i++)
                            series.Points.AddXY(DateTime.FromOADate(datenum[i*24]), DailyMean[i]*factor);
                    }
                    else
                        for (int i = 0; i < flows.Length; i++)
                            series.Points.AddXY(DateTime.FromOADate(datenum[i]), flows[i]*factor);
                    break;
            }
        }

        /// <summary>
        /// The index must lie below the Datenum length that was set when this series was built.
        /// </summary>
        public void Put(int index, double value)
        {
            // Put adds to the hour's value, so several calls in one hour are summed.
            flows[index] += value;
        }

        public void Repeat(int index)
        {
            // Repeat carries the previous hour's value forward. Hour 0 is left as it is.
            if (index > 0) flows[index] = flows[index - 1];
        }

        public double Get(int index)
        {
            return flows[index];
        }

        public void Display(StringBuilder sw)
        {
            // Sum times 10 converts l/m2 to m3/ha.
            sw.Append(string.Format("{0},{1,1:F0}", name, Sum*10));
            // Format F0 rounds the scaled sum to a whole number, so a Sum of 12.34 gives the line
            // "name,123".
            sw.AppendLine();
        }

        private void process()
        {
            // Aggregates are computed once and cached. Put calls made after the first read are not
            // reflected in them.
            if (!processed)
            {
                // Daily, period and yearly results all come from the same flows, in blocks of 24,
                // 672 and 8760 hours counted from hour 0.
                Matrix matrix = new Matrix();
                matrix.FromVector(flows);
                dailyMean = matrix.blockmean(24).ToVector();
                dailySum = matrix.blocksum(24).ToVector();
                // A period of 672 hours is 28 days, and a year is 8760 hours. These aggregates
                // stay null for shorter runs.
                if (matrix.RowCount >= 672)
                {
                    periodSum = matrix.blocksum(672).ToVector();
                    periodMean = matrix.blockmean(672).ToVector();
                }
                if (matrix.RowCount >= 8760)
                {
                    yearlySum = matrix.blocksum(8760).ToVector();
                    yearlyMean = matrix.blockmean(8760).ToVector();
                }
                sum = flows.Sum();
                // The mean covers every hour of the run; e.g. a sum of 48 over 24 hours gives 2.
                mean = sum/flows.Length;
                if (type == OutputType.flow)
                {
                    // The running total starts at hour 0 and is reused by Plot for cumulative
                    // charts. For conc and state outputs flowscum stays all zero.
                    flowscum[0] = flows[0];
                    for (int i = 1; i < flows.Length; i++)
                        flowscum[i] = flowscum[i - 1] + flows[i];
                    // Daily means of the running total back the daily cumulative plot.
                    matrix.FromVector(flowscum);
                    dailyMeanCum = matrix.blockmean(24).ToVector();
                }
                processed = true;
            }
        }

        public static double[] Datenum
        {
            set { datenum = value; }
        }
        public static int Count
        {
            get { return datenum.Length; }
        }

        /// <summary>
        /// Hourly result
        /// </summary>
        /// <param name="i">output index</param>
        public double this[int i]
        {
            // Reads the raw hourly value without running process.
            get { return flows[i]; }
        }

        public double Sum
        {
            get { process(); return sum; }
        }

        public double Mean
        {
            get { process(); return mean; }
        }

        public double[] DailyMean
        {
            get { process(); return dailyMean; }
        }

        public double[] DailySum
        {
            get { process(); return dailySum; }
        }

        public double[] PeriodSum
        {
            get { process(); return periodSum; }
        }

        public double[] PeriodMean
        {
            get { process(); return periodMean; }
        }

        public double[] YearlySum
        {
            get { process(); return yearlySum; }
        }

        public double[] YearlyMean
        {
            get { process(); return yearlyMean; }
        }

        public double[] GetCustomMean(int period)
        {
            // Computed fresh on each call and not cached, so unlike the properties above it
            // reflects Put calls made after the first read. The period is a block length in hours.
            Matrix matrix = new Matrix();
            matrix.FromVector(flows);
            return matrix.blockmean(period).ToVector();
        }

        public static double Total(Output[] outputs, out double[] elementMass)
        {
            // elementMass is returned all zero. Only the flow total is computed.
            elementMass = new double[Solution.Count];
            return Total(outputs);
        }
        /// <summary>
        /// Added for NaConc
        /// </summary>
        public static double Total(Output[] outputs)
        {
            double flowSum = 0;
            for (int i = 0; i < outputs.Length; i++)
            {
                // Each Sum read runs process on that output and caches its aggregates; e.g.
                // outputs with sums 3 and 4.5 give 7.5.
                flowSum += outputs[i].Sum;
            }
            return flowSum;
        }

        public string Name
        {
            get { return name; }
        }

        public string Unit
        {
            get { return unit; }
        }

        public string Description
        {
            get { return description; }
        }
    }

    /// <summary>
    /// Groups one Output per selected element of a solution, so a single call writes the same hour
    /// of every element series.
    /// </summary>
    public class SolutionOutput
    {
        public Output[] elements;
        /// <summary>
        /// Only these element indices get outputs. The others stay null, so indexing any other
        /// element returns null.
        /// </summary>
        private int[] selected = { (int)ElementType.Na, (int)ElementType.NO3, (int)ElementType.NH4, (int)ElementType.SO4 };

        public SolutionOutput(string name, OutputType type, string unit, string description)
        {
            elements = new Output[Solution.Count];
            for (int i = 0; i < selected.Length; i++)
            {
                // Each series name and description is prefixed with the element name from
                // Solution.Names.
                elements[selected[i]] = new Output(Solution.Names[selected[i]] + " " + name, type, unit, Solution.Names[selected[i]] + " " + description);
            }
        }

        public void Put(int index, Solution solution, double value)
        {
            // Adds each element's concentration times its molar mass, divided by 1e6 and scaled by
            // value; e.g. Conc 2, molar mass 23 and value 100 add 0.0046.
            for (int i = 0; i < selected.Length; i++) 
                elements[selected[i]].Put(index,solution[selected[i]].Conc * Solution.MolarMass[selected[i]]/1e6 * value);
        }

        public void Put(int index, Solution solution)
        {
            // Adds the raw concentration with no conversion. As in Output.Put, several calls in
            // one hour are summed.
            for (int i = 0; i < selected.Length; i++) 
                elements[selected[i]].Put(index, solution[selected[i]].Conc);
        }

        public void Repeat(int index) {
            // Carries each selected element's previous hour forward, and hour 0 is left unchanged.
            for (int i = 0; i < selected.Length; i++)
                elements[selected[i]].Repeat(index);
        }

        public Output this[int i]
        {
            get { return elements[i]; }
        }
    }
}
