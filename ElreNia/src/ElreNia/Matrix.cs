/*
 * Holds a dense matrix of doubles in one list in column-major order, so element (row, col) sits at
 * rowCount*col + row; the linear indexer, Min, Max, deleteRows, insRows, insCols and SaveBin all
 * walk that list directly. Matrices are built from sizes, arrays or vectors, or read from text or
 * binary files, and can be written back in those formats. Reshaping methods edit the list in place
 * and then update rowCount and colCount, and the code relies on rowCount*colCount matching Count.
 * On top of this sit MatLab-style table lookups, 1-D and 2-D linear interpolation, histograms,
 * block sums and means, and a running mean.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ElreNia
{
public class Matrix {
	/// <summary>
	/// Elements in column-major order: column c occupies indices rowCount*c through rowCount*c +
	/// rowCount - 1.
	/// </summary>
	private List<double> data;
	private int rowCount;
	private int colCount;

	/// <summary>
	/// Throws a general Exception whose message starts with the matrix name; called only from
	/// blocksum.
	/// </summary>
	private void error(string msg) {
		throw new Exception(string.Format("Error in '{0}': {1}", name, msg));
	}
	/// <summary>
	/// Appears in error messages and is set by LoadBin; Clone does not copy it, so a clone is named
	/// noname.
	/// </summary>
	private string name = "noname";
	/// <summary>
	/// Builds a count x 1 column vector of zeros; count 0 gives an empty 0 x 1 matrix, the start
	/// for the name-only and parameterless constructors.
	/// </summary>
	public Matrix(int count) {
		rowCount = count;
		colCount = 1;
		data = new List<double>(rowCount * colCount);
		for (int i = 0; i < rowCount * colCount; i++)
			data.Add(0.0);
	}
	public Matrix(int count, string name)
	: this(count) {
		this.name = name;
	}
	public Matrix(string name)
	: this(0) {
		this.name = name;
	}
	public Matrix()
	: this(0) {
	}
	/// <summary>
	/// Capacity is set up front, so the Add calls that fill nRows*nCols zeros do not reallocate.
	/// </summary>
	public Matrix(int nRows, int nCols) {
		rowCount = nRows;
		colCount = nCols;
		data = new List<double>(rowCount * colCount);
		for (int i = 0; i < rowCount * colCount; i++)
			data.Add(0.0);
	}
	public Matrix(int nRows, int nCols, string name)
	: this(nRows, nCols) {
		this.name = name;
	}
	/// <summary>
	/// Starts from an empty named matrix and lets FromVector resize it to vector.Length x 1.
	/// </summary>
	public Matrix(string name, double[] vector)
	: this(0, name) {
		FromVector(vector);
	}
	/// <summary>
	/// Starts from an empty named matrix and lets FromArray give it the array's shape.
	/// </summary>
	public Matrix(string name, double[,] array)
	: this(0, name) {
		FromArray(array);
	}

	public string Name {
		get { return name; }
		set { name = value; }
	}

	/// <summary>
	/// Linear access in storage order, so in a 2 x 2 matrix index 1 is element (1,0), not (0,1);
	/// list range errors are rethrown with the name and dimensions.
	/// </summary>
	public double this[int index] {
		get {
			try {
				return data[index];
			} catch {
				throw new Exception(string.Format("<{0}> Index ({1}) exceeds matrix dimensions ({2},{3})", name, index, rowCount, colCount));
			}
		}
		set {
			try {
				data[index] = value;
			} catch {
				throw new Exception(string.Format("<{0}> Index ({1}) exceeds matrix dimensions ({2},{3})", name, index, rowCount, colCount));
			}
		}
	}
	/// <summary>
	/// Column-major offset: in a 3 x 2 matrix, (1,1) maps to 3*1 + 1 = 4.
	/// </summary>
	public double this[int row, int col] {
		get {
			if (row < rowCount && col < colCount)
				return data[rowCount * col + row];
			else
				throw new Exception(string.Format("<{0}> Index ({1},{2}) exceeds matrix dimensions ({3},{4})", name, row, col, rowCount, colCount));
		}
		set {
			if (row < rowCount && col < colCount)
				data[rowCount * col + row] = value;
			else
				throw new Exception(string.Format("<{0}> Index ({1},{2}) exceeds matrix dimensions ({3},{4})", name, row, col, rowCount, colCount));
		}
	}

	/// <summary>
	/// Needs the same shape and exactly equal elements; since NaN never equals NaN, a matrix
	/// holding NaN is not equal even to itself.
	/// </summary>
	public bool equals(Matrix a) {
		if (rowCount != a.RowCount || colCount != a.ColCount)
			return false;
		for (int i = 0; i < Count; i++)
			if (data[i] != a.data[i])
				return false;
		return true;
	}

	/// <summary>
	/// Deletes the half-open row range [row, row + 1).
	/// </summary>
	public void deleteRow(int row) {
		deleteRows(row, row + 1);
	}
	/// <summary>
	/// toNotIncluding is clamped to rowCount; the list is then rearranged in two passes before its
	/// tail is cut off.
	/// </summary>
	public void deleteRows(int from, int toNotIncluding) {
		toNotIncluding = Math.Min(toNotIncluding, rowCount);
		// First pass, inside each column's old block, moves the rows after the deleted range up by
		// toNotIncluding - from places. For a 4 x 2 matrix [a0 a1 a2 a3 b0 b1 b2 b3] deleting row
		// 1 gives [a0 a2 a3 a3 b0 b2 b3 b3].
		for (int c = 0; c < colCount; c++) {
			for (int r = toNotIncluding; r < rowCount; r++)
				data[rowCount * c + r - (toNotIncluding - from)] =
					data[rowCount * c + r];
		}
		int rowCountAfterDelete = rowCount - (toNotIncluding - from);
		// Second pass packs the columns to the new stride; column 0 already starts at 0, and going
		// up in c works because no destination index lies above its source. The example becomes
		// [a0 a2 a3 b0 b2 b3 b3 b3] before the last two entries are removed.
		for (int c = 1; c < colCount; c++) {
			for (int r = 0; r < rowCountAfterDelete; r++)
				data[rowCountAfterDelete * c + r] =
					data[rowCount * c + r];
		}
		data.RemoveRange(rowCountAfterDelete * colCount, (toNotIncluding - from) * colCount);
		rowCount = rowCountAfterDelete;
	}
	/// <summary>
	/// Copies the argument's first rowCount elements, in its storage order, into column col; the
	/// parameter hides the field, so data[i] here is the argument's linear indexer.
	/// </summary>
	public void ReplaceCol(int col, Matrix data) {
		for (int i = 0; i < rowCount; i++)
			this[i, col] = data[i];
	}
	public void FillRandom() {
		// Seed 0 makes every call produce the same sequence; values are whole numbers from 0 to 9.
		Random rand = new Random(0);
		for (int i = 0; i < Count; i++)
			this[i] = rand.Next(10);
	}
	public void FillNaN() {
		for (int i = 0; i < Count; i++)
			this[i] = double.NaN;
	}
	/// <summary>
	/// The clone only supplies the shape: every element is overwritten with the one from the
	/// mirrored row.
	/// </summary>
	public Matrix FlipUd() {
		Matrix r = Clone();
		for (int row = 0; row < rowCount; row++)
			for (int col = 0; col < colCount; col++)
				r[rowCount - 1 - row, col] = this[row, col];
		return r;
	}
	public Matrix FlipLr() {
		Matrix r = Clone();
		for (int row = 0; row < rowCount; row++)
			for (int col = 0; col < colCount; col++)
				r[row, colCount - 1 - col] = this[row, col];
		return r;
	}
	/// <summary>
	/// Scans column col as one contiguous block of the list, so at least one row is needed; a NaN
	/// in the first row stays the result because comparisons with NaN are false.
	/// </summary>
	public double Min(int col) {
		double min = data[rowCount * col];
		for (int i = 1; i < rowCount; i++)
			if (data[rowCount * col + i] < min)
				min = data[rowCount * col + i];
		return min;
	}
	public double Max(int col) {
		double max = data[rowCount * col];
		for (int i = 1; i < rowCount; i++)
			if (data[rowCount * col + i] > max)
				max = data[rowCount * col + i];
		return max;
	}
	/// <summary>
	/// Maximum over every element, regardless of shape.
	/// </summary>
	public double Max() {
		double max = data[0];
		for (int i = 1; i < Count; i++)
			if (data[i] > max)
				max = data[i];
		return max;
	}

	/// <summary>
	/// Column 0 holds ascending x-values and column k the y-values. The loop stops at the first row
	/// whose x exceeds x, or at the last row, so x beyond the table extrapolates from the last two
	/// rows. Example: x column [0 10 20], column k [0 100 400] and x = 15 end with i = 2 and return
	/// 100 + 300/10*5 = 250.
	/// </summary>
	public double Table1(double x, int k) {
		// Table1 is the MatLab Equivalent of Interp1
		// search interval (could be bypassed for gain in speed!)
		int i = 0;
		for (; i < rowCount - 1; i++)
			if (data[i] > x)
				break;
		// i is 0 only when the first x-value already exceeds x; x equal to data[0] passes and
		// interpolates from row 0.
		if (i == 0)
			throw new Exception(string.Format("<{0}> (Table1) x-value {1} smaller than first values in the first column {2}",
				name, x, data[0]));
		// lin interpolation
		double xInterval = data[i] - data[i - 1];
		double y0 = this[i - 1, k];
		double dy = this[i, k] - y0;
		return y0 + dy / xInterval * (x - data[i - 1]);
	}
	public double Table1(double x) {
		return Table1(x, 1);
	}
	/// <summary>
	/// The matrix is a lookup table: row 0 from column 1 on holds ascending column headers, column
	/// 0 from row 1 on holds ascending row headers, and (0,0) is unused. Lookups outside the
	/// headers throw before any search.
	/// </summary>
	public double Table2(double rowValue, double colValue) {
		// Table2 is the MatLab equivalent of Interp2(X,Y,Z,Xi,Yi)
		if (rowValue < this[1, 0])
			throw new Exception(name + ": rowvalue smaller than all values in the first column");
		if (rowValue > this[rowCount - 1, 0])
			throw new Exception(name + ": rowvalue greater than all values in the first column");
		if (colValue < this[0, 1])
			throw new Exception(name + ": colvalue smaller than all values in the first row");
		if (colValue > this[0, colCount - 1])
			throw new Exception(name + ": colvalue greater than all values in the first row");


		// Search the insertion indices:
		int a = 0;
		// a is the first header row at or above rowValue and r1 the row before it, kept at least 1
		// so row 0 is never read as data; when rowValue equals the first header both are 1 and no
		// row interpolation happens. b and c1 do the same for columns.
		for (int i = 1; i < rowCount; i++)
			if (this[i, 0] >= rowValue) {
				a = i;
				break;
			}
		int r1 = Math.Max(1, a - 1);
		int b = 0;
		for (int i = 1; i < colCount; i++)
			if (this[0, i] >= colValue) {
				b = i;
				break;
			}
		int c1 = Math.Max(1, b - 1);

		// One dimensional interpolation formula
		double x1 = this[r1, 0];
		double x2 = this[a, 0];
		double y1 = this[0, c1];
		double y2 = this[0, b];
		double[,] z = new double[2, 2];
		z[0, 0] = this[r1, c1];
		z[0, 1] = this[r1, b];
		z[1, 0] = this[a, c1];
		z[1, 1] = this[a, b];

		double zRow1 = z[0, 0];
		double zRow2 = z[0, 1];
		// Bilinear: first along the rows in both columns, then between those results. Example:
		// table [_ 0 10; 0 1 2; 10 3 4] at (5, 5) gives zRow1 = 2, zRow2 = 3 and returns 2.5.
		if (r1 != a) {
			zRow1 = z[0, 0] + (rowValue - x1) * (z[1, 0] - z[0, 0]) / (x2 - x1);
			zRow2 = z[0, 1] + (rowValue - x1) * (z[1, 1] - z[0, 1]) / (x2 - x1);
		}
		if (c1 != b)
			return zRow1 + (colValue - y1) * (zRow2 - zRow1) / (y2 - y1);
		else
			return zRow1;
	}
	/// <summary>
	/// Fixed width of 9 characters and 3 decimals per value in the current culture; each row ends
	/// with a lone carriage return.
	/// </summary>
	public string AsText {
		get {
			string res = "";
			for (int row = 0; row < rowCount; row++) {
				for (int col = 0; col < colCount; col++)
					res += string.Format("{0,9:F3}", this[row, col]);
				res += "\r";
			}
			return res;
		}
	}
	public void Display() {
		Console.WriteLine("Matrix {0} ({1} x {2})", name, rowCount, colCount);
		int count = 0;
		for (int row = 0; row < rowCount; row++) {
			for (int col = 0; col < colCount; col++)
				Console.Write("{0,9:F3}", this[row, col]);
			Console.WriteLine();
			// count is tested before it is incremented, so the first wait for Enter comes after 51
			// rows and later ones every 50 rows.
			if (count == 50) {
				Console.ReadLine();
				count = 0;
			}
			count++;
		}
	}
	/// <summary>
	/// Copies shape and elements into a new list; the name is not carried over.
	/// </summary>
	public Matrix Clone() {
		Matrix r = new Matrix(rowCount, colCount);
		for (int i = 0; i < Count; i++)
			r[i] = this[i];
		return r;
	}
	/// <summary>
	/// Returns nbin x 2: column 0 holds bin centres min + (bin + 0.5)*step, column 1 the counts.
	/// </summary>
	public Matrix Hist(double min, double step, int nbin, int col) {
		Matrix hist = new Matrix(nbin, 2, string.Format("HistOf{0}", col));
		// fill first column with x-values (the bin-"names")
		for (int bin = 0; bin < nbin; bin++)
			hist[bin, 0] = min + bin * step + step * 0.5;
		// the loop below fills the histogram itself
		for (int rowOfData = 0; rowOfData < rowCount; rowOfData++) {
			// Each value goes to bin Round((v - min)/step), where Math.Round sends halves to the
			// even integer; bins outside 0..nbin-1 are not counted. With min 0 and step 1, v = 2.4
			// goes to bin 2 and v = -0.7 to bin -1, which is dropped.
			int binIndex = Convert.ToInt32(Math.Round((this[rowOfData, col] - min) / step));
			if (binIndex >= 0 && binIndex < nbin)
				hist[binIndex, 1] = hist[binIndex, 1] + 1;
		}
		return hist;
	}
	/// <summary>
	/// Takes the bin range from column col: step = (max - min)/nbin, so values from 0 to 30 with
	/// nbin 3 give step 10.
	/// </summary>
	public Matrix JBDK(int nbin, int col) {
		double min = Min(col);
		double max = Max(col);
		double step = (max - min) / nbin;
		return JBDK(min, step, nbin, col);
	}
	/// <summary>
	/// Column 1 holds bin centres; column 0 counts, for each bin, the values that fall in a higher
	/// bin. Example with min 0, step 1, nbin 3 and values 0.2, 1.7, 2.9: they map to bins 0, 2 and
	/// 3 clamped to 2, giving counts [2 2 0]; FlipUd then reverses the rows to counts [0 2 2]
	/// beside centres [2.5 1.5 0.5].
	/// </summary>
	public Matrix JBDK(double min, double step, int nbin, int col) {
		Matrix hist = new Matrix(nbin, 2, string.Format("JBDKof{0}", col));
		// fill second column with x-values (the bin-"names")
		for (int bin = 0; bin < nbin; bin++)
			hist[bin, 1] = min + bin * step + step * 0.5;
		// the loop below fills the histogram itself
		for (int rowOfData = 0; rowOfData < rowCount; rowOfData++) {
			int binAbove = Convert.ToInt32(Math.Round((this[rowOfData, col] - min) / step));
			// After clamping, values below min add nothing and values past the last bin count as
			// the last bin.
			if (binAbove < 0)
				binAbove = 0;
			if (binAbove >= nbin)
				binAbove = nbin - 1;
			// the for loop below implements the JBDK-function:
			for (int k = 0; k < binAbove; k++)
				hist[k, 0] = hist[k, 0] + 1;

		}
		return hist.FlipUd();
	}
	/// <summary>
	/// Sets the list length to n, zero-filling or cutting off the tail, and sets rowCount to n;
	/// colCount is left as is, which suits a single-column matrix or the 0 x 0 reset in Load.
	/// </summary>
	public void Resize(int n) {
		if (data.Capacity < n)
			data.Capacity = n;
		for (int i = Count; i < n; i++)
			data.Add(0);
		data.RemoveRange(n, Count - n);
		rowCount = n;
		data.TrimExcess();
	}
	public void Resize(int nRows, int nCols) {
		// A copy is kept because the list is resized in place and then refilled element by element
		// under the new stride.
		Matrix oldmtx = Clone();
		this.rowCount = nRows;
		colCount = nCols;
		int dim = rowCount * colCount;
		if (data.Capacity < dim)
			data.Capacity = dim;
		for (int i = Count; i < dim; i++)
			data.Add(0);
		// Shrinking drops elements from the front; every position is rewritten below from oldmtx,
		// so which ones go does not matter.
		if (dim < Count)
			data.RemoveRange(0, Count - dim);
		data.TrimExcess();
		// Copies the overlap to the same (row, col) positions. Example: 2 x 2 [a b; c d], stored
		// [a c b d], grown to 3 x 2 becomes [a c 0 b d 0].
		for (int row = 0; row < Math.Min(rowCount, oldmtx.rowCount); row++)
			for (int col = 0; col < Math.Min(colCount, oldmtx.colCount); col++)
				this[row, col] = oldmtx[row, col];

		// Positions outside the old shape can still hold shifted old values, so they are zeroed
		// explicitly.
		for (int row = 0; row < rowCount; row++)
			for (int col = 0; col < colCount; col++)
				if (!(row < oldmtx.rowCount && col < oldmtx.colCount))
					this[row, col] = 0;
	}

	public void Load(string FileName) {
		Load(FileName, false);
	}
	public void LoadCultureDependent(string FileName) {
		Load(FileName, true);
	}

	/// <summary>
	/// With cultureDependent false the decimal point is '.' and commas also separate values;
	/// otherwise the current culture's separator is used and commas are left inside the numbers.
	/// </summary>
	private void Load(string FileName, bool cultureDependent) {
		System.Globalization.NumberFormatInfo nfo = (System.Globalization.NumberFormatInfo)System.Globalization.CultureInfo.InstalledUICulture.NumberFormat.Clone();
		if (cultureDependent)
			nfo.NumberDecimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
		else
			nfo.NumberDecimalSeparator = ".";
		char[] tabspace;
		if (cultureDependent)
			tabspace = new char[] { '\t', ' ', ';' };
		// ignore , in culturedependent format
		else
			tabspace = new char[] { '\t', ' ', ';', ',' };

		rowCount = 0;
		colCount = 0;
		Resize(0);
		string s;
		System.IO.StreamReader sr = new System.IO.StreamReader(FileName);
		// count number of non-empty and non-comment lines
		while ((s = sr.ReadLine()) != null) {
			// First pass counts data lines; empty lines and lines starting with % or : are skipped
			// here and in the second pass alike, so both passes see the same rows.
			if (!s.StartsWith("%") && !s.StartsWith(":") && s.Length > 0)
				rowCount++;
		}
		try {
			int row = 0;
			// Rewinds the stream so the second pass parses the same lines.
			sr.BaseStream.Position = 0;
			while ((s = sr.ReadLine()) != null) {
				if (!s.StartsWith("%") && !s.StartsWith(":") && s.Length > 0) {
					string[] token = s.Split(tabspace, StringSplitOptions.RemoveEmptyEntries);
					// The first data line fixes colCount; later lines need at least that many
					// tokens, and extra tokens are ignored.
					if (colCount == 0) {
						// initially create the list of values for the first row
						colCount = token.Length;
						Resize(rowCount, colCount);
					}

					for (int x = 0; x < colCount; x++)
						this[row, x] = double.Parse(token[x], nfo);
					row++;
				}
			}
			sr.Close();
		} catch {
			sr.Close();
			throw new Exception(string.Format("File {0} has an illegal format", FileName));
		}
	}
	/// <summary>
	/// Writes only the columns listed in cols, in that order, as E7 numbers in the current culture,
	/// each followed by '; '.
	/// </summary>
	public void SaveCultureDependent(string FileName, int[] cols) {
		System.IO.StreamWriter sw = new System.IO.StreamWriter(FileName);
		for (int i = 0; i < rowCount; i++) {
			for (int j = 0; j < cols.GetLength(0); j++)
				sw.Write("{0,16}; ", this[i, cols[j]].ToString("E7"));
			sw.WriteLine();
		}
		sw.Close();
	}
	public void Save(string FileName) {
		Save(FileName, false, SaveFormat.Scientific);
	}
	public void Save(string FileName, SaveFormat saveFormat) {
		Save(FileName, false, saveFormat);
	}
	public void SaveCultureDependent(string FileName) {
		Save(FileName, true, SaveFormat.Scientific);
	}


	public enum SaveFormat { Scientific, General };
	/// <summary>
	/// Writes to an open writer without closing it. Scientific keeps 8 significant digits, and its
	/// culture-dependent form adds ';' after each value, which Load in culture mode splits on;
	/// General writes the default numeric form followed by a tab.
	/// </summary>
	public void Save(System.IO.StreamWriter sw, bool cultureDependent, SaveFormat saveFormat) {
		System.Globalization.NumberFormatInfo nfo = (System.Globalization.NumberFormatInfo)System.Globalization.CultureInfo.InstalledUICulture.NumberFormat.Clone();
		if (cultureDependent)
			nfo.NumberDecimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
		else
			nfo.NumberDecimalSeparator = ".";
		for (int row = 0; row < rowCount; row++) {
			for (int col = 0; col < colCount; col++) {
				if (saveFormat == SaveFormat.Scientific) {
					if (cultureDependent)
						sw.Write(" {0,10};", this[row, col].ToString("E7", nfo));
					else
						sw.Write(" {0,10}", this[row, col].ToString("E7", nfo));
				} else
					sw.Write("{0}\t", this[row, col].ToString(nfo));
			}
			sw.WriteLine();
		}
	}
	/// <summary>
	/// Opens the file, overwriting it, writes all rows and closes it.
	/// </summary>
	private void Save(string FileName, bool cultureDependent, SaveFormat saveFormat) {
		System.IO.StreamWriter sw = new System.IO.StreamWriter(FileName);
		Save(sw, cultureDependent, saveFormat);
		sw.Close();
	}
	/// <summary>
	/// Every value uses '.' as decimal point, padded to 10 characters and followed by a tab, one
	/// row per line.
	/// </summary>
	public string ToString() {
		System.Globalization.NumberFormatInfo nfo = (System.Globalization.NumberFormatInfo)System.Globalization.CultureInfo.InstalledUICulture.NumberFormat.Clone();
		nfo.NumberDecimalSeparator = ".";
		StringBuilder res = new StringBuilder();
		for (int row = 0; row < rowCount; row++) {
			for (int col = 0; col < colCount; col++) {
				res.Append(string.Format("{0,10}{1}", this[row, col].ToString(nfo), '\t'));
			}
			res.AppendLine();
		}
		return res.ToString();
	}
	/// <summary>
	/// Stores the file in binary matrix format
	/// </summary>
	public void SaveBin(string fileName) {
		// Layout: rowCount and colCount as Int32, then Count doubles in column-major order, all
		// little-endian as BinaryWriter writes them.
		System.IO.BinaryWriter wr = new System.IO.BinaryWriter(System.IO.File.Open(fileName, System.IO.FileMode.Create));
		wr.Write(rowCount);
		wr.Write(colCount);
		for (int i = 0; i < Count; i++)
			wr.Write(data[i]);
		wr.Close();

	}
	/// <summary>
	/// Loads a binary matrix
	/// </summary>
	public void LoadBin(string fileName) {
		using (System.IO.BinaryReader reader = new System.IO.BinaryReader(
			 System.IO.File.Open(fileName, System.IO.FileMode.Open))) {
			int nRows = reader.ReadInt32();
			int nCols = reader.ReadInt32();
			// Resize zero-fills the new shape, then each element is overwritten in storage order;
			// a file shorter than its header says ends in an EndOfStreamException with the matrix
			// already resized.
			Resize(nRows, nCols);
			for (int i = 0; i < Count; i++)
				data[i] = reader.ReadDouble();
		}
		name = fileName;
	}
	public double[,] ToArray() {
		// Builds a row-major .NET array, so res[i, j] matches this[i, j].
		double[,] res = new double[rowCount, colCount];
		for (int i = 0; i < rowCount; i++)
			for (int j = 0; j < colCount; j++)
				res[i, j] = this[i, j];
		return res;
	}
	/// <summary>
	/// Returns elements in storage order: 2 x 2 [a b; c d] yields [a c b d].
	/// </summary>
	public double[] ToVector() {
		double[] res = new double[Count];
		for (int i = 0; i < Count; i++)
			res[i] = this[i];
		return res;
	}
	/// <summary>
	/// GetUpperBound + 1 is each dimension's length, so the matrix takes the array's shape.
	/// </summary>
	public void FromArray(double[,] a) {
		Resize(a.GetUpperBound(0) + 1, a.GetUpperBound(1) + 1);
		for (int rw = 0; rw < rowCount; rw++)
			for (int cl = 0; cl < colCount; cl++)
				this[rw, cl] = a[rw, cl];
	}
	/// <summary>
	/// Always yields a column vector of the array's length.
	/// </summary>
	public void FromVector(double[] a) {
		Resize(a.GetUpperBound(0) + 1, 1);
		for (int i = 0; i < Count; i++)
			this[i] = a[i];
	}
	public Matrix GetRow(int row) {
		return GetRows(row, row);
	}
	/// <summary>
	/// Both ends are included: GetRows(2, 4) returns 3 rows, and GetRow(r) a 1 x colCount matrix.
	/// </summary>
	public Matrix GetRows(int startRow, int endRow) {
		int newRows = endRow - startRow + 1; // inclusive!
		Matrix res = new Matrix(newRows, colCount);
		for (int row = 0; row < newRows; row++)
			for (int col = 0; col < colCount; col++)
				res[row, col] = this[row + startRow, col];
		return res;
	}
	/// <summary>
	/// Indices are read in storage order and truncated to int; a repeated index copies the same row
	/// again.
	/// </summary>
	public Matrix GetRows(Matrix rowIndices) {
		Matrix res = new Matrix(rowIndices.Count, colCount);
		for (int row = 0; row < rowIndices.Count; row++)
			for (int col = 0; col < colCount; col++)
				res[row, col] = this[(int)rowIndices[row], col];
		return res;
	}
	public Matrix GetCol(int col) {
		return GetCols(col, col);
	}
	/// <summary>
	/// Inclusive range as in GetRows: GetCols(1, 2) returns 2 columns.
	/// </summary>
	public Matrix GetCols(int startCol, int endCol) {
		int c = endCol - startCol + 1;
		Matrix res = new Matrix(rowCount, c);
		for (int i = 0; i < rowCount; i++)
			for (int j = 0; j < c; j++)
				res[i, j] = this[i, j + startCol];
		return res;
	}
	/// <summary>
	/// An empty matrix sums to 0.
	/// </summary>
	public double Sum() {
		double res = 0;
		for (int i = 0; i < Count; i++)
			res += this[i];
		return res;
	}
	public void Set(double val) {
		for (int i = 0; i < rowCount; i++)
			for (int j = 0; j < colCount; j++)
				this[i, j] = val;
	}
	public double SumRow(int rownr) {
		double res = 0;
		for (int j = 0; j < colCount; j++)
			res += this[rownr, j];
		return res;
	}
	public double SumCol(int colnr) {
		double res = 0;
		for (int i = 0; i < rowCount; i++)
			res += this[i, colnr];
		return res;
	}
	public Matrix SumCols() {
		// The result has one row, so linear index col is position (0, col).
		Matrix r = new Matrix(1, colCount);
		for (int row = 0; row < rowCount; row++)
			for (int col = 0; col < colCount; col++)
				r[col] += this[row, col];
		return r;
	}
	/// <summary>
	/// With zero rows each mean is 0/0, which is NaN.
	/// </summary>
	public Matrix MeanCols() {
		Matrix r = SumCols();
		for (int col = 0; col < colCount; col++)
			r[col] = r[col] / rowCount;
		return r;
	}

	/// <summary>
	/// Wraps the scalar in a 1 x 1 matrix and returns the single result.
	/// </summary>
	public static double Interp1(Matrix x, Matrix y, double xi) {
		Matrix xim = new Matrix(1);
		xim[0] = xi;
		Matrix res = Interp1(x, y, xim);
		return res[0];
	}
	/// <summary>
	/// x holds ascending sample points, one per row of y; each xi value, in storage order, becomes
	/// a result row with y.colCount columns. Example: x [0 10 20], y column [0 100 400] and xi 15
	/// give insIndex 2 and 100 + 5*300/10 = 250.
	/// </summary>
	public static Matrix Interp1(Matrix x, Matrix y, Matrix xi) {
		// works only if x is either a nx1 or 1xn matrix!
		if (x.Count != y.rowCount) {
			throw new Exception("Dimension mismatch vector X during interpolation");
		}
		Matrix res = new Matrix(xi.Count, y.colCount);
		for (int row = 0; row < res.rowCount; row++) {
			for (int col = 0; col < res.colCount; col++) {
				if (xi[row] < x[0]) {
					throw new Exception("Xi-value smaller than all values in X");
				}
				if (xi[row] > x[x.Count - 1]) {
					throw new Exception("Xi-value greater than all values in X");
				}
				// Search the insertion index:
				int insIndex = 0;
				for (int i = 0; i < x.Count; i++) {
					if (x[i] >= xi[row]) {
						insIndex = i;
						break;
					}
				}
				// When xi equals x[0] the search stops at index 0, priorIndex equals it, and y's
				// first row is returned unchanged.
				int priorIndex = Math.Max(0, insIndex - 1);
				if (priorIndex == insIndex)
					res[row, col] = y[priorIndex, col];
				else
					res[row, col] = y[priorIndex, col] + (xi[row] - x[priorIndex]) * (y[insIndex, col] - y[priorIndex, col]) / (x[insIndex] - x[priorIndex]);
			}
		}
		return res;
	}
	/// <summary>
	/// Interpolation with large speed gain if the xi values are specified in ascending order.
	/// </summary>
	public static Matrix resample(Matrix x, Matrix y, Matrix xi) {
		// works only if x is either a nx1 or 1xn matrix!
		if (x.Count != y.rowCount) {
			throw new Exception("Dimension mismatch vector X during resampling");
		}
		Matrix res = new Matrix(xi.Count, y.colCount);
		// The search resumes at the previous insertion index, so xi must be ascending: a smaller
		// xi after a larger one would be matched in the later interval. Otherwise the results
		// match Interp1.
		int lastInsIndex = 0;
		for (int row = 0; row < res.rowCount; row++) {
			for (int col = 0; col < res.colCount; col++) {
				if (xi[row] < x[0]) {
					throw new Exception("Xi-value smaller than all values in X");
				}
				if (xi[row] > x[x.Count - 1]) {
					throw new Exception("Xi-value greater than all values in X");
				}
				// Search the insertion index:
				int insIndex = lastInsIndex;
				for (int i = lastInsIndex; i < x.Count; i++) {
					if (x[i] >= xi[row]) {
						insIndex = i;
						lastInsIndex = i;
						break;
					}
				}
				int priorIndex = Math.Max(0, insIndex - 1);
				if (priorIndex == insIndex)
					res[row, col] = y[priorIndex, col];
				else
					res[row, col] = y[priorIndex, col] + (xi[row] - x[priorIndex]) * (y[insIndex, col] - y[priorIndex, col]) / (x[insIndex] - x[priorIndex]);
			}
		}
		return res;
	}

	/// <summary>
	/// x gives sample points along z's columns and y along its rows; the result has one row per yi
	/// and one column per xi. Each point uses the same insertion search as Interp1, then
	/// interpolates along x in rows r1 and a and finally along y.
	/// </summary>
	public static Matrix Interp2(Matrix x, Matrix y, Matrix z, Matrix xi, Matrix yi) {
		// there seems to be no difference between interp2 and the gridded form, but only one 
		// is provided for simplicity.
		Matrix res = new Matrix(yi.Length, xi.Length);
		for (int row = 0; row < res.rowCount; row++) {
			for (int col = 0; col < res.colCount; col++) {
				if (xi[col] < x[0]) {
					throw new Exception("Xi-value smaller than all values in X");
				}
				if (xi[col] > x[x.Count - 1]) {
					throw new Exception("Xi-value greater than all values in X");
				}
				if (yi[row] < y[0]) {
					throw new Exception("Yi-value smaller than all values in Y");
				}
				if (yi[row] > y[y.Count - 1]) {
					throw new Exception("Yi-value greater than all values in Y");
				}

				// Search the insertion indices:
				int a = 0;
				for (int i = 0; i < y.Count; i++) {
					if (y[i] >= yi[row]) {
						a = i;
						break;
					}
				}
				int r1 = Math.Max(0, a - 1);
				int b = 0;
				for (int i = 0; i < x.Count; i++) {
					if (x[i] >= xi[col]) {
						b = i;
						break;
					}
				}
				int c1 = Math.Max(0, b - 1);
				// One dimensional interpolation formula
				double x1 = x[c1];
				double x2 = x[b];
				double y1 = y[r1];
				double y2 = y[a];
				double z11 = z[r1, c1];
				double z21 = 0;
				try {
					z21 = z[a, c1];
				} catch {
					Console.WriteLine(a);
				}
				double z12 = z[r1, b];
				double z22 = z[a, b];

				// the z at xi  and y1
				double zRow1 = z11;
				// the z at xi  and y2
				double zRow2 = z21;
				if (c1 != b) {
					zRow1 = z11 + (xi[col] - x1) * (z12 - z11) / (x2 - x1);
					zRow2 = z21 + (xi[col] - x1) * (z22 - z21) / (x2 - x1);
				}
				if (r1 != a)
					res[row, col] = zRow1 + (yi[row] - y1) * (zRow2 - zRow1) / (y2 - y1);
				else
					res[row, col] = zRow1;
			}
		}
		return res;
	}
	/// <summary>
	/// Simple wrapper for scalars
	/// </summary>
	public static double Interp2(Matrix x, Matrix y, Matrix z, double xi, double yi) {
		// Same range checks, insertion search and bilinear formula as the grid form, for one
		// point.
		if (xi < x[0]) {
			throw new Exception("Xi-value smaller than all values in X");
		}
		if (xi > x[x.Count - 1]) {
			throw new Exception("Xi-value greater than all values in X");
		}
		if (yi < y[0]) {
			throw new Exception("Yi-value smaller than all values in Y");
		}
		if (yi > y[y.Count - 1]) {
			throw new Exception("Yi-value greater than all values in Y");
		}
		// Search the insertion indices:
		int a = 0;
		for (int i = 0; i < y.Count; i++) {
			if (y[i] >= yi) {
				a = i;
				break;
			}
		}
		int r1 = Math.Max(0, a - 1);
		int b = 0;
		for (int i = 0; i < x.Count; i++) {
			if (x[i] >= xi) {
				b = i;
				break;
			}
		}
		int c1 = Math.Max(0, b - 1);
		// One dimensional interpolation formula
		double x1 = x[c1];
		double x2 = x[b];
		double y1 = y[r1];
		double y2 = y[a];
		double z11 = z[r1, c1];
		double z21 = z[a, c1];
		double z12 = z[r1, b];
		double z22 = z[a, b];

		// the z at xi  and y1
		double zRow1 = z11;
		// the z at xi  and y2
		double zRow2 = z21;
		if (c1 != b) {
			zRow1 = z11 + (xi - x1) * (z12 - z11) / (x2 - x1);
			zRow2 = z21 + (xi - x1) * (z22 - z21) / (x2 - x1);
		}
		if (r1 != a)
			return zRow1 + (yi - y1) * (zRow2 - zRow1) / (y2 - y1);
		else
			return zRow1;
	}

	public int RowCount { get { return rowCount; } }
	public int ColCount { get { return colCount; } }
	/// <summary>
	/// The longer side, which is the element count of a row or column vector.
	/// </summary>
	public int Length { get { return Math.Max(rowCount, colCount); } }
	public int Count { get { return data.Count; } }


	/// <summary>
	/// Returns a scaled copy and leaves m unchanged; Multiply does the same, MultiplyThis scales in
	/// place.
	/// </summary>
	public static Matrix operator *(Matrix m, double x) {
		Matrix r = m.Clone();
		for (int i = 0; i < r.Count; i++)
			r[i] *= x;
		return r;
	}
	public void MultiplyThis(double x) {
		for (int i = 0; i < Count; i++)
			this[i] *= x;
	}
	public void MultiplyThis(double x, int col) {
		for (int i = 0; i < rowCount; i++)
			this[i, col] *= x;
	}
	public Matrix Multiply(double x) {
		Matrix res = Clone();
		for (int i = 0; i < Count; i++)
			res[i] *= x;
		return res;
	}
	/// <summary>
	/// Add rows to matrix. The dimension of the added rows must match the existing rows!
	/// </summary>
	public void AddRows(Matrix m) {
		// int.MaxValue is clamped to rowCount by insRows, so the rows are appended.
		insRows(m, int.MaxValue);
	}
	/// <summary>
	/// m must have as many columns; row is clamped to 0..rowCount and m's rows are placed before
	/// it.
	/// </summary>
	public void insRows(Matrix m, int row) {
		if (m.colCount != colCount)
			throw new Exception("Matrix '" + m.name + "' must have the same number of colums");
		row = Math.Min(Math.Max(row, 0), rowCount);
		List<double> tmpVector = new List<double>(m.rowCount);
		for (int i = 0; i < m.rowCount; i++)
			tmpVector.Add(0.0);
		// Columns go last to first, so each insertion shifts only later columns and the offsets
		// col*rowCount of earlier ones, under the old rowCount, stay valid. Example: [a c b d] (2
		// x 2) with m = [x y] at row 1 becomes [a c b y d], then [a x c b y d], a 3 x 2 matrix.
		for (int col = colCount - 1; col >= 0; col--) {
			data.InsertRange(col * rowCount + row, tmpVector);
			for (int mrow = 0; mrow < m.rowCount; mrow++)
				data[col * rowCount + row + mrow] = m.data[col * m.rowCount + mrow];
		}
		rowCount += m.RowCount;
	}
	/// <summary>
	/// In column-major storage each column is one block, so m's whole list goes in at col*rowCount,
	/// ahead of column col.
	/// </summary>
	public void insCols(Matrix m, int col) {
		if (m.rowCount != rowCount)
			throw new Exception("Matrix '" + m.name + "' must have the same number of rows");
		col = Math.Min(Math.Max(col, 0), colCount);
		data.InsertRange(col * rowCount, m.data);
		colCount += m.colCount;
	}
	/// <summary>
	/// Builds an nrow x colCount matrix of zeros and inserts it; a negative beforeRow is clamped to
	/// 0 by insRows.
	/// </summary>
	public void insEmptyRows(int nrow, int beforeRow) {
		if (beforeRow > rowCount)
			throw new Exception("Matrix '" + name + "' you seem to want to insert before a row that doesn't exist");
		Matrix m = new Matrix("dummy");
		m.Resize(nrow, this.colCount);
		insRows(m, beforeRow);
	}
	/// <summary>
	/// Running sums down each column from column 1 on, so [1 2 3] becomes [1 3 6]; both loops start
	/// at column 1, and column 0 of the result keeps its zeros.
	/// </summary>
	public Matrix Cumsum() {
		Matrix r = new Matrix(rowCount, colCount, name);
		for (int col = 1; col < colCount; col++)
			r[0, col] = this[0, col];
		for (int row = 1; row < rowCount; row++)
			for (int col = 1; col < colCount; col++)
				r[row, col] = r[row - 1, col] + this[row, col];
		return r;
	}
	/// <summary>
	/// rowCount / n rounds down, so trailing rows that do not fill a block are ignored: 7 rows with
	/// n 3 average rows 0-2 and 3-5 and skip row 6. n 0 throws DivideByZeroException.
	/// </summary>
	public Matrix blockmean(int n) {
		int blockCount = rowCount / n;
		Matrix r = new Matrix(blockCount, colCount, name);
		for (int c = 0; c < colCount; c++) {
			for (int block = 0; block < blockCount; block++) {
				double sum = 0;
				for (int row = 0; row < n; row++)
					sum += this[block * n + row, c];
				r[block, c] = sum / n;
			}
		}
		return r;
	}
	public Matrix blocksum(int n) {
		// n is capped at rowCount, so a block larger than the matrix sums all rows into a single
		// row; leftover rows are dropped as in blockmean.
		n = Math.Min(n, rowCount);
		if (n > rowCount)
			error("Blockmean: block > rowcount");

		int blockCount = rowCount / n;
		Matrix r = new Matrix(blockCount, colCount, name);
		for (int c = 0; c < colCount; c++) {
			for (int block = 0; block < blockCount; block++) {
				double sum = 0;
				for (int row = 0; row < n; row++)
					sum += this[block * n + row, c];
				r[block, c] = sum;
			}
		}
		return r;
	}
	/// <summary>
	/// Running mean with a half-width of ceil(width/2) in each column, limited so that one whole
	/// window fits in the rows. Width 3 gives cntr 2 and a 5-point window in the interior.
	/// </summary>
	public Matrix vgem(int width) {
		Matrix r = this.Clone();
		int rw = r.rowCount;
		for (int targetCol = 0; targetCol < this.colCount; targetCol++) {
			// Use center first:
			int cntr = Convert.ToInt32(Math.Ceiling(width / 2.0));
			// A width of 0 or less returns null for the whole call.
			if (cntr <= 0)
				return null;
			// Caps cntr at floor((rw - 1)/2); with 1 or 2 rows cntr becomes 0 and the column is
			// returned unchanged.
			if (cntr > (rw - 1) / 2.0)
				cntr = Convert.ToInt32(Math.Floor((rw - 1) / 2.0));
			// Top edge: row 0 averages only rows 0..cntr.
			double sum = 0;
			for (int rc = 0; rc <= cntr; rc++)
				sum += this[rc, targetCol] / (cntr + 1);
			r[0, targetCol] = sum;

			// Each step adds row cntr + i to a growing window of cntr + i + 1 rows. With values [1
			// 2 3 4 5] and width 3 (cntr 2): r0 = 2, r1 = 2.5, r2 = 3.
			for (int i = 1; i <= cntr; i++) {
				r[i, targetCol] = (r[i - 1, targetCol] * (cntr + i) +
					this[cntr + i, targetCol]) / (cntr + i + 1);
			}

			// Interior rows slide a full 2*cntr + 1 window, adding one row below and dropping one
			// above.
			for (int i = cntr + 1; i <= rw - cntr - 1; i++) {
				r[i, targetCol] = r[i - 1, targetCol] + (this[i + cntr, targetCol] - this[i - cntr - 1, targetCol]) / (2 * cntr + 1);
			}

			// At the bottom edge the window shrinks by one row at each step, and windowLength counts
			// it down.
			int windowLength = cntr * 2 + 1;
			// Continuing the example: r3 = (3*5 - 1)/4 = 3.5 and r4 = (3.5*4 - 2)/3 = 4.
			for (int i = rw - cntr; i < rw; i++) {
				r[i, targetCol] = (r[i - 1, targetCol] * windowLength - this[i - cntr - 1, targetCol]) / (windowLength - 1);
				windowLength--;
			}
		}
		return r;
	}
}
}
