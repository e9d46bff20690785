using System;
using System.Xml;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ElreNia
{
    /// <summary>Simple XML based parameter acces. Defined parameters are added to a global list for 
    /// easy documentation. Also a override command line is supported.</summary>
    public class XmlParameter
    {
        object @file;
        string xpath;
        protected string name;
        string unit = "";
        string help = "";
        string filename = "";
        protected string value;

        /// <summary>
        /// A clone, so changing separators here never alters the culture itself.
        /// </summary>
        public static NumberFormatInfo NumberFormat = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
        
        static object overruleFile = null;
        XmlNode rootNode;
        protected XmlNode parNode;
        static List<XmlParameter> registered = new List<XmlParameter>();

        /// <summary>Parameter name</summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>Number format used while reading/writing doubles/integers. Is that of the current culture,
        /// but may be changed if a constant format is required</summary>
        public static void SetCultureIndependent() // Is statisch
        {
            // Changes the shared static format, so every parameter read or written afterwards uses
            // '.' for decimals.
            NumberFormat.NumberDecimalSeparator = ".";
            NumberFormat.NumberGroupSeparator = ",";
        }
        /// <summary>Overrule parameter source xml filename with that in this property. A file name, xml document or
        /// xml element may be given.</summary>
        public static object OverruleFile
        {
            set { overruleFile = value; }
        }
        /// <summary>Create a parameter from an xml source (xmldocument, xmlelement or filename) and an xpath and
        /// a parameter name. The parameter must exist.
        /// <para><b>Example</b></para>
        /// <para>XmlParameter p = new XmlParameter("pars.xml", "groups/common", "offset");</para></summary>
        public XmlParameter(object file, string xpath, string name)
        {
            Process(file, xpath, name, true);
            // A required parameter must also have a value child; the true flag asks GetNode to
            // insist on it.
            value = Xml.GetNodeValue(Xml.GetNode(parNode, "value", true));
            overruleCmdLine();
        }
        /// <summary>Create a parameter from an xml source (xmldocument, xmlelement or filename) and an xpath and
        /// a parameter name. The parameter may exist. If it does not exist the default value is uded</summary>
        public XmlParameter(object file, string xpath, string name, object defaultValue)
            : this(file, xpath, name, defaultValue, "")
        {
        }
        /// <summary>Create a parameter from an xml source (xmldocument, xmlelement or filename) and an xpath and
        /// a parameter name. The parameter may exist. If it does not exist the default value is uded</summary>
        public XmlParameter(object file, string xpath, string name, object defaultValue, string unit)
            : this(file, xpath, name, defaultValue, unit, "")
        {
        }
        /// <summary>Create a parameter from an xml source (xmldocument, xmlelement or filename) and an xpath and
        /// a parameter name. The parameter may exist. If it does not exist the default value is uded</summary>
        public XmlParameter(object file, string xpath, string name, object defaultValue, string unit, string help)
        {
            Process(file, xpath, name, false);
            if (parNode != null)
            {
                value = Xml.GetNodeValue(Xml.GetNode(parNode, "value"));
            }
            else
            {
                // The default is stored as text in the shared number format, so later As... reads
                // parse it the same way as file values.
                value = Convert.ToString(defaultValue, NumberFormat);
                if (Xml.ShowMessages)
                    Console.WriteLine("Defaultvalue used ({0})", defaultValue);
                if (Xml.MessagesStream != null)
                    Xml.MessagesStream.WriteLine("Defaultvalue used ({0})", defaultValue);
            }
            
            // A unit given here overrules the one read from the xml; without one that is kept.
            if (unit.Length > 0)
                this.unit = unit;
            // Process has already filled help from the xml (or "?"), so the argument only applies
            // when the parameter was not found.
            if (this.help.Length == 0)
                this.help = help;
            overruleCmdLine();
        }

        protected void Process(object file, string xpath, string name, bool mustExist)
        {
            this.@file = file;
            this.xpath = xpath;
            this.name = name;
            if (xpath.Length > 0 & !xpath.EndsWith("/"))
                xpath += "/";
            // The lookup path is always "<xpath>/parameter[name='<name>']"; for xpath
            // "groups/common" and name "offset" this gives
            // "groups/common/parameter[name='offset']". A name holding a quote breaks the
            // expression.
            xpath = string.Format("{0}parameter[name='{1}']", xpath, name);
            parNode = null;
            if (file == null)
                return;
            // The overrule source is searched first and never with mustExist, so a parameter
            // absent there falls back to the normal source below.
            if (overruleFile != null)
            {
                bool show = Xml.ShowMessages;
                // Messages are muted while probing the overrule source, since a miss there is
                // expected; the previous setting is restored afterwards.
                Xml.ShowMessages = false;
                if (!(overruleFile is XmlNode))
                {
                    filename = overruleFile as string;
                    XmlDocument doc = new XmlDocument();
                    // A null resolver stops the loaded document from fetching external DTDs or
                    // entities.
                    doc.XmlResolver = null;
                    doc.Load(filename);
                    parNode = Xml.GetNode(doc.DocumentElement, xpath, false);
                }
                else
                {
                    XmlNode node = overruleFile as XmlNode;
                    if (node.BaseURI.Length > 0)
                        filename = new Uri(node.BaseURI).LocalPath;
                    parNode = Xml.GetNode(node, xpath, false);
                }
                Xml.ShowMessages = show;
            }
            if (parNode == null)
            {
                if (!(file is XmlNode))
                {
                    filename = file as string;
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(filename);
                    parNode = Xml.GetNode(doc.DocumentElement, xpath, mustExist);
                }
                else
                {
                    rootNode = file as XmlNode;
                    if (rootNode != null)
                    {
                        if (rootNode.BaseURI.Length > 0)
                            filename = new Uri(rootNode.BaseURI).LocalPath;
                        parNode = Xml.GetNode(rootNode, xpath, mustExist);
                    }
                }
            }
            if (parNode != null)
            {
                bool show = Xml.ShowMessages;
                Xml.ShowMessages = false;
                unit = Xml.GetNodeValue(Xml.GetNode(parNode, "unit", false), "?");
                help = Xml.GetNodeValue(Xml.GetNode(parNode, "help", false), "?");
                Xml.ShowMessages = show;
            }

            // A parameter is registered once per stored xpath plus name; later instances with the
            // same key are not added, so the first one stays in the list.
            findPredicateName = this.xpath + name;
            if (registered.Find(findPredicate) == null)
                registered.Add(this);
        }
        string findPredicateName;
        protected bool findPredicate(XmlParameter p)
        {
            string pn = p.xpath + p.name;
            if (pn.Equals(findPredicateName))
                return true;
            return false;
        }

        /// <summary>Value as real number</summary>
        public double AsDouble
        {
            get { return Convert.ToDouble(value, NumberFormat); }
            set { this.value = Convert.ToString(value, NumberFormat); }
        }
        /// <summary>Value as integer number</summary>
        public int AsInt
        {
            // The text is read as a double and truncated toward zero, so "3.9" gives 3 and "-3.9"
            // gives -3.
            get { return (int)AsDouble; }
            set { this.value = Convert.ToString(value, NumberFormat); }
        }
        /// <summary>Value as string</summary>
        public string AsString
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }
        /// <summary>Value as boolean, anyting starting with any off 'JjYyTt1' is considered as true, others are false</summary>
        public bool AsBool
        {
            get
            {
                string trueChars = "JjYyTt1"; // Ja,Yes,True
                char[] tc = trueChars.ToCharArray();
                // True when the first character is one of them, so "Yes", "Ja1" and "Tt" are true.
                if (value.IndexOfAny(tc) == 0)
                    return true;
                return false;
            }
            set { this.value = Convert.ToString(value, NumberFormat); }
        }
        /// <summary>Value as separate substrings, each being a string</summary>
        public string[] AsStringArray
        {
            get
            {
                try
                {
                    char[] sep = new char[] { ';' };
                    string[] sa = value.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < sa.Length; i++)
                        sa[i] = sa[i].Trim();
                    return sa;
                }
                catch
                {
                    throw new Exception(string.Format("Parameter {0} cannot be converted to a string list", name));
                }
            }
            set
            {
                // Each item gets a trailing ';', so {"a","b"} becomes "a;b;"; the reader drops the
                // empty last entry.
                this.value = "";
                for (int i = 0; i < value.Length; i++)
                    this.value += value[i] + ";";
            }
        }
        /// <summary>Value as separate substrings, each being a boolean ("True" or "False")</summary>
        public bool[] AsBoolArray
        {
            get
            {
                try
                {
                    char[] sep = new char[] { ' ', ';', '\t' };
                    string[] ds = value.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                    List<bool> list = new List<bool>();
                    foreach (string s in ds)
                        list.Add(Convert.ToBoolean(s));
                    return list.ToArray();
                }
                catch
                {
                    throw new Exception(string.Format("Parameter {0} cannot be converted to a boolean list", name));
                }
            }
        }
        /// <summary>Value as separate substrings, each being a real number</summary>
        public List<double> AsDoubleList
        {
            get
            {
                try
                {
                    char[] sep = new char[] { ' ', ';', '\t' };
                    string[] ds = value.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                    List<double> list = new List<double>();
                    foreach (string s in ds)
                        list.Add(Convert.ToDouble(s, NumberFormat));
                    return list;
                }
                catch
                {
                    throw new Exception(string.Format("Parameter {0} cannot be converted to a double list", name));
                }
            }
        }
        /// <summary>Value as separate substrings, each being an integer</summary>
        public List<int> AsIntList
        {
            get
            {
                try
                {
                    char[] sep = new char[] { ' ', ';', '\t' };
                    string[] ds = value.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                    List<int> list = new List<int>();
                    foreach (string s in ds)
                        list.Add(Convert.ToInt32(s));
                    return list;
                }
                catch
                {
                    throw new Exception(string.Format("Parameter {0} cannot be converted to ann integer list", name));
                }
            }
            set
            {
                // Items are written space separated with a trailing space, e.g. {1,2} gives "1 2
                // ", which the reader splits back.
                this.value = "";
                for (int i = 0; i < value.Count; i++)
                    this.value += Convert.ToString(value[i]) + " ";
            }
        }
        /// <summary>Value as an array of reals, each being a real number</summary>
        public double[] AsDoubleArray
        {
            get
            {
                return AsDoubleList.ToArray();
            }
        }
        /// <summary>Value as an array of integers, each being an integer</summary>
        public int[] AsIntArray
        {
            get
            {
                return AsIntList.ToArray();
            }
        }
        /// <summary>Value as matrix of reals. Format for this value: "56.3 53.8; 57.6 54.9"</summary>
        public double[,] AsDoubleMatrix
        {
            get
            {
                double[,] matrix = null;
                // Rows are split on ';' and columns on space, comma or tab; "56.3 53.8; 57.6 54.9"
                // gives a 2x2 matrix. The column count comes from the first row only.
                string[] rowstr = value.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < rowstr.Length; i++)
                {
                    string[] colstr = rowstr[i].Split(new char[]{' ', ',', '\t'}, StringSplitOptions.RemoveEmptyEntries);
                    if (matrix == null)
                        matrix = new double[rowstr.Length, colstr.Length];
                    for (int j = 0; j < colstr.Length; j++)
                        matrix[i, j] = Convert.ToDouble(colstr[j], NumberFormat);
                }
                return matrix;
            }
            set
            {
                string s = "";
                // Writes " 56.3 53.8; 57.6 54.9;" style text, each value led by a space and each
                // row closed by ';'.
                for (int i = value.GetLowerBound(0); i <= value.GetUpperBound(0); i++)
                {
                    for (int j = value.GetLowerBound(1); j <= value.GetUpperBound(1); j++)
                        s += " " + Convert.ToString(value[i, j], NumberFormat);
                    s += ";";
                }
                this.value = s;
            }
        }

        /* Some parameters are lists of x-y pairs with x and y reals which force 
         * a function defined by these points. (Sofar) the function is piecewice
         * linear. Example: "0.0 38; 2.5 35; 5.1 33; 10.9 29"
         */
        Matrix table = null;
        /// <summary>A simple table mapping takes two reals separated by a space. For
        /// example: "0 1; 10 8; 20 12"</summary>
        public double GetValue(double x)
        {
            // The table is parsed once and cached; later changes to the value do not reset it.
            if (table == null)
            {
                try
                {
                    char[] sep = new char[] { ';' };
                    char[] sep2 = new char[] { ' ', ',' };
                    string[] pairStr = value.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < pairStr.Length; i++)
                    {
                        string[] pair = pairStr[i].Split(sep2, StringSplitOptions.RemoveEmptyEntries);
                        if (i == 0)
                            table = new Matrix(pairStr.Length, pair.Length, name);
                        for (int j = 0; j < pair.Length; j++)
                            table[i, j] = Convert.ToDouble(pair[j], NumberFormat);
                    }
                }
                catch
                {
                    throw new Exception(string.Format("Parameter {0}->{1} has incorrect table format", xpath, name));
                }
            }
            return table.Table1(x);
        }
        /// <summary>The root node in which the parameter is found, null when the Xml document is a textfile</summary>
        public XmlNode RootNode
        {
            get { return rootNode; }
        }
        /// <summary>True if the parameter is found</summary>
        public bool Found
        {
            get { return !(parNode == null); }
        }
        /// <summary>Get/set the inner text of the internal xml (parameter/value)</summary>
        public string InnerText
        {
            get { return parNode.InnerText; }
            set { parNode.InnerText = value; }
        }
        /// <summary>Xml location</summary>
        public string Xpath
        {
            get { return xpath; }
        }

        /// <summary>Write the value to an Xml node. Another way of saying this is writing the parameter value to an xml file</summary>
        public virtual void WriteXml()
        {
            // Only xml node sources can be written back; file name sources are left untouched.
            if (!(@file is XmlNode))
                return;
            XmlDocument doc = rootNode as XmlDocument ?? rootNode.OwnerDocument;
            if (doc.DocumentElement == null)
            {   // Document is empty, create initial sub-node
                doc.AppendChild(doc.CreateNode(XmlNodeType.XmlDeclaration, "", ""));
                doc.AppendChild(doc.CreateElement("root"));
            }
            if (parNode == null)
            {   // Doesn't exist, create missing parts
                char[] sep = new char[] { '/' };
                string[] xpathItems = xpath.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                // Walking starts at the document element, so the first xpath step is looked up
                // below it, not matched against it.
                parNode = doc.DocumentElement; // Any node type is covered by this, whether node is document node -> Document element!
                for (int i = 0; i < xpathItems.Length; i++)
                {
                    XmlNode sub = parNode.SelectSingleNode(xpathItems[i]);
                    if (sub == null)
                        parNode = parNode.AppendChild(doc.CreateElement(xpathItems[i]));
                    else
                        parNode = sub;
                }
                // A new parameter element with name and value children is appended at the end of
                // the walked path.
                parNode = parNode.AppendChild(doc.CreateElement("parameter"));
                XmlNode nameNode = parNode.AppendChild(doc.CreateElement("name"));
                nameNode.InnerText = name;
                parNode.AppendChild(doc.CreateElement("value"));
            }
            // Unit and help children are created when absent so the parameter always ends up with
            // value, unit and help.
            parNode.SelectSingleNode("value").InnerText = value;
            if (parNode.SelectSingleNode("unit") == null)
            {
                parNode.AppendChild(doc.CreateElement("unit"));
            }
            if (parNode.SelectSingleNode("help") == null)
            {
                parNode.AppendChild(doc.CreateElement("help"));
            }
            parNode.SelectSingleNode("unit").InnerText = unit;
            parNode.SelectSingleNode("help").InnerText = help;
        }

        public string Unit
        {
            get { return unit; }
        }

        public string Help
        {
            get { return help; }
        }
        /// <summary>Remove all registered parameters from the list, this is necessary when the source is changed as
        /// the next <see cref="GenerateXmlFile"/> just keeps all parameters in the registered list. Remove
        /// the registered list.</summary>
        public static void ClearRegistered()
        {
            registered.Clear();
        }
        /// <summary>Write all parameters to a new Xml file. If there already is a file with the same name, it
        /// is overwritten. Only the parameters added to the 'registered' list are written</summary>
        /// <param name="file">Document or node in which parameters reside, usually the general data source node</param>
        /// <param name="resultXmlFile">File to write the result to</param>
        public static void GenerateXmlFile(object file, string resultXmlFile)
        {
            // Only parameters whose root node belongs to the same document as the given source are
            // written; those read from a file name or the overrule source have no root node.
            if (!(file is XmlNode))
                throw new Exception("WriteRegistered() not implemented for textfiles yet");
            XmlDocument doc = Xml.CreateDocument("root", resultXmlFile);
            XmlDocument origdoc = (file as XmlNode).OwnerDocument; // Document of source (and possibly destination)

            for (int i = 0; i < registered.Count; i++)
            {
                if (registered[i].RootNode != null && registered[i].RootNode.OwnerDocument == origdoc)
                {
                    // Each matching parameter is redirected to the new document and its node
                    // cleared, so WriteXml rebuilds it there; afterwards these instances point at
                    // the new document.
                    registered[i].rootNode = doc.DocumentElement;
                    registered[i].parNode = null;
                    registered[i].WriteXml();
                }
            }
            doc.Save(resultXmlFile);
        }

        public static void List(object file, string filename)
        {
            if (!(file is XmlNode))
                throw new Exception("WriteRegistered() not implemented for textfiles yet");
            XmlDocument doc = (file as XmlNode).OwnerDocument;
            List<string> names = new List<string>();
            for (int i = 0; i < registered.Count; i++)
            {
                if (registered[i].RootNode != null && registered[i].RootNode.OwnerDocument == doc)
                {
                    names.Add(string.Format("{0}/{1}", registered[i].Xpath, registered[i].Name));
                }
            }
            // Names are sorted alphabetically as "xpath/name".
            names.Sort();
            using (StreamWriter w = new StreamWriter(filename))
            {
                for (int i = 0; i < names.Count; i++)
                    w.WriteLine(names[i]);
            }
        }


        /* Optionally a command line can be used to overrule parameters. This command line
         * must be set by the main program using the static method CmdLine()
         */
        static List<string[]> cmdlineParameters = new List<string[]>();

        /// <summary>Set the list of paramaters that can overrule parameters. The list must have the following format:
        /// xpath/name=value; xpath/name=value</summary>
        /// <param name="paramstr"></param>
        public static void CmdLine(string paramstr)
        {
            // Entries are split on ';' and then on '='; an entry without '=' sets nothing and is
            // skipped.
            string[] allpar = paramstr.Split(new char[] { ';' });
            foreach (string sa in allpar)
            {
                string[] par = sa.Split(new char[] { '=' });
                for (int i = 0; i < par.Length; i++)
                    par[i] = par[i].Trim();
                if (par.Length > 1)
                    cmdlineParameters.Add(par);
            }
        }
        void overruleCmdLine()
        {
            if (cmdlineParameters.Count > 0)
            {
                string fullpath = xpath;
                // The command line key is "xpath/name", or just the name when xpath is empty,
                // compared without case.
                if (fullpath.Length > 0)
                    fullpath += "/";
                fullpath += name;
                for (int i = 0; i < cmdlineParameters.Count; i++)
                {
                    if (string.Equals(fullpath, cmdlineParameters[i][0], StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The first matching entry wins and later duplicates are ignored.
                        value = cmdlineParameters[i][1];
                        Console.WriteLine("Parameter '{0}={1}' overruled from commandline", cmdlineParameters[i][0], cmdlineParameters[i][1]);
                        return;
                    }
                }
            }
        }
    }
}
