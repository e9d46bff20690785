/*
 * Tests for the SyraRa parameter classes, which tie XML values to WinForms controls. The
 * constructor registers one parameter of each control kind under "settings". Doc supplies matching
 * XML, including a "periods" block. The round trip runs in a fixed order: ReadXml, then
 * ShowControl, then edits in the controls, then ReadControl, WriteXml and Save. Each step moves
 * the values one stage along.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using ElreNia;
using SyraRa;
using Xunit;

namespace WaterModel.Tests
{
    public class SyraRaTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets fresh controls and a fresh
        /// Parameters set.
        /// </summary>
        readonly TextBox ec = new TextBox(), start = new TextBox();
        readonly CheckBox screen = new CheckBox();
        readonly ComboBox crop = new ComboBox();
        readonly ListBox sources = new ListBox();
        /// <summary>
        /// The grid has no new-row line, so its two rows are exactly rows 0 and 1. The drain
        /// parameter is bound to cell column 1, row 1.
        /// </summary>
        readonly DataGridView grid = new DataGridView { AllowUserToAddRows = false, ColumnCount = 2, RowCount = 2 };
        readonly Parameters pars = new Parameters();

        public SyraRaTests()
        {
            // This makes the decimal point of "2.5" and "7.5" parse the same on every machine.
            XmlParameter.SetCultureIndependent();
            crop.Items.AddRange(new object[] { "tomato", "rose" });
            pars.Add(new TextBoxParameter("settings", "ec", 0, ec, "EC", Format.Double));
            pars.Add(new TextBoxParameter("settings", "start", 0, start, "Start", Format.Time));
            pars.Add(new CheckBoxParameter("settings", "screen", false, screen, "Screen"));
            pars.Add(new ComboBoxParameter("settings", "crop", "tomato", crop, "Crop"));
            pars.Add(new ListBoxParameter("settings", "sources", "", sources, "Sources"));
            pars.Add(new DataGridParameter("settings", "drain", 0, grid, 1, 1, "Drain"));
        }

        /// <summary>
        /// The period dates are day-month: date0 starts on 1 March with value 5, and date1 starts
        /// on 1 October with value 7.
        /// </summary>
        static XmlDocument Doc()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<root><settings>" +
                "<parameter><name>ec</name><value>2.5</value></parameter>" +
                "<parameter><name>start</name><value>7.5</value></parameter>" +
                "<parameter><name>screen</name><value>True</value></parameter>" +
                "<parameter><name>crop</name><value>rose</value></parameter>" +
                "<parameter><name>sources</name><value>basin;tap;</value></parameter>" +
                "<parameter><name>drain</name><value>30</value></parameter>" +
                "<periods>" +
                "<date0><parameter><name>value0</name><value>01-03</value></parameter><parameter><name>value1</name><value>5</value></parameter></date0>" +
                "<date1><parameter><name>value0</name><value>01-10</value></parameter><parameter><name>value1</name><value>7</value></parameter></date1>" +
                "</periods></settings></root>");
            return doc;
        }

        [Fact]
        public void ControlsShowEditAndSaveTheirXmlParameters()
        {
            using (new TempDir())
            {
                pars.Document = Doc();
                pars.ReadXml();
                pars.ShowControl();
                Assert.Equal("2.5", ec.Text);
                // 7.5 hours shows as 07:30.
                Assert.Equal("07:30", start.Text);
                Assert.True(screen.Checked);
                // "rose" is item 1 of the combo box.
                Assert.Equal(1, crop.SelectedIndex);
                // The list value is split on ';', and the trailing separator adds no empty item.
                Assert.Equal(new object[] { "basin", "tap" }, sources.Items.Cast<object>());
                Assert.Equal("30", grid[1, 1].Value);

                // A comma is accepted as the decimal separator, and the value is saved as "3.7".
                ec.Text = "3,7";
                start.Text = "08:15";
                screen.Checked = false;
                crop.SelectedIndex = 0;
                sources.Items.Add("ground");
                grid[1, 1].Value = "25";
                // ReadControl takes the edited values back from the controls, and WriteXml puts
                // them into the document. Save writes the file only after both steps, so skipping
                // either would save the old values.
                pars.ReadControl();
                pars.WriteXml();
                pars.Save("saved.xml");

                var saved = new XmlDocument();
                saved.Load("saved.xml");
                Func<string, string> value = name => saved.SelectSingleNode("root/settings/parameter[name='" + name + "']/value").InnerText;
                Assert.Equal("3.7", value("ec"));
                // 08:15 is saved as 8 + 15/60 = 8.25 hours.
                Assert.Equal("8.25", value("start"));
                Assert.Equal("False", value("screen"));
                Assert.Equal("tomato", value("crop"));
                Assert.Equal("basin;tap;ground;", value("sources"));
                Assert.Equal("25", value("drain"));

                using (var par = new StreamWriter("par.txt"))
                    pars[0].WriteParfile(par);
                using (var txt = new StreamWriter("txt.txt"))
                    pars[0].WriteTxtfile(txt);
                Assert.Equal("ec: 3.7", File.ReadAllText("par.txt").Trim());
                // The txt line is the group and label padded to 50 characters, followed by the
                // value.
                Assert.Equal("settings/EC".PadRight(50) + ": 3.7", File.ReadAllText("txt.txt").Trim());

                // An emptied cell reads back as an empty string.
                grid[1, 1].Value = null;
                pars.ReadControl();
                Assert.Equal("", ((DataGridParameter)pars[5]).AsString);
            }
        }

        [Fact]
        public void TimesAndDatesConvertBackAsTyped()
        {
            Assert.Equal("08:20", Parameters.ToTimeString(Parameters.ToDoubleHour("08:20")));
            Assert.Equal("0.00", Parameters.ToDoubleHour(""));

            var box = new TextBox();
            var day = new TextBoxParameter("settings", "day", "01-01", box, "Day", Format.Date);
            day.Document = Doc();
            day.ReadXml();
            box.Text = "2015-03-01";
            // A full year-month-day date fails both Validate and ReadControl.
            Assert.False(day.Validate());
            Assert.False(day.ReadControl());
            box.Text = "15-01";
            // Dates are day-month, so "15-01" is 15 January, which is day 15 of the year.
            Assert.True(day.ReadControl());
            Assert.Equal(15, day.AsDayOfYear);
        }

        [Fact]
        public void CreateHelpSetsTooltipsFromHelpXml()
        {
            using (new TempDir())
            {
                File.WriteAllText("help.xml", "<help><parameter><name>ec</name><value>EC of the supply</value></parameter></help>");
                var tooltip = new ToolTip();
                // CreateHelp reads help.xml from the current directory. Any parameter without an
                // entry gets "No help available".
                pars.CreateHelp(tooltip);
                Assert.Equal("EC of the supply", tooltip.GetToolTip(ec));
                Assert.Equal("No help available", tooltip.GetToolTip(screen));
            }
        }

        [Fact]
        public void DateParameterPicksThePeriodOfADayAndWritesRanges()
        {
            using (new TempDir())
            {
                var periodGrid = new DataGridView();
                // The grid holds a date column and one value column labelled "EC".
                var periods = new DateParameter("settings", "periods", 0, periodGrid, null, 1, Format.Double, "Periods", new[] { "EC" });
                XmlDocument doc = Doc();
                periods.Document = doc;
                periods.ReadXml();
                Assert.Equal(2, periods.Dates.Count);
                // Day 100 falls between 1 March and 1 October, which is period 5. Day 300 is after
                // 1 October.
                Assert.Equal(5, periods.GetDate(100)[1].AsDouble);
                Assert.Equal(7, periods.GetDate(300)[1].AsDouble);
                // Day 10 is before the first start date, so it wraps to the last period, which
                // runs from October to March.
                Assert.Equal(7, periods.GetDate(10)[1].AsDouble);

                using (var par = new StreamWriter("par.txt"))
                    periods.WriteParfile(par);
                // Each line gives a start date, the next start date as its end, and the value. The
                // last period ends at the first start. Lines after the first begin with a quote
                // mark in place of the name.
                Assert.Equal(new[] { "periods: 01/03 01/10 5#", "\" 01/10 01/03 7#" }, File.ReadAllLines("par.txt"));

                periods.ShowControl();
                Assert.Equal("01-10", periodGrid[0, 1].Value);
                Assert.Equal("7", periodGrid[1, 1].Value);

                // A date with a year is rejected, and ReadControl returns false.
                periodGrid[0, 1].Value = "1-10-2015";
                Assert.False(periods.ReadControl());
                periodGrid[0, 1].Value = "01-10";
                periodGrid[1, 1].Value = "6.5";
                Assert.True(periods.ReadControl());
                periods.WriteXml();
                // WriteXml writes the accepted value back into date1 of the same document.
                Assert.Equal("6.5", doc.SelectSingleNode("root/settings/periods/date1/parameter[name='value1']/value").InnerText);
            }
        }
    }
}
