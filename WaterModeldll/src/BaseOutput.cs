/*
 * Holds a time series of values aligned to one shared static array of OLE Automation timestamps,
 * for display and charting. Each instance adds itself to a global list when constructed and keeps
 * one value per timestamp. Datenum must be set before any output is constructed. Plot writes
 * either the raw values or 24-step means, scaled by a factor, to a chart series.
 */
using System.Collections.Generic;
using System.Linq;
using ElreNia;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System;
using System.Text;


namespace WaterModeldll{
public abstract class BaseOutput {
    static double[] datenum;

    string name;
    protected double[] values;
    string unit;

    public static List<BaseOutput> AllOutputs = new List<BaseOutput>();

    public abstract void Display(StringBuilder sw);

    public BaseOutput(string name,string unit){
        this.name = name;
        this.unit=unit;
        // Requires Datenum to be set first, and the value count is fixed at the timestamp count at
        // that moment.
        values = new double[datenum.Length];
        AllOutputs.Add(this);
    }

    public void Plot(Series series, string unit, double factor, bool daily,bool cum) {
        Plot(series, unit, factor, daily, cum, AxisType.Primary);
    }

    public void Plot(Series series,string unit, double factor, bool daily,bool cum,AxisType axisType){
        series.YAxisType = axisType;
        series.Name=name+" ["+unit+"]";
        if (daily)
        {
            var mean = Mean(24);
            for (int i = 0; i < mean.Length; i++)
            {
                // Mean i is stamped with the first timestamp of its 24-step block, e.g. i=2 uses
                // datenum[48].
                series.Points.AddXY(DateTime.FromOADate(datenum[i * 24]), mean[i] * factor);
            }
        }
        else
        {
            for (int i = 0; i < values.Length; i++)
                series.Points.AddXY(DateTime.FromOADate(datenum[i]), values[i] * factor);
        }
    }

    public static double[] Datenum {set{datenum = value;}}

    public static int Count{get{return datenum.Length;}}
    public double this[int i] { get { return values[i];}}
    public double Sum(){return values.Sum();}
    public double[] Sum(int hours){return new Matrix(name,values).blocksum(hours).ToVector();}
    public double Mean() { return values.Sum() / values.Length; }
    public double[] Mean(int hours) { return new Matrix(name, values).blockmean(hours).ToVector(); }

    public double[] Cumsum() {
        double[] cum = new double[Count];
        cum[0]=values[0];
        // Running total, so values 1, 2, 3 give 1, 3, 6.
        for(int i=1;i<Count;i++)
            cum[i]=cum[i-1]+values[i];
        return cum;
    }
    public string Name{get{return name;}}
    public string Unit{get{return unit;}}


}



}
