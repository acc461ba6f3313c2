/*
 * Helpers shared by both test classes: the static constructor creates the folder for config.ini
 * under Drive and points WINDOWS_DRIVE_ROOT at Drive before any member is used, WriteIni and
 * TempFile put files there, and Query runs parameterised SQL against a catalog chosen per call,
 * with Opportunities reading back what an import wrote.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using Xunit;

// The tests share config.ini, the database and the WinForms message loop.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ImportSales.Tests
{
    // config.ini under a drive folder of the tests' own, and the database through the SQL Server stand-in.
    static class Setup
    {
        public static readonly string Drive = Path.Combine(Path.GetTempPath(), "importsales-tests");
        public static readonly string Ini = Path.Combine(Drive, "Program Files", "importRallato", "config.ini");

        static Setup()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Ini));
            // Set on this process, so Form1 in the tests sees it and a started Import_sales.exe
            // inherits it.
            Environment.SetEnvironmentVariable("WINDOWS_DRIVE_ROOT", Drive);
        }

        /// <summary>
        /// With no lines the file holds only the [Info] header, so every key is missing; each call
        /// replaces the previous test's file.
        /// </summary>
        public static void WriteIni(params string[] lines) =>
            File.WriteAllText(Ini, "[Info]\n" + string.Join("\n", lines) + "\n");

        /// <summary>
        /// Overwrites any earlier file of the same name.
        /// </summary>
        public static string TempFile(string name, string text)
        {
            string path = Path.Combine(Drive, name);
            File.WriteAllText(path, text);
            return path;
        }

        public static string DataFile(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);

        // A dealer id of its own for each test, so that runs need no clean database.
        public static string NewDealer() => "T" + Guid.NewGuid().ToString("N").Substring(0, 8);

        // Each row's columns joined with '|'.
        public static List<string> Query(string catalog, string sql, params string[] values)
        {
            var rows = new List<string>();
            // Keeps the server and credentials of the connect string in the app config and swaps
            // only the catalog, so one helper reads both etaltator and etraxsales.
            var builder = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["connect"].ConnectionString) { InitialCatalog = catalog };
            using (var connection = new SqlConnection(builder.ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                // Values bind to @p0, @p1 and so on in order, as strings.
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                connection.Open();
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        var columns = new object[reader.FieldCount];
                        reader.GetValues(columns);
                        // Each value is joined through its ToString, so a DBNull becomes empty and
                        // datetimes take the current culture's format, which the tests' expected
                        // strings depend on.
                        rows.Add(string.Join("|", columns));
                    }
            }
            return rows;
        }

        /// <summary>
        /// Sorting by start time, then cust_id, gives a fixed order to compare against.
        /// </summary>
        public static List<string> Opportunities(string catalog, string dealer) => Query(catalog,
            "select showroom_id, emp_id, opp_start_datetime, opp_end_datetime, sale_amt, cust_id from opportunity where dealer_id = @p0 order by opp_start_datetime, cust_id", dealer);
    }
}
