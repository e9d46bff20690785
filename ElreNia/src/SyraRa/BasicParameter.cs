/*
 * Binds named parameters in an XML settings document to WinForms controls and copies values
 * between the two. The abstract base holds the document root, the xpath and the name. Subclasses
 * for a text box, check box, combo box, list box and data-grid cell each wrap one XmlParameter in
 * xmlPar. The usual order is: set Document, then ReadXml to build xmlPar (falling back to a
 * default), ShowControl to push the value into the control, ReadControl to pull edits back, and
 * WriteXml to store them. xmlPar is null until ReadXml runs, so Value, Help, Found, IsEqual and
 * the As... accessors need ReadXml first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;               // for XmlDocument

using ElreNia;


namespace SyraRa
{
  /// <summary> One basic parameter</summary>
  public abstract class BasicParameter
  {
    /// <summary>
    /// Set through Document and passed to every XmlParameter in ReadXml, so it must be assigned
    /// before ReadXml is called.
    /// </summary>
    public XmlNode root;
    protected string xpath;
    protected string name;                // name of parameter
    protected string guiName;             // name with xpath-/.. but without slash in names containg slash
    protected XmlParameter xmlPar;         // xml parameter
    
    /// <summary>
    /// Chooses how ShowControl and ReadControl convert text; the two-argument constructor sets
    /// Format.None.
    /// </summary>
    public Format format;

    /// <summary>
    /// Left null by the constructors that take no control; ShowControl and ReadControl then do
    /// nothing and report success.
    /// </summary>
    public Control control;          // control to display or input the parameter value
    
    /// <remarks> sets xmlPar</remarks>
    public abstract void ReadXml();

    /// <remarks> writes xml to file</remarks>
    public abstract void WriteXml();

    /// <summary> shows current xml parameter in control </summary>
    public abstract void ShowControl();

    /// <returns> xmlpar with current value of control</returns>
    public abstract bool ReadControl();


    /// <param name="xpath"> xpath of the parameter in xml file </param>
    /// <param name="name"> name of the parameter part in the xml file</param>
    /// <param name="format"> Time, Date or other. </param>
    public BasicParameter(string xpath, string name, Format format)
    {
      this.xpath = xpath;
      this.name = name;
      this.format = format;
    }
    public BasicParameter(string xpath, string name)
    {
      this.xpath = xpath;
      this.name = name;
      this.format = Format.None;
    }

    /// <summary> Set base for read and write xml </summary>
    public XmlDocument Document
    {
      // Only the document element is kept, and all xpaths are resolved from it.
      set { root = value.DocumentElement; }
    }

    /// <summary>
    /// Normalises a number string only when the shared number format uses '.': "3,5" becomes "3.5".
    /// With any other separator the text is returned unchanged.
    /// </summary>
    public string ToDoubleString(string str)
    {
      if (XmlParameter.NumberFormat.NumberDecimalSeparator == ".")
      {
        return str.Replace(',', '.');
      }
      else
      {
        return str;
      }
    }

    /// <param name="p"> compare this with given parameter </param>
    /// <returns> if inner text is equal</returns>
    public bool IsEqual(BasicParameter p)
    {
      // Compares the stored text only, so both parameters must have been read with ReadXml
      // beforehand.
      return xmlPar.InnerText == p.xmlPar.InnerText;
    }

    /// <returns> true if parameter is found in xml file</returns>
    public bool Found { get { return xmlPar.Found; } }

    /// <param name="parfile"> parfile </param>
    /// <remarks> writes one line with the parameter in parfile </remarks>
    public virtual void WriteParfile(StreamWriter parfile) { }
    /// <summary>
    /// The base writes nothing; each subclass shown here overrides it with a padded "path: value"
    /// line.
    /// </summary>
    public virtual void WriteTxtfile(StreamWriter txtfile) { }

    public string Xpath { get { return xpath; } }
    public string Name { get { return name; } }
    public string GuiName { get { return guiName; } }
    /// <summary>
    /// Joins xpath and name with one slash: xpath "a/b" and name "c" give "a/b/c".
    /// </summary>
    public string FullName { get { return xpath + "/" + name; } }
    public string Value { get { return xmlPar.AsString;}}
    public string Help { get { return xmlPar.Help;}}
  }     // end of BasicParameter


  // == TextBoxParameter ===============================================================================


  public class TextBoxParameter : BasicParameter
  {
    /// <summary>
    /// Handed to XmlParameter on each ReadXml and used when the file does not contain the
    /// parameter.
    /// </summary>
    private object defaultvalue;
    TextBox textBox;

    /// <param name="control"> textbox for input or output of parameter value </param>
    public TextBoxParameter(string xpath, string name, object defaultvalue, TextBox control, 
                            string guiName, Format format) : base(xpath, name, format)
    {
      this.defaultvalue = defaultvalue;
      this.textBox = control;
      this.control = control;
      this.guiName = guiName;
    }
    /// <summary>
    /// Without a control, guiName is empty and format is None, so the parameter is reachable only
    /// through the As... accessors and the writers.
    /// </summary>
    public TextBoxParameter(string xpath, string name, object defaultvalue) : base(xpath, name)
    {
      this.defaultvalue = defaultvalue;
      this.textBox = null;
      this.control = null;
      this.guiName = "";
    }
    public override void ReadXml()
    {
      // Each call builds a fresh XmlParameter, so values set on the previous one and not yet
      // written with WriteXml are dropped.
      xmlPar = new XmlParameter(root, xpath, name, defaultvalue);
    }
    public override void WriteXml()
    {
      xmlPar.WriteXml();
    }
    public override void ShowControl()
    {
      if (textBox == null)
      {
        return;
      }

      switch (format)
      {
        case Format.Time:
          textBox.Text = Parameters.ToTimeString(xmlPar.AsString);
          break;

        default:
          textBox.Text = xmlPar.AsString;
          break;
      }
    }
    public override bool ReadControl()
    {
      if (textBox == null)
      {
        // No control means nothing to read, which counts as success so callers can loop over all
        // parameters.
        return true;
      }

      switch (format)
      {
        case Format.Double:
          // The typed number passes through CorrectDecimalSeparator so that the stored form does
          // not depend on which separator the user typed.
          xmlPar.AsString = Parameters.CorrectDecimalSeparator(textBox.Text);
          break;
        case Format.Time:
          xmlPar.AsString = Parameters.ToDoubleHour(textBox.Text);
          break;
        case Format.Date:
          // A date needs at least 5 characters including "-" and must have the form "dd-MM" that
          // AsDayOfYear reads; on failure the stored value stays unchanged.
          if (textBox.Text.Length < 5)
          {
            return false;
          }
          if (!textBox.Text.Contains("-"))
          {
            return false;
          }
          try
          {
            // The parse only checks the text and its result is discarded; ParseExact with a null
            // provider uses the current culture.
            DateTime.ParseExact(textBox.Text, "dd-MM", null);
          }
          catch
          {
            return false;
          }
          // The text is stored exactly as typed, not in a reformatted form.
          xmlPar.AsString = textBox.Text;
          break;

        default:
          xmlPar.AsString = textBox.Text;
          break;
      }
      return true;
    }
    public override void WriteParfile(StreamWriter parfile)
    {
      // Writes one "name: value" line, for example "speed: 3.5".
      parfile.WriteLine("{0}: {1}", name, xmlPar.AsString);
    }
    public override void WriteTxtfile(StreamWriter txtfile)
    {
      // The key xpath + "/" + guiName is left-aligned and padded to 50 characters so that the
      // values form a column.
      txtfile.WriteLine("{0,-50}: {1}", xpath + "/" + guiName, xmlPar.AsString);
    }

    public string AsString
    {
      get { return xmlPar.AsString; }
      set { xmlPar.AsString = value; }
    }
    public double AsDouble
    {
      get { return xmlPar.AsDouble; }
      set { xmlPar.AsDouble = value; }
    }
    public int AsInt
    {
      get { return xmlPar.AsInt; }
      set { xmlPar.AsInt = value; }
    }
    public bool AsBool
    {
      get { return xmlPar.AsBool; }
      set { xmlPar.AsBool = value; }
    }
    public int AsDayOfYear
    {
      get { 
        // Throws FormatException if the stored text is not dd-MM; for example, "15-01" gives day
        // 15.
        DateTime dt = DateTime.ParseExact(xmlPar.AsString, "dd-MM", null);
        return dt.DayOfYear;
      }
    }
    /// <returns> true if the text in the control represents an double or a date</returns>
    public bool Validate()
    {
      // Any exception counts as invalid. That includes a failed double conversion and a null text
      // box when the format is Double or Date. Other formats skip the switch and return true
      // without reading the text box.
      try
      {
        switch (format)
        {
          case Format.Double:
            // Parsed with XmlParameter.NumberFormat, so the text must use that format's separator;
            // the value itself is discarded.
            Convert.ToDouble(textBox.Text, XmlParameter.NumberFormat);
            break;
          case Format.Date:
            // Same checks as the Date branch of ReadControl, but nothing is stored.
            if (textBox.Text.Length < 5)
            {
              return false;
            }
            if (!textBox.Text.Contains("-"))
            {
              return false;
            }
            // try to convert as date
            try
            {
              DateTime.ParseExact(textBox.Text, "dd-MM", null);
            }
            catch
            {
              return false;
            }
            break;
        }
        return true;
      }
      catch
      {
        return false;
      }
    }

  }     // end of TextBoxParameter


  // == CheckBoxParameter ===============================================================================


  public class CheckBoxParameter : BasicParameter
  {
    /// <summary>
    /// Used by ReadXml when the file lacks the parameter; this class has no constructor without a
    /// control.
    /// </summary>
    private object defaultvalue;
    CheckBox checkBox;

    public CheckBoxParameter(string xpath, string name, object defaultvalue, CheckBox control, 
                             string guiName) : base(xpath, name)
    {
      this.defaultvalue = defaultvalue;
      this.checkBox = control;
      this.control = control;
      this.guiName = guiName;
    }
    public override void ReadXml()
    {
      xmlPar = new XmlParameter(root, xpath, name, defaultvalue);
    }
    public override void WriteXml()
    {
      xmlPar.WriteXml();
    }
    public override void ShowControl()
    {
      if (checkBox == null)
      {
        return;
      }

      // The stored value is read as a bool through xmlPar.AsBool.
      checkBox.Checked = xmlPar.AsBool;
    }
    public override bool ReadControl()
    {
      if (checkBox == null)
      {
        return true;
      }

      // Always succeeds, because a check box can only be checked or unchecked.
      xmlPar.AsBool = checkBox.Checked;
      return true;
    }
    public override void WriteParfile(StreamWriter parfile)
    {
      parfile.WriteLine("{0}: {1}", name, xmlPar.AsString);
    }
    public override void WriteTxtfile(StreamWriter txtfile)
    {
      txtfile.WriteLine("{0,-50}: {1}", xpath + "/" + guiName, xmlPar.AsString);
    }

    public bool AsBool
    {
      get { return xmlPar.AsBool; }
      set { xmlPar.AsBool = value; }
    }
    public int AsInt
    {
      // Converts the stored text through bool: "True" gives 1 and "False" gives 0. Text that
      // Convert.ToBoolean rejects, such as "1", throws FormatException.
      get { return Convert.ToInt32(Convert.ToBoolean(xmlPar.AsString)); }
    }

  }     // end of CheckBoxParameter

  //.................................................................................................
  


  // == ComboBoxParameter ===============================================================================


  public class ComboBoxParameter : BasicParameter
  {
    /// <summary>
    /// Used by ReadXml when the file lacks the parameter.
    /// </summary>
    private object defaultvalue;
    ComboBox comboBox;

    public ComboBoxParameter(string xpath, string name, object defaultvalue, ComboBox control, 
                             string guiName) : base(xpath, name)
    {
      this.defaultvalue = defaultvalue;
      this.comboBox = control;
      this.control = control;
      this.guiName = guiName;
    }
    public ComboBoxParameter(string xpath, string name, object defaultvalue) : base(xpath, name)
    {
      this.defaultvalue = defaultvalue;
      this.comboBox = null;
      this.control = null;
      this.guiName = "";
    }
    public override void ReadXml()
    {
      xmlPar = new XmlParameter(root, xpath, name, defaultvalue);
    }
    public override void WriteXml()
    {
      xmlPar.WriteXml();
    }
    public override void ShowControl()
    {
      if (comboBox == null)
      {
        return;
      }
      // Returns early on an empty list, because there is no index to select.
      if (comboBox.Items.Count == 0)
      {
        return;
      }
      // IndexOf gives -1 when the stored text is not an item, and Math.Max turns that into 0. For
      // example, a stored "fast" with items {"slow","medium"} selects "slow".
      comboBox.SelectedIndex = Math.Max(0, comboBox.Items.IndexOf(xmlPar.AsString));
    }
    public override bool ReadControl()
    {
      if (comboBox == null)
      {
        return true;
      }

      // as string yields null when nothing is selected or the item is not a string, and that null
      // is what gets stored.
      xmlPar.AsString = comboBox.SelectedItem as string;
      return true;
    }
    /// <summary>
    /// Computed from the stored value, not from the control's current selection, using the same
    /// clamp to 0 as ShowControl; the result is -1 only when there is no combo box.
    /// </summary>
    public int SelectedIndex
    {
      get
      {
        if (comboBox == null)
        {
          return -1;
        }
        return Math.Max(0, comboBox.Items.IndexOf(xmlPar.AsString));
      }
    }
    public override void WriteParfile(StreamWriter parfile)
    {
      parfile.WriteLine("{0}: {1}", name, xmlPar.AsString);
    }
    public override void WriteTxtfile(StreamWriter txtfile)
    {
      txtfile.WriteLine("{0,-50}: {1}", xpath + "/" + guiName, xmlPar.AsString);
    }

    public string AsString
    {
      get { return xmlPar.AsString; }
      set { xmlPar.AsString = value; }
    }

  }     // end of ComboBoxParameter

//.................................................................................................



  // == ListBoxParameter ===============================================================================


  public class ListBoxParameter : BasicParameter
  {
    /// <summary>
    /// Used by ReadXml when the file lacks the parameter.
    /// </summary>
    private object defaultvalue;
    ListBox listBox;

    public ListBoxParameter(string xpath, string name, object defaultvalue, ListBox control, 
                            string guiName) : base(xpath, name, Format.None)
    {
      this.defaultvalue = defaultvalue;
      this.listBox = control;
      this.control = control;
      this.guiName = guiName;
    }
    public ListBoxParameter(string xpath, string name, object defaultvalue) : base(xpath, name)
    {
      this.defaultvalue = defaultvalue;
      this.listBox = null;
      this.control = null;
      this.guiName = "";
    }
    public override void ReadXml()
    {
      xmlPar = new XmlParameter(root, xpath, name, defaultvalue);
    }
    public override void WriteXml()
    {
      xmlPar.WriteXml();
    }
    public override void ShowControl()
    {
      if (listBox == null)
      {
        return;
      }
      // Clearing first keeps repeated ShowControl calls from appending the same items again.
      listBox.Items.Clear();
      listBox.Items.AddRange(xmlPar.AsStringArray);
    }
    public override bool ReadControl()
    {
      if (listBox == null)
      {
        return true;
      }

      // The array is sized to the current item count, so the stored list matches the control
      // exactly, including an empty list.
      string[] items = new string[listBox.Items.Count];
      listBox.Items.CopyTo(items, 0);
      xmlPar.AsStringArray = items;
      return true;
    }
    public override void WriteParfile(StreamWriter parfile)
    {
      // Writes the single-string form of the list through AsString, not the separate array items.
      parfile.WriteLine("{0}: {1}", name, xmlPar.AsString);
    }
    public override void WriteTxtfile(StreamWriter txtfile)
    {
      txtfile.WriteLine("{0,-50}: {1}", xpath + "/" + guiName, xmlPar.AsString);
    }

    public string[] AsStringArray
    {
      get { return xmlPar.AsStringArray; }
      set { xmlPar.AsStringArray = value; }
    }

    public string AsString
    {
      get { return xmlPar.AsString; }
      set { xmlPar.AsString = value; }
    }

  }     // end of ListBoxParameter

//.................................................................................................




  // == DataGridParameter ===============================================================================


  public class DataGridParameter : BasicParameter
  {
    /// <summary>
    /// Fixed at construction; the constructor without a grid leaves both at 0.
    /// </summary>
    private int row, col;
    private object defaultvalue;
    DataGridView grid;

    /// <summary> 0-based row index in grid </summary>
    public int Row { get { return row; } }
    /// <summary> 0-based column index in grid </summary>
    public int Col { get { return col; } }

    /// <summary>
    /// Each instance maps one grid cell to one XML parameter, so one grid is usually shared by
    /// several instances.
    /// </summary>
    public DataGridParameter(string xpath, string name, object defaultvalue, DataGridView control, 
                             int row, int col, string guiName) : base(xpath, name, Format.None)
    {
      this.defaultvalue = defaultvalue;
      this.grid = control;
      this.control = control;
      this.guiName = guiName;
      this.row = row;
      this.col = col;
    }
    public DataGridParameter(string xpath, string name, object defaultvalue) : base(xpath, name)
    {
      this.defaultvalue = defaultvalue;
      this.grid = null;
      this.control = null;
      this.guiName = "";
    }
    /// <summary>
    /// Rebuilds xmlPar with the default value when the parameter is missing from the file.
    /// </summary>
    public override void ReadXml()
    {
      xmlPar = new XmlParameter(root, xpath, name, defaultvalue);
    }
    public override void WriteXml()
    {
      xmlPar.WriteXml();
    }
    public override void ShowControl()
    {
      if (grid == null)
      {
        return;
      }

      // The DataGridView indexer takes the column first and the row second.
      grid[col, row].Value = xmlPar.AsString;
    }
    public override bool ReadControl()
    {
      if (grid == null)
      {
        return true;
      }

      // An empty cell has a null Value, which is read as an empty string.
      xmlPar.AsString = Convert.ToString(grid[col, row].Value);
      return true;
    }
    public override void WriteParfile(StreamWriter parfile)
    {
      // Same one-line "name: value" format as the other parameter types.
      parfile.WriteLine("{0}: {1}", name, xmlPar.AsString);
    }
    public override void WriteTxtfile(StreamWriter txtfile)
    {
      txtfile.WriteLine("{0,-50}: {1}", xpath + "/" + guiName, xmlPar.AsString);
    }

    public string AsString
    {
      get { return xmlPar.AsString; }
      set { xmlPar.AsString = value; }
    }
    public double AsDouble
    {
      get { return xmlPar.AsDouble; }
      set { xmlPar.AsDouble = value; }
    }
    public bool AsBool
    {
      get { return xmlPar.AsBool; }
      set { xmlPar.AsBool = value; }
    }
    public int AsDayOfYear
    {
      get
      {
        // Throws FormatException unless the stored text has the form dd-MM; for example, "15-01"
        // gives 15.
        DateTime dt = DateTime.ParseExact(xmlPar.AsString, "dd-MM", null);
        return dt.DayOfYear;
      }
    }

  }     // end of DataGridParameter

}
