/*
 * xUnit checks of the ElreNia helper library: Matrix file input and output, interpolation and
 * reshaping, XmlParameter reading, writing and overruling, the two text parameter formats, hourly
 * Storage files, Time rounding and conversion, and the Psychro humidity functions. Much of what
 * these tests touch is static: the thread culture, XmlParameter's overrule file, its command-line
 * list and its registry. Each test that changes such state puts it back in a finally block or
 * through TempDir. File tests run inside a TempDir so that relative file names land in a fresh
 * directory. Expected values are built as small matrices through M and compared as flat vectors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;
using ElreNia;
using Xunit;

namespace WaterModel.Tests
{
    public class ElreNiaTests
    {
        /// <summary>
        /// Builds a matrix from a literal array so that expected values stay short to write.
        /// </summary>
        static Matrix M(double[,] a)
        {
            var m = new Matrix("m");
            m.FromArray(a);
            return m;
        }

        /// <summary>What f gives while the thread's culture writes decimals with a comma.</summary>
        static T InCommaCulture<T>(Func<T> f)
        {
            // The old culture goes back in finally, so a throwing f cannot leave nl-NL in place
            // for later tests.
            CultureInfo old = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("nl-NL");
            try
            {
                return f();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = old;
            }
        }

        [Fact]
        public void MatrixSelfTestPrintsOkForEachCheck()
        {
            // ConsoleOutput feeds one empty line as input, so a self-test that waits for Enter
            // still returns.
            string output = Data.ConsoleOutput(MatrixTest.test);
            // Splitting on the marker gives one more piece than it has occurrences, so Length - 1
            // is the number of passed checks, here 6.
            Assert.Equal(6, output.Split(new[] { "ok ->" }, StringSplitOptions.None).Length - 1);
            Assert.DoesNotContain("failed", output);
        }

        [Fact]
        public void MatrixLoadsTextSkippingCommentsAndRoundTripsFiles()
        {
            using (new TempDir())
            {
                // The % line and the empty line are skipped. Tab, semicolon, space and comma all
                // separate values, so "5,6.5" reads as 5 and 6.5.
                File.WriteAllLines("in.txt", new[] { "% comment", "1\t2;3", "", "4 5,6.5" });
                var m = new Matrix("in");
                m.Load("in.txt");
                Assert.True(m.equals(M(new double[,] { { 1, 2, 3 }, { 4, 5, 6.5 } })));

                // Pi makes the round trips test precision: the text file must keep it to 6
                // decimals, and the binary file must keep it exactly.
                m[0, 0] = Math.PI;
                m.Save("out.txt");
                var text = new Matrix();
                text.Load("out.txt");
                Assert.Equal(Math.PI, text[0, 0], 6);
                Assert.Equal(6.5, text[1, 2]);

                m.SaveBin("out.bin");
                var bin = new Matrix();
                bin.LoadBin("out.bin");
                Assert.True(bin.equals(m));

                File.WriteAllText("bad.txt", "1 x");
                // Assert.Throws requires the exact type, so Load must throw a plain Exception for
                // a non-number, not a subclass of it.
                Assert.Throws<Exception>(() => new Matrix().Load("bad.txt"));
            }
        }

        [Fact]
        public void MatrixInterpolates()
        {
            Matrix table = M(new double[,] { { 0, 0 }, { 10, 100 } });
            // With rows (0,0) and (10,100), Table1 interpolates 5 to 50 and carries the line on
            // past the last row, so 20 gives 200. Below the first row it throws.
            Assert.Equal(50, table.Table1(5));
            Assert.Equal(200, table.Table1(20));
            Assert.Throws<Exception>(() => table.Table1(-1));

            Matrix x = table.GetCol(0), y = table.GetCol(1);
            Assert.Equal(25, Matrix.Interp1(x, y, 2.5));
            // Unlike Table1, Interp1 throws past the last x as well. resample interpolates each
            // xi, giving 10, 20 and 90 for 1, 2 and 9.
            Assert.Throws<Exception>(() => Matrix.Interp1(x, y, 11));
            Matrix xi = M(new double[,] { { 1 }, { 2 }, { 9 } });
            Assert.Equal(new double[] { 10, 20, 90 }, Matrix.resample(x, y, xi).ToVector());

            Matrix z = M(new double[,] { { 0, 1 }, { 2, 3 } });
            // x * 0.1 gives both axes as 0 and 1, so the point (0.5, 0.5) is the mean of the four
            // corners: (0+1+2+3)/4 = 1.5.
            Assert.Equal(1.5, Matrix.Interp2(x * 0.1, x * 0.1, z, 0.5, 0.5), 9);
            Matrix grid = Matrix.Interp2(x * 0.1, x * 0.1, z, M(new double[,] { { 0.5 } }), M(new double[,] { { 0 }, { 1 } }));
            // The results 0.5 and 2.5 interpolate within rows 0 and 1 of z. So the fourth argument
            // runs along the columns of z and the fifth along its rows.
            Assert.Equal(new double[] { 0.5, 2.5 }, grid.ToVector());
        }

        [Fact]
        public void MatrixBlocksRowsColumnsAndHistograms()
        {
            Matrix m = M(new double[,] { { 1, 2 }, { 3, 4 } });
            // Rows are summed in blocks of 2, so column sums 1+3 and 2+4 give 4 and 6.
            Assert.Equal(new double[] { 4, 6 }, m.blocksum(2).ToVector());
            m.insRows(M(new double[,] { { 9, 9 } }), 1);
            m.insCols(M(new double[,] { { 7 }, { 7 }, { 7 } }), 0);
            // insRows puts the new row before row 1, and insCols at 0 puts the column of 7s first.
            Assert.True(m.equals(M(new double[,] { { 7, 1, 2 }, { 7, 9, 9 }, { 7, 3, 4 } })));
            m.deleteRow(0);
            Assert.True(m.equals(M(new double[,] { { 7, 9, 9 }, { 7, 3, 4 } })));

            Matrix data = M(new double[,] { { 0.1 }, { 0.9 }, { 1.2 }, { 5 } });
            Matrix hist = data.Hist(0, 1, 3, 0);
            // The first three values are the bin centres 0.5, 1.5 and 2.5, and the last three are
            // counts. Those counts add up to 3 of the 4 data values.
            Assert.Equal(new double[] { 0.5, 1.5, 2.5, 1, 2, 0 }, hist.ToVector());
            Matrix jbdk = data.JBDK(0, 1, 3, 0);
            Assert.Equal(new double[] { 0, 1, 3, 2.5, 1.5, 0.5 }, jbdk.ToVector());

            Matrix row = M(new double[,] { { 1 }, { 2 }, { 3 }, { 4 }, { 5 } });
            // The ends average over only the values that exist, as in 1.5 = (1+2)/2 and 3.5 =
            // (3+4)/2. A width of 0 gives null.
            Assert.Equal(new double[] { 1.5, 2, 3, 4, 4.5 }, row.vgem(1).ToVector());
            Assert.Null(row.vgem(0));
            Assert.Equal(new double[] { 1.5, 2, 3, 3.5 }, M(new double[,] { { 1 }, { 2 }, { 3 }, { 4 } }).vgem(3).ToVector());
        }

        /// <summary>
        /// Each call builds a new document, so a test can edit one copy (as the overrule test does)
        /// without touching another.
        /// </summary>
        static XmlElement Parameters()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<root><g>" +
                "<parameter><name>a</name><value>2.5</value><unit>m</unit><help>Length</help></parameter>" +
                "<parameter><name>flag</name><value>Yes</value></parameter>" +
                "<parameter><name>list</name><value>1 2;3</value></parameter>" +
                "<parameter><name>tab</name><value>0 1; 10 8; 20 12</value></parameter>" +
                "</g></root>");
            return doc.DocumentElement;
        }

        [Fact]
        public void XmlParameterReadsValuesAndDefaults()
        {
            XmlElement root = Parameters();
            var a = new XmlParameter(root, "g", "a");
            Assert.Equal(2.5, a.AsDouble);
            Assert.Equal("m", a.Unit);
            Assert.Equal("Length", a.Help);
            Assert.True(new XmlParameter(root, "g", "flag").AsBool);
            // A parameter missing from the document takes its default; "no" reads as false.
            Assert.False(new XmlParameter(root, "g", "missing", "no").AsBool);
            Assert.Equal(new List<int> { 1, 2, 3 }, new XmlParameter(root, "g", "list").AsIntList);
            // The tab value is read as rows (0,1), (10,8) and (20,12). At 5 it interpolates to 1 +
            // (8-1) * 0.5 = 4.5.
            Assert.Equal(4.5, new XmlParameter(root, "g", "tab").GetValue(5));
            // Even when a default is given, the unit still comes from the document if the
            // parameter exists.
            Assert.Equal("m", new XmlParameter(root, "g", "a", 0).Unit);

            XmlParameter.SetCultureIndependent();
            var matrix = new XmlParameter(root, "g", "matrix", "");
            double[,] written = { { 1.5, 2 }, { 3, 4.25 } };
            // Under a culture that writes decimals with a comma, the written matrix must read back
            // as 1.5 and 4.25 unchanged.
            Assert.Equal(written, InCommaCulture(() => { matrix.AsDoubleMatrix = written; return matrix.AsDoubleMatrix; }));

            XmlDocument doc = root.OwnerDocument;
            // This constructor takes the document and a path starting at its root element.
            // WriteXml replaces the text of the existing value node.
            var inDocument = new XmlParameter(doc, "root/g", "a");
            inDocument.AsDouble = 4;
            inDocument.WriteXml();
            Assert.Equal("4", doc.SelectSingleNode("root/g/parameter[name='a']/value").InnerText);

            var absent = new XmlParameter(root, "g", "missing", 7.5);
            Assert.False(absent.Found);
            Assert.Equal(7.5, absent.AsDouble);
            // Without a default, a missing parameter throws. Xml.GetNode with false returns null,
            // and GetAttrValue returns the given default.
            Assert.Throws<Exception>(() => new XmlParameter(root, "g", "missing"));
            Assert.Null(Xml.GetNode(root, "nothing", false));
            Assert.Equal("d", Xml.GetAttrValue(root, "nothing", "d"));
        }

        [Fact]
        public void XmlParameterIsOverruledByFileAndCommandLine()
        {
            XmlElement overrule = Parameters();
            // The first parameter in g is a, so its value becomes 9 in the overrule copy. Any
            // parameter read while OverruleFile is set takes that value over its own document's.
            overrule["g"]["parameter"]["value"].InnerText = "9";
            XmlParameter.OverruleFile = overrule;
            try
            {
                Assert.Equal(9, new XmlParameter(Parameters(), "g", "a").AsDouble);
            }
            finally
            {
                XmlParameter.OverruleFile = null;
            }

            // CmdLine adds to this private static list. The test clears it in finally so that
            // later tests read the documents' own values.
            var cmdline = (List<string[]>)typeof(XmlParameter).GetField("cmdlineParameters", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Spaces around '=' are allowed. g/x is absent from the document, yet it reads as 1
            // rather than its default 0.
            XmlParameter.CmdLine("g/a = 11; g/x=1");
            try
            {
                Assert.Equal(11, new XmlParameter(Parameters(), "g", "a").AsDouble);
                Assert.Equal(1, new XmlParameter(Parameters(), "g", "x", 0).AsInt);
            }
            finally
            {
                cmdline.Clear();
            }
        }

        [Fact]
        public void XmlParameterWritesAndListsParameters()
        {
            using (new TempDir())
            {
                // List writes every registered parameter, so the registry is emptied first and
                // again at the end.
                XmlParameter.ClearRegistered();
                XmlElement root = Parameters();
                // The path x/y does not exist yet; WriteXml creates it with value, unit and help
                // nodes.
                var p = new XmlParameter(root, "x/y", "z", 3, "kg", "Mass");
                p.AsDouble = 3.25;
                p.WriteXml();
                XmlNode written = root.SelectSingleNode("x/y/parameter[name='z']");
                Assert.Equal("3.25", written["value"].InnerText);
                Assert.Equal("kg", written["unit"].InnerText);
                Assert.Equal("Mass", written["help"].InnerText);

                new XmlParameter(root, "g", "a");
                XmlParameter.List(root, "list.txt");
                // The list holds g/a before x/y/z, not in the order the two were created.
                Assert.Equal(new[] { "g/a", "x/y/z" }, File.ReadAllLines("list.txt"));

                XmlParameter.OverruleFile = Parameters();
                new XmlParameter(root, "g", "flag");
                XmlParameter.GenerateXmlFile(root, "template.xml");
                Assert.Contains("<name>z</name>", File.ReadAllText("template.xml"));
                XmlParameter.ClearRegistered();
            }
        }

        [Fact]
        public void TextParametersAreFoundOrDefault()
        {
            using (new TempDir())
            {
                // Each line is "name: value". Only the first colon splits, so "C:\data" stays
                // whole. "empty:" gives "" rather than the default.
                File.WriteAllLines("p.txt", new[] { "a: 2.5", "n: 4", "flag: yes", "name: tomato", "arr: 1 2.5 3", "path: C:\\data", "empty:" });
                Assert.Equal(2.5, new DoubleParameter("a", 0, "p.txt").Value);
                Assert.Equal(4, new IntParameter("n", 0, "p.txt").Value);
                Assert.True(new BoolParameter("flag", false, "p.txt").Value);
                Assert.Equal("tomato", new StringParameter("name", "", "p.txt").Value);
                Assert.Equal(new double[] { 1, 2.5, 3 }, InCommaCulture(() => new DoubleArrayParameter("arr", "", "p.txt").Values));
                Assert.Equal(7, new IntParameter("missing", 7, "p.txt").Value);
                Assert.Equal("C:\\data", new StringParameter("path", "", "p.txt").Value);
                Assert.Equal("", new StringParameter("empty", "x", "p.txt").Value);

                // In this format, lines starting with ! or * are skipped, so b falls back to 9,
                // and the trailing "! metres" is dropped. Names match without case, so "A" is
                // found as "a" and "n" as "N".
                File.WriteAllLines("t.txt", new[] { "! b = 1", "* b = 2", "A = 2.5 ! metres", "n = 4", "flag = no", "name = rose" });
                Assert.Equal(2.5, InCommaCulture(() => new TxtDoubleParameter("t.txt", "a", 0).Value));
                Assert.Equal(9, new TxtIntParameter("t.txt", "b", 9).Value);
                Assert.Equal(4, new TxtIntParameter("t.txt", "N", 0).Value);
                Assert.False(new TxtBoolParameter("t.txt", "flag", true).Value);
                Assert.Equal("rose", new TxtStringParameter("t.txt", "name", "").Value);
            }
        }

        [Fact]
        public void StorageKeepsAYearAndResamplesAWindow()
        {
            using (new TempDir())
            {
                var first = new ElreNia.Storage(3600, "t", 2015, 10);
                for (int h = 0; h < 5; h++)
                    first.add(new DateTime(2015, 3, 1, h, 0, 0), 10 * h);
                // save names the file after the year and the name given to the constructor.
                first.save();
                Assert.True(File.Exists("storage2015_t.txt"));

                var storage = new ElreNia.Storage(3600, "t", 2015, 10);
                DateTime start = new DateTime(2015, 3, 1);
                // A new Storage reads the saved file. A 1800 s step halves each hour, giving 0, 5,
                // …, 40.
                Matrix finer = storage.get(start, start.AddHours(4), 1800);
                Assert.Equal(new double[] { 0, 5, 10, 15, 20, 25, 30, 35, 40 }, finer.ToVector());
                // A 7200 s step averages pairs of hours: (0+10)/2 = 5 and (20+30)/2 = 25. A window
                // past the stored hours gives null.
                Matrix coarser = storage.get(start, start.AddHours(3), 7200);
                Assert.Equal(new double[] { 5, 25 }, coarser.ToVector());
                Assert.Null(storage.get(start, start.AddHours(10), 3600));

                // A window over the new year reads the leap year 2016 behind 2015 and leaves the
                // year's own rows as they were.
                var year2015 = new ElreNia.Storage(3600, "n", 2015, 100);
                year2015.add(new DateTime(2015, 12, 31, 23, 0, 0), 7);
                year2015.save();
                var year2016 = new ElreNia.Storage(3600, "n", 2016, 100);
                year2016.add(new DateTime(2016, 1, 1, 0, 0, 0), 9);
                year2016.add(new DateTime(2016, 1, 1, 1, 0, 0), 11);
                DateTime newYear = new DateTime(2016, 1, 1);
                Assert.Equal(new double[] { 7, 9, 11 }, year2016.get(newYear.AddHours(-1), newYear.AddHours(1), 3600).ToVector());
                year2016.add(new DateTime(2016, 1, 1, 2, 0, 0), 13);
                year2016.save();
                // The fresh instance reads the saved 2016 file, so 9, 11 and 13 confirm the save
                // kept the year's own rows.
                Assert.Equal(new double[] { 9, 11, 13 }, new ElreNia.Storage(3600, "n", 2016, 100).get(newYear, newYear.AddHours(2), 3600).ToVector());
            }
        }

        [Fact]
        public void StorageSelfTestRunsToFinished()
        {
            using (new TempDir())
            {
                string output = Data.ConsoleOutput(StorageTest.test);
                // The self-test must reach its end and print the value 2.500 along the way.
                Assert.Contains("Finished", output);
                Assert.Contains("2.500", output);
            }
        }

        [Fact]
        public void TimeRoundsAndConverts()
        {
            var t = new DateTime(2015, 3, 1, 10, 7, 0);
            // 10:07 rounds down to 10:00, up to 10:15 and to nearest 10:00. At 10:08 it is more
            // than 7.5 minutes past, so nearest gives 10:15.
            Assert.Equal(new DateTime(2015, 3, 1, 10, 0, 0), Time.RoundTo(t, 15, Time.eRoundingDirection.Down));
            Assert.Equal(new DateTime(2015, 3, 1, 10, 15, 0), Time.RoundTo(t, 15, Time.eRoundingDirection.Up));
            Assert.Equal(new DateTime(2015, 3, 1, 10, 0, 0), Time.RoundTo(t, 15, Time.eRoundingDirection.Nearest));
            Assert.Equal(new DateTime(2015, 3, 1, 10, 15, 0), Time.RoundTo(t.AddMinutes(1), 15, Time.eRoundingDirection.Nearest));

            // Hours count from 1: 00:30 on 1 January is hour 1, and midnight of 2 January is hour
            // 25. 730486 is the MATLAB datenum of 1 January 2000.
            Assert.Equal(1, Time.HourOfYear(new DateTime(2015, 1, 1, 0, 30, 0)));
            Assert.Equal(25, Time.HourOfYear(new DateTime(2015, 1, 2)));
            Assert.Equal(730486, Time.ToMatlabDate(new DateTime(2000, 1, 1)));
            Assert.Equal(t, Time.FromMatlabDate(Time.ToMatlabDate(t)));
        }

        [Fact]
        public void PsychroMatchesKnownPoints()
        {
            // Psatu(20) is about 2339 and Psatu(293.15) is the same, so the temperature may come
            // in either scale. Likewise Dewpoint takes humidity as 50 or 0.5 alike.
            Assert.Equal(2339, Psychro.Psatu(20), 0);
            Assert.Equal(Psychro.Psatu(20), Psychro.Psatu(293.15), 9);
            Assert.InRange(Psychro.Psatu(0), 605, 615);
            Assert.Equal(9.3, Psychro.Dewpoint(20, 50), 1);
            Assert.Equal(Psychro.Dewpoint(20, 50), Psychro.Dewpoint(20, 0.5), 9);
            Assert.InRange(Psychro.AbsHum(20, 100), 0.0145, 0.0150);
        }
    }
}
