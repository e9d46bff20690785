/*
 * Keeps one year of a time series in fixed slots of interval seconds. The data is held as a
 * two-column matrix: column 0 is the running mean of the values added to a slot, and column 1 is
 * the number of values added. The constructor loads the file storage{year}_{name}.txt or creates a
 * zero matrix, add updates slots in memory, and only save writes them back. get cuts a window that
 * may reach into the neighbouring years' files, fills gaps by linear interpolation and resamples
 * to the requested step, returning null on too much missing data.
 */
using System;
using System.IO;

namespace ElreNia {
    public class Storage {
        string name;
        string fileName;
        int year;
        DateTime refTime;
        int interval;
        int count;
        double maxMissing;
        Matrix data;

        /// <param name="interval">interval in seconds</param>
        /// <param name="maxMissing">maximum percentage that may be missing</param>
        public Storage(int interval, string name, int year, double maxMissing) {
            this.interval = interval;
            this.name = name;
            this.year = year;
            // Kept as a fraction, so 100 becomes 1.0 and get then accepts any share of missing
            // slots.
            this.maxMissing = maxMissing/100.0;
            if (DateTime.IsLeapYear(year)) {
                // For example, interval 600 in a non-leap year gives 31536000 / 600 = 52560 slots.
                count = (60 * 60 * 24 * 366) / interval;
            } else {
                count = (60 * 60 * 24 * 365) / interval;
            }
            refTime = new DateTime(year, 1, 1);
            fileName = getFileName(name, year);
            load();
        }

        public void add(DateTime time, double value) {
            int k = getIndex(refTime, time);
            // Incremental mean: a slot holding mean 2 from one value gets value 4 as (2*1 + 4)/2 =
            // 3, with a count of 2.
            data[k, 0] = (data[k, 0] * data[k, 1] + value) / (data[k, 1] + 1);
            data[k, 1] = data[k, 1] + 1;            
        }

        public Matrix get(DateTime starttime, DateTime endtime, int interv) {
            int startindex = getIndex(refTime, starttime);
            int endindex = getIndex(refTime, endtime);
            
            // Neighbouring years are appended or prepended to a copy, so a window may cross the year
            // boundary while the year's own data keeps its rows; indices shift by the length of
            // the previous year when it goes in front.
            Matrix all = data.Clone();
            if (endindex >= this.count) {
                all.insRows(load(year + 1), all.RowCount);
            }
            if (startindex < 0) {
                Matrix previous = load(year - 1);
                all.insRows(previous, 0);
                startindex = startindex + previous.RowCount;
                endindex = endindex + previous.RowCount;
            }

            Matrix temp = all.GetRows(startindex, endindex);
            // A window must start and end on a real value for the interpolation, so an empty first
            // slot is replaced by the first filled slot of the window.
            if (temp[0, 1] <= 0) {
                for (int i = 0; i < temp.RowCount; i++) {
                    if (temp[i, 1] > 0) {
                        temp[0, 0] = temp[i, 0];
                        temp[0, 1] = temp[i, 1];
                        break;
                    }
                }
                if (temp[0, 1] <= 0) {
                    error("Cannot find replacement for missing value at startdate");
                    return null;
                }
            }
            int last = temp.RowCount - 1; //de index van de laatste rij
            if (temp[last, 1] <= 0) {
                // Walks from the last row down to row 0.
                for (int i = last; i > last - temp.RowCount; i--) {
                    if (temp[i, 1] > 0) {
                        temp[last, 0] = temp[i, 0];
                        temp[last, 1] = temp[i, 1];
                        break;
                    }
                }
                if (temp[last, 1] <= 0) {
                    error("Cannot find replacement for missing value at enddate");
                    return null;
                }
            }
            int countData = 0;
            for (int i = 0; i < temp.RowCount; i++) {
                if (temp[i, 1] > 0) countData++;
            }
            // For example, 7 filled slots out of 10 with maxMissing 0.2 gives 0.7 < 0.8, so the
            // window is rejected.
            if ((System.Convert.ToDouble(countData) / temp.RowCount) < (1 - maxMissing)) {
                error(string.Format("more than {0}/% missing data", maxMissing * 100));
                return null;
            }

            Matrix x = new Matrix(countData);
            Matrix y = new Matrix(countData);
            int point = 0;
            for (int i = 0; i < temp.RowCount; i++) {
                if (temp[i, 1] > 0) {
                    // x holds slot positions, not times, so the targets built below are in the
                    // same slot units.
                    x[point] = startindex + i;
                    y[point] = temp[i, 0];
                    point++;
                }
            }
            if (interv <= interval) {
                int num = interval / interv;
                // For example, interval 600 and interv 60 give num = 10, so 3 rows yield 21 points
                // at steps of 0.1 slot. The step count is integer division, so an interv that does
                // not divide interval leaves out part of the window.
                Matrix xi = new Matrix(temp.RowCount * num - num + 1);
                for (int i = 0; i < xi.Length; i++) {
                    xi[i] = startindex + i * (System.Convert.ToDouble(interv) / interval);
                }
                return Matrix.Interp1(x, y, xi);
            } else {
                Matrix xi = new Matrix(temp.RowCount);
                for (int i = 0; i < xi.Length; i++) {
                    xi[i] = startindex + i;
                }
                // Interpolates every slot and then averages groups of interv / interval rows, for
                // example 3600 / 600 = 6 rows per hour.
                return Matrix.Interp1(x, y, xi).blockmean(interv / interval);
            }
        }

        private void error(string msg) {
            Console.WriteLine("Storage '{0}' {1}: {2}", name, year, msg);
        }

        private string getFileName(string name, int year) {
            return string.Format("storage{0}_{1}.txt", year, name);
        }

        private void load() {
            if (data == null)
                data = new Matrix(string.Format("Storage data of '{0}' {1}", name, year));
            if (File.Exists(fileName)) {
                data.Load(fileName);
                // A row count other than count means the file was written with another interval or
                // covers a different year length.
                if (data.RowCount != count)
                    throw new Exception(string.Format("Storage object tries to load '{0}' which has a different interval", fileName));
            } else {
                data.Resize(count, 2);
                Console.WriteLine("{0} with {1} lines created", fileName, count);
            }
        }

        private Matrix load(int yr) {
            Matrix temp = new Matrix(string.Format("Storage data of '{0}' {1}", name, yr));
            int cnt;
            if (DateTime.IsLeapYear(yr)) {
                cnt = (60 * 60 * 24 * 366) / interval;
            } else {
                cnt = (60 * 60 * 24 * 365) / interval;
            }

            string fn = getFileName(name, yr);
            if (File.Exists(fn)) {
                temp.Load(fn);
                if (temp.RowCount != cnt)
                    throw new Exception(string.Format("Storage object tries to load '{0}' which has a different interval", fn));
            } else {
                // Absent neighbour years give zero counts, so their slots count as missing, and no
                // file is written for them.
                temp.Resize(cnt, 2);
            }
            return temp;
        }

        public void save() {
            data.Save(fileName, Matrix.SaveFormat.General);
        }

        private int getIndex(DateTime refTime, DateTime time) {
            // Times before 1 January give negative indices, and times in the next year give
            // indices of count or more, which is how get detects that a window crosses the year
            // boundary.
            return System.Convert.ToInt32(Math.Floor(time.Subtract(refTime).TotalSeconds / interval));
        }
    }
}
