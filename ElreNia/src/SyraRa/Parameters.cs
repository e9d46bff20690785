/*
 * Keeps a list of parameters and passes each operation on to all of them. Setting Document hands
 * the XML document to every parameter. ReadXml and WriteXml move values between that document and
 * the parameters, while ShowControl and ReadControl move them to and from the controls, leaving
 * date parameters to their own grid. Save writes the shared document to a file. Static helpers
 * convert between h:mm text and decimal hours, and CreateHelp attaches tooltips from help.xml to
 * the controls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using ElreNia;

namespace SyraRa
{
    // Collection of all parameters
    public class Parameters
    {
        // Data fields        
        private List<BasicParameter> parameters = new List<BasicParameter>();
        private XmlDocument doc;        
        /// <summary>
        /// Name that findHelp searches for; it is static, so every Parameters instance shares it.
        /// </summary>
        private static string helpToFind;
    
        // Methods
        public BasicParameter Add(BasicParameter p)
        {
            parameters.Add(p);
            return p;
        }

        //---------------------------------------------------------------------
        public BasicParameter this[int i]
        {
            get { return parameters[i]; }
        }

        public XmlDocument Document
        {
            set
            {
                this.doc = value;
                foreach (BasicParameter element in parameters)
                { element.Document = value; }
            }
        }


        /// <summary>
        /// Returns the first parameter whose control is the given one, or null.
        /// </summary>
        public BasicParameter Lookup(Control control)
        {
            foreach (BasicParameter p in parameters)
                if (p.control == control) return p;
            return null;
        }

        /// <summary>
        /// Both xpath and name must match exactly, including case; returns the first match or null.
        /// </summary>
        public BasicParameter Lookup(string xpath, string name)
        {
            foreach (BasicParameter p in parameters)
                if (p.Xpath.Equals(xpath) & p.Name.Equals(name))
                    return p;
            return null;
        }


        public int Count
        {
            get { return parameters.Count; }
        }

        public void Clear()
        {
            parameters.Clear();
        }

        //---------------------------------------------------------------------
        public void ShowControl()
        {
            foreach (BasicParameter p in parameters)
                //Do not show date parameter in start panel
                if (!(p is DateParameter)) p.ShowControl();
        }

        //---------------------------------------------------------------------
        public void ReadControl()
        {  
            foreach (BasicParameter p in parameters)
                //Do not read date parameter from start panel
                if (!(p is DateParameter)) p.ReadControl();
        }

        //---------------------------------------------------------------------
        public void ReadXml()
        {
            foreach (BasicParameter p in parameters)
                p.ReadXml();
        }

        //---------------------------------------------------------------------
        public void WriteXml()
        {
            foreach (BasicParameter p in parameters)
                p.WriteXml();
        }

        //---------------------------------------------------------------------
        public void Save(string fileName)
        {
            // Nothing is written until Document has been set.
            if (doc != null)
                doc.Save(fileName);
        }

        //---------------------------------------------------------------------
        public static string ToDoubleHour(string timeString)
        {
            // Decimal point is always a point, but user may have input
            // a comma.
        
            double d;
            string[] tokens;

            // A comma typed as the decimal separator becomes a point when the number format
            // expects a point, so 8,5 reads as 8.5.
            if (XmlParameter.NumberFormat.NumberDecimalSeparator == ".")
            {
                timeString = timeString.Replace(',', '.');
            }

            // Hack time zone -120
            if (timeString.IndexOf("op") >= 0 | timeString.IndexOf("on") >= 0) return timeString;
            
            // Splits h:mm text into hours and minutes: 8:20 gives 8 + 20 / 60, which is written as
            // 8.33.
            tokens = timeString.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            // An empty or all-colon string leaves no tokens and is read as 0 hours.
            d = tokens.Length > 0 ? Convert.ToDouble(tokens[0], XmlParameter.NumberFormat) : 0;
            // The hour part is held to 0..24 before minutes are added, so 24:30 still gives 24.50
            // and -1:30 gives 0.50.
            d = Math.Max(Math.Min(d, 24.0),0.0);
            if(tokens.Length>1)
            {
                // Minutes become a fraction of an hour.
                d = d + Convert.ToDouble(tokens[1], XmlParameter.NumberFormat) / 60;
            }
            // F2 keeps two decimals and uses the number format's separator.
            return string.Format(XmlParameter.NumberFormat, "{0,1:F2}", d);
        }

        //---------------------------------------------------------------------
        public static string ToTimeString(string doubleHour)
        {
            // Hack time zone -120
            if (doubleHour.IndexOf("op") >= 0 | doubleHour.IndexOf("on") >= 0) return doubleHour;
            
            // Whole hours are the floor of the value, and the fraction gives the minutes.
            Double val = Math.Floor(double.Parse(doubleHour, XmlParameter.NumberFormat));
            // Rounded, since the hours are stored with two decimals: 8.33 gives 08:20.
            Double mins = Math.Round((double.Parse(doubleHour, XmlParameter.NumberFormat) - val) * 60);
            // Both parts are padded to two digits, so 8.5 becomes 08:30.
            return string.Format(XmlParameter.NumberFormat, "{0,2:d2}:{1,2:d2}", (int)val, (int)mins);

        }

        public static string CorrectDecimalSeparator(string str)
        {
            if (XmlParameter.NumberFormat.NumberDecimalSeparator == ".")
            {
                return str.Replace(',', '.');
            }
            return str;

        }

        /// <summary>
        /// Predicate for List.FindIndex. It takes only the candidate string, so it compares against
        /// the static helpToFind, which CreateHelp sets before each search.
        /// </summary>
        private static bool findHelp(string s)
        {
            if (s == helpToFind) return true;
            return false;
        }


        /// <summary>
        /// Reads help.xml from the current working directory; its root holds parameter entries,
        /// each with a name and a value. Every parameter that has a control gets, as its tooltip,
        /// the value of the first entry whose name equals its own, or No help available. Without
        /// the file, only a warning box is shown.
        /// </summary>
        public void CreateHelp(ToolTip tooltip)
        {
            string fileName = "help.xml";
            XmlNode node = null;

            if (File.Exists(fileName))
            {
                XmlDocument helpDoc = new XmlDocument();
                // With no XmlResolver, external resources such as a DTD are not fetched while
                // loading.
                helpDoc.XmlResolver = null;
                helpDoc.Load(fileName);
                node = helpDoc.DocumentElement;

                XmlNodeList helpNodes = node.SelectNodes("parameter");
                List<string> helpString = new List<string>(helpNodes.Count);

                for (int i = 0; i < helpNodes.Count; i++)
                {
                    // Names are kept in document order, so an index into helpString is also an
                    // index into helpNodes.
                    helpString.Add(helpNodes[i].SelectSingleNode("name").InnerText);
                }

                for (int i = 0; i < parameters.Count; i++)
                {
                    // Parameters without a control, such as a DateParameter made with its
                    // three-argument constructor, get no tooltip.
                    if (parameters[i].control != null)
                    {
                        helpToFind = parameters[i].Name;
                        int j = helpString.FindIndex(new Predicate<string>(findHelp));
                        if (j < 0)
                        {
                            tooltip.SetToolTip(parameters[i].control, "No help available");
                        }
                        else
                        {
                            tooltip.SetToolTip(parameters[i].control, helpNodes[j].SelectSingleNode("value").InnerText);
                        }

                    }
                }
            }
            else
            {
                MessageBox.Show("Cannot find " + fileName, "File not found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
