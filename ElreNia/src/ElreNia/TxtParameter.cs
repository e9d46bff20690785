/*
 * Reads one named setting from a "name = value" text file and holds it as a typed value. Each
 * subclass constructor calls find straight away, so the value is fixed once the object exists. The
 * base find reads lines in order and stores the trimmed text of the first match. Subclasses
 * convert that text; if no line matches, they keep the given default and print a console notice. A
 * conversion failure throws out of the constructor.
 */
using System;
using System.IO;

namespace ElreNia {
    /// <summary>
    /// Reads "name = value" lines, matching names case-insensitively; lines starting with ! or *
    /// are comments.
    /// </summary>
    public abstract class TxtParameter {
        protected string name;
        protected string strValue;
        private string filename;

        public TxtParameter(string _filename, string _name) {
            filename = _filename;
            name = _name;
        }
        /// <summary>
        /// Opens the file anew on each call, and a missing file throws. strValue changes only when
        /// a match is found.
        /// </summary>
        public bool find() {
            StreamReader reader = new StreamReader(filename);
            string line;
            while ((line = reader.ReadLine()) != null) {
                // A line counts as a comment only when ! or * is its very first character; a line
                // with leading spaces before ! is still scanned.
                if (line.Contains("=") && !(line.IndexOf('!') == 0 | line.IndexOf('*') == 0)) {
                    char[] delimiters = { '=', '!' };
                    // Splitting on ! too drops a trailing "! comment" after the value.
                    string[] words = line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                    // Empty pieces are dropped, so "name =" leaves one word and is skipped, and
                    // the search goes on. A value with its own "=" is cut there: "x = a=b" gives
                    // "a". The true argument makes the name match ignore case.
                    if (words.Length >= 2 && string.Compare(words[0].Trim(), name, true) == 0) {
                        strValue = words[1].Trim();
                        reader.Close();
                        return true;
                    }
                }
            }
            reader.Close();
            return false;
        }
    }

    public class TxtDoubleParameter : TxtParameter {
        double value;
        public TxtDoubleParameter(string _filename, string _name, double _default)
            : base(_filename, _name) {
            find(_default);
        }

        private void find(double _default) {
            if (find()) {
                // Read with "." as decimal separator, whatever the culture.
                value = Convert.ToDouble(strValue, System.Globalization.CultureInfo.InvariantCulture);
            } else {
                value = _default;
                Console.WriteLine("Parameter " + name + " not found. Defaultvalue used ({0})", value);
            }
        }

        public double Value {
            get { return value; }
        }
    }

    public class TxtIntParameter : TxtParameter {
        int value;
        public TxtIntParameter(string _filename, string _name, int _default)
            : base(_filename, _name) {
            find(_default);
        }

        private void find(int _default) {
            if (find()) {
                // Text such as "1.5" is not an integer and throws here.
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

    public class TxtBoolParameter : TxtParameter {
        bool value;
        public TxtBoolParameter(string _filename, string _name, bool _default)
            : base(_filename, _name) {
            find(_default);
        }

        private void find(bool _default) {
            if (find()) {
                string str = strValue;
                // The replacements are case-sensitive, so only lowercase yes and no are mapped.
                // Convert.ToBoolean itself accepts true and false in any case.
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

    public class TxtStringParameter : TxtParameter {
        string value;
        public TxtStringParameter(string _filename, string _name, string _default)
            : base(_filename, _name) {
            find(_default);
        }

        private void find(string _default) {
            if (find()) {
                // The text is kept exactly as trimmed, with no conversion.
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

}
