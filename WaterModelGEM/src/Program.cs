/*
 * Runs the water model once from the console, driven by an XML parameter file named on the command
 * line. The parameters give the GEM input file and the meteo file, and watertypes.xml is read from
 * the working directory. If the meteo matrix has fewer than 11 columns, an hourly time column is
 * built from the year in the file name and added at position 0. The model then runs on the GEM
 * input, the water types and the meteo matrix, and its outputs are saved over the GEM input file.
 */
using System;
using System.Xml;
using ElreNia;
using System.IO;
using WaterModeldll;

namespace WaterModelGEM {
    class Program {
        static void Main(string[] args) {
            Console.WriteLine("Waterstreams");
            Console.WriteLine("Version {0}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(2));
            Console.WriteLine("© Copyright Example Crop Lab, 2016. All rights reserved.");

            // With no arguments only the usage text is printed and nothing is run.
            if (args.Length == 0) {
                Console.WriteLine("");
                Console.WriteLine("WATERMODELGEM [PARAMETERFILE]");
                Console.WriteLine("");
                Console.WriteLine("Example");
                Console.WriteLine("  WaterModelGEM.exe parameters.xml");
                return;
            }


            XmlParameter.SetCultureIndependent();
            var parametersdoc = new XmlDocument();
            parametersdoc.Load(args[0]);               // The standardized path to the XML parameters file
            XmlParameter.OverruleFile = parametersdoc.DocumentElement;


            // GET PARAMETERS
            // --------------
            var gem_io_xdoc = new XmlDocument(); // GEM-INPUT and OUTPUT file
            string gem_file_naam = new XmlParameter(parametersdoc.DocumentElement, "gem", "inputfile").AsString;
            if (!File.Exists(gem_file_naam)) {
                throw new Exception(string.Format("Cannot find {0}", gem_file_naam));
            }
            gem_io_xdoc.Load(gem_file_naam);

            if (!File.Exists("watertypes.xml")) {
                throw new Exception("watertypes.xml not found. Program will be terminated'");
            }
            var watertypes_xdoc = new XmlDocument(); // Waterstream types
            // The relative path resolves against the current working directory, not the folder of
            // the parameter file.
            watertypes_xdoc.Load("watertypes.xml"); // relative path on purpose


            // GET METEO DATA
            // --------------
            string met_file_naam = new XmlParameter(parametersdoc.DocumentElement, "gem", "meteofile", "meteo.dat").AsString; // standard
            var meteo = new Matrix("meteo");
            meteo.Load(met_file_naam);
            // Fewer than 11 columns is taken to mean the date column is missing.
            if (meteo.ColCount < 11) {
                // meteo file without Date column
                // hourly file only - don't add a date column to a daily data file

                string meteoName = Path.GetFileNameWithoutExtension(met_file_naam);
                int year;
                // The year is the last four characters of the name without its extension, so
                // "KNMI2010.dat" gives 2010. Shorter or non-numeric names throw and are reported
                // with the message below.
                try {
                    // file name must end with YYYY.dat
                    year = Convert.ToInt32(Path.GetFileNameWithoutExtension(meteoName).Substring(meteoName.Length - 4));
                }
                catch {
                    throw new Exception("A meteo file without date column must have the corresponding year included in the file name, e.g.: KNMI2010.dat");
                }
                var startOfYear = new DateTime(year, 1, 1);
                var col = meteo.GetCol(0);
                // Row i gets the start of the year plus i hours as an OLE Automation date, so row
                // 25 becomes 2 January, 01:00.
                for (int i = 0; i < col.Count; i++) {
                    col[i] = startOfYear.AddHours(i).ToOADate();
                }
                meteo.insCols(col, 0);
            }


            // SOLVE
            // -----
            var model = new WaterModeldll.Model();
            // The results are later written back to gem_file_naam, so the input file is
            // overwritten.
            model.Run(gem_io_xdoc.DocumentElement, watertypes_xdoc.DocumentElement, meteo);


            // SAVE
            // ----
            model.outputs.SaveGEM(gem_file_naam);
        }
    }
}
