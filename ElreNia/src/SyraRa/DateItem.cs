using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;               // for XmlDocument

using ElreNia;


namespace SyraRa
{
 
  // == ColItem ============================================================
  public class ColItem
  {
    private DateItem dateItem;       // item container
    public XmlParameter XmlPar;       // parameter: either time or date and real value
    private string xpath;             // xpath = dateItem.xpath + datefolder
    private string name;
    private Format format;
    private int col;                  // index in grid or dateItem

    public ColItem(DateItem dateItem, string name, int col, Format format)
    {
      this.dateItem = dateItem;
      this.name = name;
      this.format = format;
      this.col = col;
      // Each row is stored in its own folder, for example xpath "/date3" for Row 3; the path is
      // fixed here, so later changes to Row do not move this item.
      this.xpath = dateItem.Xpath+"/date" + dateItem.Row;
    }

    /// <remarks> sets the xmlpar with default value </remarks>
    public void ReadXml()
    {
      ReadXml(dateItem.DatePar.DefaultValue);
    }
    /// <param name="defaultValue"> if not present in the xml file </param>
    public void ReadXml(object defaultValue)
    {
      XmlPar = new XmlParameter(dateItem.DatePar.root, xpath, name, defaultValue);
      // Numbers read from xml get the decimal separator used by the current number format before
      // they are shown or edited.
      if (format == Format.Double || format == Format.TimeValue)
      {
        XmlPar.AsString = Parameters.CorrectDecimalSeparator(XmlPar.AsString);
      }
    }

    public void WriteXml()
    {
      XmlPar.WriteXml();
    }

    /// <summary> shows current xml parameter in grid; add a row if necessary </summary>
    public void ShowControl()
    {
      DataGridView grid = dateItem.DatePar.Grid;
      if (grid == null)
      {
        return;
      }

      // Keeps one spare row beyond this item, so row index Row is valid: with Row = 3 the grid
      // must hold at least 5 rows. New rows are cloned from row 0, so the grid must already have
      // one row.
      while (grid.Rows.Count < dateItem.Row + 2)          // are there enough empty rows
      {
        grid.Rows.Add(grid.Rows[0].Clone());
      }

      string str;           // value to show in grid
      if (this.XmlPar == null)
      {
       throw new Exception("TimeItem parameter is null");
      }
      switch (format)
      {
        case Format.TimeValue:
          // TimeValue is stored as "hour=value". A value without "=" is shown at time 00:00; in
          // the xml it is written back with hour "0".
          string[] values = XmlPar.AsString.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
          if (values.Length == 1)
          {
            str = "00:00=" + values[0];
          }
          else
          {
            str = Parameters.ToTimeString(values[0]) + "=" + values[1];
          }
          break;
        case Format.Date:
          str = XmlPar.AsString;   
          break;
        case Format.Time:
          str = Parameters.ToTimeString(XmlPar.AsString);         // day.time
          break;
        default:
          str = XmlPar.AsString;
          break;
      }

      grid.Rows[dateItem.Row].Cells[col].Value = str;
    }
    /// <summary> set xmlpar with current value of grid</summary>
    /// <returns> false if a date time conversion fails </returns>
    public bool ReadControl()
    {
      DataGridView grid = dateItem.DatePar.Grid;
      if (grid == null)
      {
        return true;
      }
      // A fresh parameter is built on every read, so the value read from the grid replaces
      // whatever this item held before.
      XmlPar = new XmlParameter(dateItem.DatePar.root, xpath, name, dateItem.DatePar.DefaultValue);

      switch (format)
      {
        case Format.Double:
          XmlPar.AsString = Parameters.CorrectDecimalSeparator(grid[col, dateItem.Row].Value.ToString());
          break;

        case Format.TimeValue:
          string[] values = grid[col, dateItem.Row].Value.ToString().Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
          if (values.Length == 1)
          {
            XmlPar.AsString = "0=" + Parameters.CorrectDecimalSeparator(values[0]);
          }
          else
          {
            XmlPar.AsString = Parameters.ToDoubleHour(values[0]) + "=" + Parameters.CorrectDecimalSeparator(values[1]);
          }
          break;
       
        case Format.Time:
          XmlPar.AsString = Parameters.ToDoubleHour(grid[col, dateItem.Row].Value.ToString());   // day.time
          break;

        case Format.Date:
          // Dates must contain "-" and have the form "dd-MM" that DayOfYear reads; otherwise the
          // row is rejected and nothing is written.
          if (!grid[col, dateItem.Row].Value.ToString().Contains("-"))
          {
            return false;
          }
          try
          {
            DateTime.ParseExact(grid[col, dateItem.Row].Value.ToString(), "dd-MM", null);
          }
          catch
          {
            return false;
          }
          XmlPar.AsString = grid[col, dateItem.Row].Value.ToString();
          break;
        default:
          XmlPar.AsString = grid[col, dateItem.Row].Value.ToString();
          break;
      }
      return true;
    }
    /// <returns> true if str represents a date </returns>
    public static bool ValidateDatestr(string str)
    {

      // Accepts only "dd-MM", for example "29-02", checked against the current year, so 29-02
      // passes only in a leap year.
      if (str.Length != 5)
      {
        return false;
      }
      if (str[2] != '-')
      {
        return false;
      }
      try
      {
        // check with dummy year
        int year = DateTime.Now.Year;
        int dag = Convert.ToInt32(str.Substring(0, 2));
        int maand = Convert.ToInt32(str.Substring(3, 2));
        DateTime t = new DateTime(year, maand, dag);
      }
      catch
      {
        return false;
      }
      return true;
    }

    /// <param name="source"> new parameter has same values</param>
    public void CopyFrom(ColItem source)
    {
      // XmlPar must already be set by ReadXml; the value text is copied and the format taken over.
      this.XmlPar.AsString = source.XmlPar.AsString;
      this.format = source.format;
    }

    public string Tijd
    {
      get
      {
        // Part before "=", the time; Value takes the part after it and throws when there is no
        // "=".
        return XmlPar.AsString.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries)[0];
      }
    }
    public string Value
    { 
      get
      {
        return XmlPar.AsString.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries)[1];
      }
    }

    public int DayOfYear
    {
      get
      {
        // Expects exactly "dd-MM"; the current year is used, so after 28-02 the day number differs
        // by one in leap years.
        DateTime dt = DateTime.ParseExact(XmlPar.AsString, "dd-MM", null);
        return dt.DayOfYear;
      }
    }
    public double AsDouble { get { return XmlPar.AsDouble; } }
    public int Col { get { return col; } }
  }      // end of ColItem



  // == DateItem ============================================================
  /// <summary> a row containing date and values 
  /// </summary>
  public class DateItem
  {
    private string xpath;                // path to xml folder where dateItem is stored
    private int row;                     // rowindex in xml folder & grid
    public DateParameter DatePar;         // container
    public List<ColItem> Values = new List<ColItem>();

    public DateItem(DateParameter parent, int row)
    {
      DatePar = parent;
      this.row = row;
      this.xpath = parent.Xpath + "/" + parent.Name;
    }

    public void ReadXml()
    {
      ColItem colItem;
      // Column 0 is the date with default "01-01"; column 1 is always read even when absent from
      // the xml.
      colItem = new ColItem(this, "value0", 0, Format.Date);
      colItem.ReadXml("01-01");
      Values.Add(colItem);

      colItem = new ColItem(this, "value1", 1, DatePar.format);
      colItem.ReadXml();
      Values.Add(colItem);

      int col = 2;
      while (true)
      {
        // Further columns are read only while parameter "value" + col exists in the date folder of
        // this row.
        XmlNode node = DatePar.root.SelectSingleNode(xpath + "/date" + this.Row+"/parameter[name='value"+col+"']");
        if (node == null)
        {
          break;
        }
        colItem = new ColItem(this, "value" + col, col, DatePar.format);
        colItem.ReadXml();
        Values.Add(colItem);
        col++;
      }
      // Pads the row with default values up to FixedColumns + 1 items, the date column plus
      // FixedColumns values; reading stops at the first missing valueN, so a gap ends the row.
      if (DatePar.FixedColumns > 0)
      {
        if (Values.Count <= DatePar.FixedColumns)
        {
          // add empty values
          for (col = Values.Count; col <= DatePar.FixedColumns; col++)
          {
            colItem = new ColItem(this, "value" + col, col, DatePar.format);
            colItem.ReadXml();
            Values.Add(colItem);
          }
        }
      }
    }
    public void WriteXml()
    {
      for (int i = 0; i < this.Values.Count; i++)
      {
        Values[i].WriteXml();
      }
    }
    public void ShowControl()
    {
      if (DatePar.Grid == null)
      {
        return;
      }
      for (int i = 0; i < Values.Count; i++)
      {
        Values[i].ShowControl();
      }
    }
    public bool ReadControl()
    {
      DataGridView grid = DatePar.Grid;
      if (grid == null)
      {
        return true;
      }

      List<ColItem> newValues = new List<ColItem>(1);
      XmlNode folder = DatePar.root.SelectSingleNode(xpath);
      if (folder != null)
      {
        // Clears the whole xml folder of this series, not only this row, before the rows are read
        // back from the grid.
        folder.RemoveAll();
      }
      int valueCount = 0;
      object str;
      // Non-empty cells are renumbered without gaps: cells "01-03", "", "5" become value0 and
      // value1, while the ColItem still keeps the grid column index.
      for (int i = 0; i < grid.Columns.Count; i++)
      {
        str = grid[i, this.row].Value;
        // With fixed columns, any empty or null cell rejects the whole row and leaves Values
        // unchanged, though the folder was already cleared.
        if (DatePar.FixedColumns > 0)                        // must have all columns
        {
          // A non-null cell value that is not a string makes the "as string" cast yield null, and
          // Length then throws.
          if (str == null || (str as string).Length == 0)
          {
            return false;
          }
        }
        if (str != null && (str as string).Length > 0)
        {
          ColItem colItem;
          // Column 0 always holds the date of the row; the other columns use the format of the
          // parameter.
          if (i == 0)
          {
            colItem = new ColItem(this, "value" + valueCount, i, Format.Date);
          }
          else
          {
            colItem = new ColItem(this, "value" + valueCount, i, DatePar.format);
          }
          // Stops at the first cell that fails to convert; cells before it are not kept in Values.
          if (!colItem.ReadControl())
          {
            return false;
          }
          newValues.Add(colItem);
          valueCount++;
        }
      }
      this.Values = newValues;
      return true;
    }

    /// <param name="source"> values in new dateItem are equal, copy all values from source </param>
    public void CopyFrom(DateItem source)
    {
      Values.Clear();
      for (int i = 0; i < source.Values.Count; i++)
      {
        ColItem sourceItem = source.Values[i];
        // Items are rebuilt under this item's xpath with the column index of the source, so names
        // follow the source columns; CopyFrom then overwrites the value read from the xml.
        ColItem colItem = new ColItem(this, "value" + sourceItem.Col, sourceItem.Col, DatePar.format);
        colItem.ReadXml();
        colItem.CopyFrom(sourceItem);
        Values.Add(colItem);
      }
 
    }
    /// <param name="i"> index of column item </param>
    /// <returns> if index is out of range throw exception to indicate problem</returns>
    public ColItem this[int i]
    {
      get
      {
        try
        {
          return Values[i];
        }
        catch
        {
          // Any failure of the list indexer is reported as this message, naming the xpath instead
          // of the index.
          throw new Exception(string.Format("Column index parameter '{0}' out of range", xpath));
        }
      }
    }

    public string Xpath { get { return xpath; } }
    public int Count { get { return Values.Count; } }
    public int Row { get { return row; } set { row = value; } }

  }       // end of dateItem




}
