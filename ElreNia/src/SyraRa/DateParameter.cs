/*
 * Holds a parameter made of a list of dated rows, moving it between the XML document, a
 * DataGridView editor and a text parameter file. Each row is a DateItem whose first value is a
 * day-month date and whose later values belong to the period starting on that date. ReadXml builds
 * the rows from numbered dateN child nodes, and ShowControl lays them out in the grid and sizes
 * the form that hosts it. ReadControl rebuilds the list from what the user typed and keeps the
 * selected cell for the next ShowControl. WriteParfile writes each row as a period running to the
 * next row's date, wrapping from the last row to the first, and GetDate finds the row that applies
 * to a given day.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ElreNia;
using System.Xml;
using System.IO;
using System.Drawing;

namespace SyraRa
{
    public class DateParameter : BasicParameter
    {

        /// <summary>
        /// Shared by every DateParameter: when set, ShowControl opens the grid's form just below
        /// the parameter's control instead of centring it on its parent.
        /// </summary>
        public static bool PlaceBelowControl;
        Button sender;

        // Data fields
        public List<DateItem> Dates = new List<DateItem>();
        public DataGridView Grid;

        object defaultValue;
        /// <summary>
        /// Number of value columns after the date column; zero or less makes ShowControl show six.
        /// </summary>
        int fixedColumns;
        /// <summary>
        /// Column titles for the value columns; columns beyond its length reuse its last entry.
        /// </summary>
        string[] headers;
        /// <summary>
        /// Node found by the last ReadXml; null when the document has no node for this parameter.
        /// </summary>
        XmlNode parNode;
        /// <summary>
        /// Grid cell selected at the last ReadControl and reselected by ShowControl; both start at
        /// row 0, column 0.
        /// </summary>
        int selectedRow;
        int selectedCol;

        public DateParameter(string xpath, string name, object defaultValue,
            DataGridView grid,  Button sender, int reqColumns, Format format, string guiName,
            string[] headers)
            : base(xpath, name, format)
        {
            this.defaultValue = defaultValue;
            this.Grid = grid;
            this.sender = sender;
            this.fixedColumns = reqColumns;
            this.guiName = guiName;
            this.headers = headers;

            // Tooltips and Parameters.Lookup go through control, so it is the button when one
            // opens the grid, and otherwise the grid itself.
            if (sender == null)
            {
                control = grid;
            }
            else
            {
                control = sender;
            }            
        }

        /// <summary>
        /// With no grid or button, ShowControl and ReadControl return at once, and the display name
        /// is the parameter name.
        /// </summary>
        public DateParameter(string xpath, string name, object defaultValue)
            : base(xpath, name)
        {
            this.defaultValue = defaultValue;
            Grid = null;
            sender = null;
            fixedColumns = 0;
            format = Format.None;
            control = null;
            headers = null;
            guiName = name;
        }

        public void CopyFrom(DateParameter source)
        {
            CopyFrom(source, int.MaxValue);
        }

        /// <summary>
        /// Rebuilds Dates as a copy of source, keeping at most maxCols values per row. A copied
        /// value that lacks an XmlParameter gets one at dateN/valueM below this parameter's node,
        /// and then takes the source value as a string.
        /// </summary>
        public void CopyFrom(DateParameter source, int maxCols)
        {           
            Dates.Clear();

            for (int i = 0; i < source.Dates.Count; i++)
            {
                Dates.Add(new DateItem(this, i));
                for (int j = 0; j < source.Dates[i].Values.Count; j++)
                {
                    // With maxCols 2, only values 0 and 1 of each source row are copied.
                    if (j == maxCols) break;
                    Dates[i].Values.Add(new ColItem(Dates[i], "value" + j.ToString(), j, source.format));
                    if (Dates[i].Values[j].XmlPar == null) Dates[i].Values[j].XmlPar = new XmlParameter(root, xpath + "/" + name + "/date" + i, "value" + j, "");                
                    Dates[i][j].XmlPar.AsString = source.Dates[i][j].XmlPar.AsString;
                    
                }
                
            }
        }

        /// <summary>
        /// Returns the row whose date is the last one not after daynum, found by searching for the
        /// first row that starts later. With rows starting on days 32, 100 and 200, day 150 gives
        /// the row of day 100 and day 250 gives the last row. Day 10 also wraps to the last row,
        /// because that row's period runs over the year end. Dates must hold at least one row.
        /// </summary>
        public DateItem GetDate(double daynum)
        {
            int index = -1;
            for (int i = 0; i < Dates.Count; i++)
            {
                if (Dates[i][0].DayOfYear > daynum)
                {
                    if (i == 0)
                    {
                        index = Dates.Count - 1;

                    }
                    else
                    {
                        index = i - 1;
                    }
                    break;
                }
            }
            if(index<0)
            {
                index = Dates.Count - 1;
            }
            return Dates[index];
        }

        public override void ReadXml()
        {
            Dates.Clear();
            parNode = root.SelectSingleNode(xpath + "/" + name);
            // A missing node still yields a single row, so Dates is never empty after reading.
            if (parNode == null)
            {
                DateItem firstDate = new DateItem(this,0);
                firstDate.ReadXml();
                Dates.Add(firstDate);
                return;
            }

            int index = 0;
            DateItem next;
            // date0 is always read; later rows are read only while the next numbered dateN node
            // exists, so a gap in the numbering ends the list.
            do
            {
                next = new DateItem(this, index);
                next.ReadXml();
                Dates.Add(next);
                index++;
            } while (root.SelectSingleNode(xpath + "/" + name + "/date" + index.ToString()) != null);
        }

        public override void WriteXml()
        {
            for (int i = 0; i < Dates.Count; i++)
            {
                Dates[i].WriteXml();
            }
        }

        public override void ShowControl()
        {
            if (Grid == null) return; 

            // One extra column holds the date itself.
            if (fixedColumns > 0)
            {
                Grid.ColumnCount = fixedColumns + 1;
            }
            else
            {
                Grid.ColumnCount = 7;
            }

            // Cells filled by an earlier display are blanked before the rows are refilled.
            for (int row = 0; row < Grid.RowCount; row++)
            {
                for (int col = 0; col < Grid.Rows[row].Cells.Count; col++)
                {
                    Grid[col, row].Value = null;
                }
            }
 
            for (int col = 1; col < Grid.ColumnCount; col++)
            {
                // With two headers and five value columns, columns 2 to 5 all show headers[1].
                // Every value column takes the width of column 1.
                Grid.Columns[col].HeaderText = headers[Math.Min(col - 1, headers.Length - 1)];
                Grid.Columns[col].Width = Grid.Columns[1].Width;
            }

            for (int i = 0; i < Dates.Count; i++)
            {
                Dates[i].ShowControl();
            }

            // One row more than there are dates leaves a blank row where the user can type a new
            // date.
            Grid.RowCount = Dates.Count + 1;
            Form parent = Grid.Parent as Form;
            if (parent != null)
            {
                parent.Text = guiName;
                // The height allows for all rows plus the header and blank rows, capped at 500:
                // with 22-pixel rows and 3 dates it is 22 * 5 + 105 = 215. The width fits every
                // column but is at least 210.
                parent.Height = Math.Min(500,Grid.RowTemplate.Height * (Dates.Count + 2) + 105);
                parent.Width = Math.Max(210,Grid.Columns[0].Width + (Grid.ColumnCount - 1) * Grid.Columns[1].Width + 25);
                
                if (PlaceBelowControl)
                {
                    // Converts the control's top-left corner to screen coordinates so that the
                    // form opens flush below it.
                    Point p = control.Parent.PointToScreen(new Point(control.Left, control.Top));
                    parent.Left = p.X;
                    parent.Top = p.Y + control.Height;
                    parent.StartPosition = FormStartPosition.Manual;
                }
                else
                {
                    parent.StartPosition = FormStartPosition.CenterParent;
                }
            }
            Grid.Rows[selectedRow].Cells[selectedCol].Selected = true;
        }

        /// <summary>
        /// Rebuilds Dates from the grid and needs at least one selected cell. Each row with a
        /// non-blank first cell becomes a DateItem, read first from XML and then from the grid. If
        /// any row fails its ReadControl, false is returned and Dates is left unchanged.
        /// </summary>
        public override bool ReadControl()
        {           
            if (Grid == null) return true;

            selectedRow = Grid.SelectedCells[0].RowIndex;
            selectedCol = Grid.SelectedCells[0].ColumnIndex;

            List<DateItem> newDates = new List<DateItem>(1);
            int index = 0;
            //If the first cell is empty, don't add!

            for (int i = 0; i < Grid.Rows.Count; i++)
            {                
                if (Grid[0, i].Value != null && Grid[0,i].Value.ToString().Length>0)
                {
                    DateItem di = new DateItem(this, i);
                    di.ReadXml();
                    //Read user input and copy into internal xml model.
                    if (!di.ReadControl()) return false;
                    // A row holding only its date is dropped. Kept rows get consecutive Row
                    // numbers, so filled grid rows 0, 2 and 3 become rows 0, 1 and 2.
                    if (di.Values.Count > 1)
                    {
                        di.Row = index;
                        newDates.Add(di);
                        index++;
                    }
                }
            }
            Dates = newDates;
            return true;
        }

        /// <summary>
        /// Writes one text line per row: the first line starts with the parameter name and a colon,
        /// and later lines start with a double quote and a space. With several rows, each line
        /// carries the period from its own date to the next row's date, with the last row pointing
        /// back to the first. The row's values follow, each one ended with #.
        /// </summary>
        public override void WriteParfile(StreamWriter parfile)
        {
            string date1;
            string date2;
            Int32 month1;
            Int32 month2;
            Int32 day1;
            Int32 day2;

            for (int dateIndex = 0; dateIndex < Dates.Count; dateIndex++)
            {
                if(dateIndex == 0)
                {
                    parfile.Write("{0}: ", name);
                }
                else
                {
                    parfile.Write("\" ");
                }


                if (Dates.Count > 1)
                {   
                    date1 = Dates[dateIndex].Values[0].XmlPar.AsString;

                    if (dateIndex == Dates.Count - 1)
                    {
                        date2 = Dates[0].Values[0].XmlPar.AsString;
                    }
                    else
                    {
                        date2 = Dates[dateIndex + 1].Values[0].XmlPar.AsString;
                    }

                    // Dates may use - or / between day and month, and both are turned into /
                    // before splitting. For rows 5-3 and 1/4, the first line gets 05/03 01/04.
                    date1 = date1.Replace("-", "/");
                    date2 = date2.Replace("-", "/");

                    day1 = Convert.ToInt32(date1.Substring(0,date1.IndexOf("/")));
                    month1 = Convert.ToInt32(date1.Substring(date1.IndexOf("/") + 1));
                    day2 = Convert.ToInt32(date2.Substring(0, date2.IndexOf("/")));
                    month2 = Convert.ToInt32(date2.Substring(date2.IndexOf("/")+1));

                    parfile.Write("{0}/{1} {2}/{3}", day1.ToString("00"), month1.ToString("00"), 
                        day2.ToString("00"), month2.ToString("00"));                    
                }
                parfile.Write(" ");

                // Column 0 holds the date, so only the values after it are written.
                for (int col = 1; col < Dates[dateIndex].Values.Count; col++)
                {
                    parfile.Write("{0}#", Dates[dateIndex].Values[col].XmlPar.AsString);
                }
                parfile.WriteLine();
            }
        }

        /// <summary>
        /// Inserts a row at index that starts as a copy of the row before it, or of row 0 when
        /// index is 0. Every later row's Row number moves up by one to match its position in the
        /// list.
        /// </summary>
        public void InsertDate(int index)
        {
            DateItem newItem = new DateItem(this, index);
            newItem.CopyFrom(Dates[Math.Max(0, index - 1)]);
            Dates.Insert(index, newItem);
            for (int i = index + 1; i < Dates.Count; i++)
            {
                Dates[i].Row++;
            }
        }

        /// <summary>
        /// Removes the row at index unless it is the only row, the grid's trailing blank row or
        /// past the end of the list. Later rows move their Row number down by one. Grid must be
        /// set.
        /// </summary>
        public void DeleteDate(int index)
        {
            if (index == 0 && Dates.Count == 1) return;
            if (index == Grid.RowCount - 1) return;
            if (index >= Dates.Count) return;
            Dates.RemoveAt(index);
            for (int i = index; i < Dates.Count; i++)
            {
                Dates[i].Row--;
            }
        }


        public DateItem this[int i]
        {
            get
            {
                return Dates[i];
            }
        }

        public object DefaultValue
        {
            get
            {
                return defaultValue;
            }
        }

        public int FixedColumns
        {
            get
            {
                return fixedColumns;
            }
        }

        public string InnerText
        {
            get
            {
                if (parNode == null) return null;
                return parNode.InnerText;
            }
        }

    }
}
