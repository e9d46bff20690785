/*
 * Exercises Storage with 10-minute slots for 2007 and maxMissing 100: it adds seven values from
 * 00:00 to 01:00, saves them, and reads back 00:00 to 02:00 at hourly resolution.
 */
using System;

namespace ElreNia {
    public class StorageTest {

        public static void test() {
            Storage temp = new Storage(600, "test", 2007, 100);
            temp.add(new DateTime(2007, 1, 1, 0, 0, 0), 0.0);
            temp.add(new DateTime(2007, 1, 1, 0, 10, 0), 1.0);
            temp.add(new DateTime(2007, 1, 1, 0, 20, 0), 2.0);
            temp.add(new DateTime(2007, 1, 1, 0, 30, 0), 3.0);
            temp.add(new DateTime(2007, 1, 1, 0, 40, 0), 4.0);
            temp.add(new DateTime(2007, 1, 1, 0, 50, 0), 5.0);
            temp.add(new DateTime(2007, 1, 1, 1, 0, 0), 6.0);
            temp.save();

            DateTime t = new DateTime(2007, 1, 1, 0, 43, 0);
            DateTime start = new DateTime(t.Year, t.Month, t.Day, t.Hour, 0, 0, 0);
            // Slots after 01:00 are empty, so get copies the 01:00 value of 6 into the last row of
            // the window.
            DateTime end = new DateTime(t.Year, t.Month, t.Day, t.Hour + 2, 0, 0, 0);
            Matrix m = temp.get(start, end, 60 * 60);
            m.Display();
            Console.WriteLine("Finished");
            Console.ReadLine();
        }

    }
}
