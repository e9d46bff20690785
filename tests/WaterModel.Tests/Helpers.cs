using System;
using System.IO;
using System.Xml;
using ElreNia;

// The model keeps its clock, time axis and parameter lists in static fields.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace WaterModel.Tests
{
    /// <summary>
    /// A fresh working directory for one test; the old one, and XmlParameter's overrule file, are
    /// put back afterwards.
    /// </summary>
    sealed class TempDir : IDisposable
    {
        readonly string old = Environment.CurrentDirectory;
        public readonly string Dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public TempDir()
        {
            Directory.CreateDirectory(Dir);
            Environment.CurrentDirectory = Dir;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = old;
            XmlParameter.OverruleFile = null;
            Directory.Delete(Dir, true);
        }
    }

    static class Data
    {
        /// <summary>The example that ships with WaterModelGEM.</summary>
        public static string Example
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(dir, "WaterModelGEM")))
                    dir = Directory.GetParent(dir).FullName;
                return Path.Combine(dir, "WaterModelGEM", "example");
            }
        }

        /// <summary>What action prints, with one empty line as its console input.</summary>
        public static string ConsoleOutput(Action action)
        {
            TextWriter oldOut = Console.Out;
            TextReader oldIn = Console.In;
            var output = new StringWriter();
            Console.SetOut(output);
            Console.SetIn(new StringReader(Environment.NewLine));
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetIn(oldIn);
            }
            return output.ToString();
        }

        public static XmlElement Load(string file)
        {
            var doc = new XmlDocument();
            doc.Load(Path.Combine(Example, file));
            return doc.DocumentElement;
        }

        /// <summary>The example's GEM input with parameters set, each as "xpath/name=value".</summary>
        public static XmlElement Gem(params string[] pars)
        {
            XmlElement root = Load("gem.xml");
            foreach (string p in pars)
            {
                int eq = p.IndexOf('=');
                int slash = p.LastIndexOf('/', eq);
                var par = new XmlParameter(root, p.Substring(0, slash), p.Substring(slash + 1, eq - slash - 1), "");
                par.AsString = p.Substring(eq + 1);
                par.WriteXml();
            }
            return root;
        }

        /// <summary>
        /// Hourly meteo with its date column: dry days at a constant outside temperature, with
        /// sunshine from 6 to 20 h peaking at peakIglob W/m2.
        /// </summary>
        public static Matrix Meteo(DateTime start, int days, double peakIglob, double tout)
        {
            var m = new Matrix(days * 24, 11, "meteo");
            for (int i = 0; i < m.RowCount; i++)
            {
                int hour = i % 24;
                double iglob = hour > 6 && hour < 20 ? peakIglob * Math.Sin((hour - 6) / 14.0 * Math.PI) : 0;
                double[] row = { start.AddHours(i).ToOADate(), tout, 80, 0.006, iglob, iglob / 2, iglob / 2, 2, tout - 15, 0.3, 0 };
                for (int j = 0; j < row.Length; j++)
                    m[i, j] = row[j];
            }
            return m;
        }
    }
}
