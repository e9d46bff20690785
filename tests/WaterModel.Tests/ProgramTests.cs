/*
 * End-to-end tests of the WaterModelGEM program. Main runs its entry point by reflection and
 * captures the console. CopyOfExample gives each test its own copy of the example files, and the
 * tests reach those files by bare name. WriteParameters writes a parameter file that points the
 * run at chosen input and meteo files.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using Xunit;

namespace WaterModel.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Returns the console text, or the message of the exception the program threw. Reflection
        /// wraps that exception in TargetInvocationException, so the inner one is unwrapped, and an
        /// error takes precedence over any output.
        /// </summary>
        static string Main(params string[] args)
        {
            string message = null;
            string output = Data.ConsoleOutput(() =>
            {
                try
                {
                    Assembly.Load("WaterModelGEM").EntryPoint.Invoke(null, new object[] { args });
                }
                catch (TargetInvocationException e)
                {
                    message = e.InnerException.Message;
                }
            });
            return message ?? output;
        }

        /// <summary>
        /// The copy is disposed by the caller's using block. The test runs never write into the
        /// shared example folder.
        /// </summary>
        static TempDir CopyOfExample()
        {
            var dir = new TempDir();
            foreach (string file in Directory.GetFiles(Data.Example))
                File.Copy(file, Path.Combine(dir.Dir, Path.GetFileName(file)));
            return dir;
        }

        /// <summary>
        /// The names are concatenated into the XML as they stand, so they must not contain markup
        /// characters.
        /// </summary>
        static void WriteParameters(string inputfile, string meteofile)
        {
            File.WriteAllText("parameters.xml", "<parameters><gem>" +
                "<parameter><name>inputfile</name><value>" + inputfile + "</value></parameter>" +
                "<parameter><name>meteofile</name><value>" + meteofile + "</value></parameter></gem></parameters>");
        }

        [Fact]
        public void SimulatesTheExampleAndSavesTheResultsIntoItsGemFile()
        {
            using (CopyOfExample())
            {
                Main("parameters.xml");
                var gem = new XmlDocument();
                gem.Load("gem.xml");
                XmlNode transpiration = gem.SelectSingleNode("gem/output/parameter[name='Transpiration']");
                // The value is parsed with the invariant culture, because the program writes the
                // file culture-independently.
                Assert.True(double.Parse(transpiration["value"].InnerText, System.Globalization.CultureInfo.InvariantCulture) > 0);
                Assert.Equal("l/m2", transpiration["unit"].InnerText);
                int count = gem.SelectNodes("gem/output/parameter").Count;

                // A second run on the result file updates the values and adds none.
                Main("parameters.xml");
                gem.Load("gem.xml");
                Assert.Equal(count, gem.SelectNodes("gem/output/parameter").Count);
            }
        }

        [Fact]
        public void PrintsUsageWithoutArgument()
        {
            Assert.Contains("WATERMODELGEM [PARAMETERFILE]", Main());
        }

        [Fact]
        public void StopsWithItsMessageOnCheckedMistakes()
        {
            // The steps build on each other. Each one keeps the files and parameters left by the
            // one before it.
            using (CopyOfExample())
            {
                WriteParameters("missing.xml", "meteo2015.dat");
                Assert.Equal("Cannot find missing.xml", Main("parameters.xml"));

                // Renaming the meteo file drops the year from its name, which triggers the year
                // check.
                File.Move("meteo2015.dat", "meteo.dat");
                WriteParameters("gem.xml", "meteo.dat");
                Assert.Contains("must have the corresponding year", Main("parameters.xml"));

                // The parameter file still names meteo.dat here. The missing watertypes.xml is
                // reported rather than the year.
                File.Delete("watertypes.xml");
                Assert.Contains("watertypes.xml not found", Main("parameters.xml"));
            }
        }
    }
}
