/*
 * Reads named settings from a text file of "name: value" lines. Each typed subclass passes the
 * name and file to the base constructor and then calls its own find with a default. That find
 * calls the base find, which scans the file and leaves the raw text in strValue; the subclass
 * converts the text to its type. When the name is absent, the default is used and a message is
 * printed. Every parameter opens and rereads the file on its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

namespace ElreNia {
    public abstract class Parameter {
        protected string name;
        protected string strValue;
        private string filename;
        /// <summary>
        /// A copy of the installed UI culture's number format with "." as the decimal separator, so
        /// "1.5" parses the same on any machine locale.
        /// </summary>
        protected NumberFormatInfo useDecimalPoint;

        public Parameter(string _name, string _filename) {
            name = _name;
            filename = _filename;
            CultureInfo info = CultureInfo.InstalledUICulture;
            useDecimalPoint = (NumberFormatInfo)info.NumberFormat.Clone();
            useDecimalPoint.NumberDecimalSeparator = ".";
        }
        /// <summary>
        /// The first line whose text before the first colon, trimmed, equals name exactly wins, and
        /// later duplicates are ignored. Lines without a colon are skipped. Returns false when no
        /// line matches, and the StreamReader throws if the file does not exist.
        /// </summary>
        public bool find() {
            using (StreamReader reader = new StreamReader(filename)) {
                string line;
                while ((line = reader.ReadLine()) != null) {
                    if (line.Contains(":")) {
                        char[] delimiters = {':'};
                        // Splits at the first colon only, so the value keeps any colons of its
                        // own (as in "C:\data") and is empty when nothing follows the colon.
                        string[] words = line.Split(delimiters, 2);
                        if (words[0].Trim() == name) {
                            strValue = words[1].Trim();
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }

    public class DoubleParameter : Parameter {
        double value;
        public DoubleParameter(string _name, double _default, string _filename)
            : base(_name, _filename) {
            find(_default);
        }

        private void find(double _default) {
            if (find()) {
                // Throws a FormatException when the text is not a number in this format.
                value = Double.Parse(strValue, useDecimalPoint);
            } else {
                value = _default;
                Console.WriteLine("Parameter " + name + " not found. Defaultvalue used ({0})", value);
            }
        }

        public double Value {
            get { return value; }
        }
    }

    public class IntParameter : Parameter {
        int value;
        public IntParameter(string _name, int _default, string _filename)
            : base(_name, _filename) {
            find(_default);
        }

        private void find(int _default) {
            if (find()) {
                // Uses Convert.ToInt32 without useDecimalPoint, so "3.0" or an empty value throws
                // instead of parsing.
                value = Convert.ToInt32(strValue);
            } else {
                value = _default;
                Console.WriteLine("Parameter " + name + " not found. Defaultvalue used ({0})", value);
            }
        }

        public int Value {
            get { return value; }
        }

    }

    public class BoolParameter : Parameter {
        bool value;
        public BoolParameter(string _name, bool _default, string _filename)
            : base(_name, _filename) {
            find(_default);
        }

        private void find(bool _default) {
            if (find()) {
                string str = strValue;
                // The replacements turn "yes" and "no" into the words Convert.ToBoolean accepts.
                // Any other text that is not "true" or "false" in some casing throws.
                str = str.Replace("yes", "True");
                str = str.Replace("no", "False");
                value = Convert.ToBoolean(str);
            } else {
                value = _default;
                Console.WriteLine("Parameter " + name + " not found. Defaultvalue used ({0})", value);
            }
        }

        public bool Value {
            get { return value; }
        }
    }

    public class StringParameter : Parameter {
        string value;
        public StringParameter(string _name, string _default, string _filename)
            : base(_name, _filename) {
            find(_default);
        }

        private void find(string _default) {
            if (find()) {
                value = strValue;
            } else {
                value = _default;
                Console.WriteLine("Parameter " + name + " not found. Defaultvalue used ({0})", value);
            }
        }

        public string Value {
            get { return value; }
        }

    }
    public class DoubleArrayParameter : Parameter {
        double[] values;
        public DoubleArrayParameter(string _name, string _default, string _filename)
            : base(_name, _filename) {
            find(_default);
        }

        private void find(string _default) {
            if (find()) {
                parse(strValue);
            } else {
                // The default is a string in the same separated format, so it goes through parse
                // as well. An empty default gives an empty array.
                parse(_default);
                Console.WriteLine("Parameter " + name + " not found. Defaultvalue used ({0})", _default);
            }
        }

        private void parse(string str) {
            char[] delimiters = { ' ', '\t' };
            // Values are space or tab separated and parsed with useDecimalPoint, like the other
            // parameters.
            string[] words = str.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            List<double> lst = new List<double>();
            foreach (string word in words) {
                lst.Add(Convert.ToDouble(word, useDecimalPoint));
            }
            values = new double[lst.Count];
            lst.CopyTo(values);
        }

        public double[] Values {
            get { return values; }
        }
    }
}
