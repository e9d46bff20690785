/*
 * Console self-checks for Matrix. Most checks build a small matrix from a literal array, apply one
 * operation, compare the result with a hand-made expected matrix through equals, and print "ok ->
 * name" or "failed -> name". test runs six of these checks in sequence and then blocks on
 * Console.ReadLine. The remaining methods only display results or write files, without judging
 * them.
 */
using System;

namespace ElreNia {
    public class MatrixTest {

        /// <summary>
        /// Each check prints its own verdict and none throws on failure, so a failed check does not
        /// stop the ones after it.
        /// </summary>
        public static void test() {
            testBlockmean();
            testDeleteRows();
            testClone();
            testResize();
            testInterp1();
            testTable2();
            Console.ReadLine();
        }

        /// <summary>
        /// The rows of b are inserted at index a.RowCount, which is the end of a, so the second
        /// Display shows five rows.
        /// </summary>
        public static void testInsRows() {
            Matrix a = new Matrix(3, 4);
            a.FillRandom();
            a.MultiplyThis(2.0);

            a.Display();
            Matrix b = new Matrix(2, 4);
            b.FillRandom();
            b.Display();
            a.insRows(b, a.RowCount);
            a.Display();
        }

        /// <summary>
        /// Writes test.bin to the working directory and loads it into an empty Matrix, so both
        /// displays should show the same values.
        /// </summary>
        public static void testSaveBin() {
            Matrix a = new Matrix(3, 4);
            a.FillRandom();
            a.Display();
            a.SaveBin("test.bin");
            Matrix b = new Matrix();
            b.LoadBin("test.bin");
            b.Display();
            Console.ReadLine();
        }

        public static void testBlockmean() {
            double[,] array = new double[,] { { 1, 2 }, { 3, 4 }, { 5, 6 }, { 7, 8 } };
            Matrix orig = new Matrix();
            orig.FromArray(array);
            // The expected matrix averages each pair of consecutive rows per column, for example
            // (1+3)/2 = 2 and (2+4)/2 = 3.
            Matrix result = orig.blockmean(2);

            double[,] a2 = new double[,] { { 2, 3 }, { 6, 7 } };
            Matrix m2 = new Matrix();
            m2.FromArray(a2);
            if (result.equals(m2))
                Console.WriteLine("ok -> blockmean");
            else
                Console.WriteLine("failed -> blockmean");
        }

        public static void testDeleteRows() {
            double[,] array = new double[,] { { 1, 2 }, { 3, 4 }, { 5, 6 }, { 7, 8 } };
            Matrix orig = new Matrix();
            orig.FromArray(array);
            // The expected result keeps rows 0 and 3, so the call removes rows 1 and 2.
            orig.deleteRows(1, 3);

            array = new double[,] { { 1, 2 }, { 7, 8 } };
            Matrix m2 = new Matrix();
            m2.FromArray(array);
            if (orig.equals(m2))
                Console.WriteLine("ok -> deleterows");
            else
                Console.WriteLine("failed -> deleterows");
        }

        public static void testClone() {
            double[,] array = new double[,] { { 1, 2 }, { 3, 4 }, { 5, 6 }, { 7, 8 } };
            Matrix orig = new Matrix();
            orig.FromArray(array);
            Matrix clone = orig.Clone();
            for (int i = 0; i < orig.RowCount; i++) {
                for (int j = 0; j < orig.ColCount; j++) {
                    if (orig[i, j] != clone[i, j]) {
                        Console.WriteLine("failed -> clone");
                        return;
                    }
                }
            }
            Console.WriteLine("ok -> clone");
        }

        public static void testResize() {
            double[,] array = new double[,] { { 1, 2 }, { 3, 4 } };
            Matrix orig = new Matrix();
            orig.FromArray(array);
            // Growing a 2x2 matrix to 4x3 must keep the old cell [1,1] = 4 and fill the new cell
            // [2,2] with 0.
            orig.Resize(4, 3);
            if (orig.RowCount != 4) {
                Console.WriteLine("failed -> resize");
                return;
            }
            if (orig.ColCount != 3) {
                Console.WriteLine("failed -> resize");
                return;
            }
            if (orig[1, 1] != 4) {
                Console.WriteLine("failed -> resize");
                return;
            }
            if (orig[2, 2] != 0) {
                Console.WriteLine("failed -> resize");
                return;
            }
            Console.WriteLine("ok -> resize");
        }

        public static void testInterp1() {
            double[] array;
            array = new double[2];
            array[1] = 1;
            Matrix x = new Matrix();
            x.FromVector(array);
            array = new double[2];
            array[0] = 5;
            array[1] = 10;
            Matrix y = new Matrix();
            y.FromVector(array);
            array = new double[2];
            array[0] = 0.11;
            array[1] = 0.72;
            Matrix xi = new Matrix();
            xi.FromVector(array);
            array = new double[2];
            array[0] = 5.55;
            array[1] = 8.6;
            Matrix expect = new Matrix();
            expect.FromVector(array);
            // The line through (0,5) and (1,10) has slope 5, so xi 0.11 gives 5 + 0.55 = 5.55 and
            // xi 0.72 gives 5 + 3.6 = 8.6.
            Matrix result = Matrix.Interp1(x, y, xi);
            if (result.equals(expect))
                Console.WriteLine("ok -> interp1");
            else
                Console.WriteLine("failed -> interp1");

        }
        public static void testTable2() {
            // The expected 2.5 is the mean of the four inner cells 1, 2, 3 and 4. Here 3.5 lies
            // midway between the column-0 values 3 and 4, and 1.5 lies midway between the row-0
            // values 1 and 2.
            double[,] array = new double[,] { { 0, 1, 2 }, { 3, 1, 2 }, { 4, 3, 4 } };
            Matrix xy = new Matrix();
            xy.FromArray(array);
            double result = xy.Table2(3.5, 1.5);
            if (result == 2.5)
                Console.WriteLine("ok -> table2");
            else
                Console.WriteLine("failed -> table2");
        }

        public static void test1() {
            // Column 0 of spec.dat gives the x positions and column 1 the values, which are
            // resampled at the points in x.dat.
            Matrix specx = new Matrix("spec");
            specx.Load("d:\\temp\\spec.dat");
            Matrix x = specx.GetCol(0);
            Matrix spec = specx.GetCol(1);
            Matrix xi = new Matrix("x");
            xi.Load("d:\\temp\\x.dat");
            Matrix yi = new Matrix("y");
            yi = Matrix.resample(x, spec, xi);
            yi.Save("d:\\temp\\y.dat");
        }
    }
}
