// Stand-in for the chart types of System.Windows.Forms.DataVisualization, whose Mono build
// cannot add points. It holds only what WaterModeldll calls: a series keeps the points given to
// it, so a program can draw them or read them back.
using System.Collections.Generic;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum AxisType
    {
        Primary,
        Secondary
    }

    public class DataPoint
    {
        /// <summary>
        /// A DateTime x value is kept as its OLE Automation date, as the chart does.
        /// </summary>
        public double XValue;
        public double[] YValues;
    }

    public class DataPointCollection : List<DataPoint>
    {
        public int AddXY(object xValue, params object[] yValue)
        {
            var point = new DataPoint();
            point.XValue = xValue is DateTime ? ((DateTime)xValue).ToOADate() : Convert.ToDouble(xValue);
            point.YValues = new double[yValue.Length];
            for (int i = 0; i < yValue.Length; i++)
                point.YValues[i] = Convert.ToDouble(yValue[i]);
            Add(point);
            return Count - 1;
        }
    }

    public class Series
    {
        public string Name { get; set; }
        public AxisType YAxisType { get; set; }
        public DataPointCollection Points { get; } = new DataPointCollection();
    }
}
