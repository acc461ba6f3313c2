/*
 * Runs Import_sales.exe under mono as a separate process after writing a config.ini that names a
 * fresh dealer and the file to import; each test checks the exit code and the rows the process
 * left in the etraxsales catalog.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ImportSales.Tests
{
    // Import_sales.exe started as its users start it, on the config.ini that the test writes.
    public class ImporterTests
    {
        static int Import(string dealer, string loc)
        {
            Setup.WriteIni("Name=" + dealer, "LOC=" + loc);
            // With UseShellExecute off the child inherits this process's environment, including
            // the WINDOWS_DRIVE_ROOT that Setup's static constructor set before WriteIni ran; the
            // path is quoted for folders with spaces.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Import_sales.exe") + "\"") { UseShellExecute = false };
            using (var process = Process.Start(start))
            {
                // Waits with no time limit.
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void Csv_ImportsEachOpportunityInTenMinuteWindowsWithIdsCountingOn()
        {
            string dealer = Setup.NewDealer();
            // After the header, 300 over a count of 3 gives three rows of 100 and 50 over 2 gives
            // two of 25, in ten-minute windows, with cust_id running 2 to 6 across both lines.
            Assert.Equal(0, Import(dealer, Setup.TempFile("sales.csv", "showroom,emp,date,dollars,count\n1,\"E7\",12/13/2026 09:00,300,3\n2,E8,12/14/2026 10:30,50,2\n")));
            Assert.Equal(new[]
            {
                "1|E7|12/13/2026 09:00:00|12/13/2026 09:10:00|100|2",
                "1|E7|12/13/2026 09:10:00|12/13/2026 09:20:00|100|3",
                "1|E7|12/13/2026 09:20:00|12/13/2026 09:30:00|100|4",
                "2|E8|12/14/2026 10:30:00|12/14/2026 10:40:00|25|5",
                "2|E8|12/14/2026 10:40:00|12/14/2026 10:50:00|25|6",
            }, Setup.Opportunities("etraxsales", dealer));
        }

        [Fact]
        public void Xlsx_ImportsEachRowInFiveMinuteWindowsWithGapsFromMidnight()
        {
            string dealer = Setup.NewDealer();
            // Each line starts at midnight with five-minute windows ten minutes apart, and cust_id
            // restarts at 1 for each line.
            Assert.Equal(0, Import(dealer, Setup.DataFile("sales.xlsx")));
            Assert.Equal(new[]
            {
                "1|E7|12/13/2026 00:00:00|12/13/2026 00:05:00|100|1",
                "1|E7|12/13/2026 00:10:00|12/13/2026 00:15:00|100|2",
                "1|E7|12/13/2026 00:20:00|12/13/2026 00:25:00|100|3",
                "2|E8|12/14/2026 00:00:00|12/14/2026 00:05:00|25|1",
                "2|E8|12/14/2026 00:10:00|12/14/2026 00:15:00|25|2",
            }, Setup.Opportunities("etraxsales", dealer));
        }

        [Fact]
        public void Csv_CountOfZeroWritesNothingAndABadLineEndsTheImport()
        {
            string dealer = Setup.NewDealer();
            // The count of 0 writes no row, the line holding "not a date" ends the import with
            // exit code 1, and the line after it is never written.
            Assert.Equal(1, Import(dealer, Setup.TempFile("sales.csv", "header\n1,E7,12/13/2026 09:00,100,1\n2,E8,12/13/2026 10:00,100,0\n3,E9,not a date,100,1\n4,E10,12/13/2026 11:00,100,1\n")));
            Assert.Equal(new[] { "1|E7|12/13/2026 09:00:00|12/13/2026 09:10:00|100|2" }, Setup.Opportunities("etraxsales", dealer));
        }

        [Fact]
        public void CapitalExtension_ImportsNothing()
        {
            string dealer = Setup.NewDealer();
            // The extension check tells .CSV from .csv: exit code 0 with nothing written.
            Assert.Equal(0, Import(dealer, Setup.TempFile("sales.CSV", "header\n1,E7,12/13/2026 09:00,100,1\n")));
            Assert.Empty(Setup.Opportunities("etraxsales", dealer));
        }
    }
}
