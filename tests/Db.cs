/*
 * Shared test helpers: Fresh drops and rebuilds capacitor_test from schema.sql and runs a test's
 * setup SQL, Run starts the built program as its own dotnet process, and Rows, Numbers, Texts and
 * Rounded read results back. Every test class uses the same database, so test parallelization is
 * turned off for the assembly.
 */
using System.Diagnostics;
using capacitor_alone_dll;
using MySql.Data.MySqlClient;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CapacitorTests
{
    // A fresh capacitor_test database from db/schema.sql, and the program run on it as a user runs it
    static class Db
    {
        public const string Connect = "Server=127.0.0.1;Database=capacitor_test;Uid=capacitor;Pwd=capacitor";

        /// <summary>
        /// Day(-1) is yesterday and Day(0) today, in the yyyy/MM/dd form the date columns are
        /// compared with.
        /// </summary>
        public static string Day(int days) => DateTime.Now.AddDays(days).ToString("yyyy/MM/dd");

        // A day of this month other than today: the last scores are from this month, so no RC baseline is made
        public static string ThisMonth => new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day == 1 ? 2 : 1).ToString("yyyy/MM/dd");

        public static string LastMonth => DateTime.Now.AddMonths(-1).ToString("yyyy/MM/dd");

        public static void Fresh(string sql)
        {
            // No database is named in this string, so the drop also works when capacitor_test does
            // not exist yet.
            using (MySqlConnection conn = new("Server=127.0.0.1;Uid=capacitor;Pwd=capacitor"))
            {
                conn.Open();
                new MySqlCommand("DROP DATABASE IF EXISTS capacitor_test; CREATE DATABASE capacitor_test;", conn).ExecuteNonQuery();
            }
            using (MySqlConnection conn = new(Connect))
            {
                // The schema runs before the setup SQL, whose UPDATEs change rows the schema
                // already holds.
                new MySqlScript(conn, File.ReadAllText("schema.sql")).Execute();
                conn.Open();
                new MySqlCommand(sql, conn).ExecuteNonQuery();
            }
        }

        public static List<object[]> Rows(string sql)
        {
            List<object[]> rows = new();
            using MySqlConnection conn = new(Connect);
            conn.Open();
            using MySqlDataReader reader = new MySqlCommand(sql, conn).ExecuteReader();
            while (reader.Read())
            {
                object[] row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            return rows;
        }

        public static double[] Numbers(string sql) => Rows(sql).Select(row => Convert.ToDouble(row[0])).ToArray();

        /// <summary>
        /// Six decimals, so computed scores compare equal with expected ones; values other than
        /// double pass through unchanged.
        /// </summary>
        public static object[] Rounded(object[] row) => row.Select(value => value is double d ? Math.Round(d, 6) : value).ToArray();

        public static string[] Texts(string sql) => Rows(sql).Select(row => (string)row[0]).ToArray();

        // Runs the built program in its own process and folder; returns its exit code and its log
        public static (int, string) Run(params string[] args)
        {
            // A new folder for each run, so the appended Capacitor.log holds only this run.
            string folder = Directory.CreateTempSubdirectory().FullName;
            ProcessStartInfo start = new("dotnet") { WorkingDirectory = folder, RedirectStandardError = true };
            start.ArgumentList.Add(typeof(Capacitor).Assembly.Location);
            args.ToList().ForEach(start.ArgumentList.Add);
            using Process process = Process.Start(start)!;
            // Stderr is read to its end before waiting, so a full pipe cannot stall the child
            // process.
            string error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            string log = Path.Combine(folder, "Capacitor.log");
            // Stderr comes first, so usage text starts the output.
            return (process.ExitCode, error + (File.Exists(log) ? File.ReadAllText(log) : ""));
        }

        public static void RunScoring(params string[] ip)
        {
            (int code, string log) = Run(new[] { Connect }.Concat(ip).ToArray());
            Assert.True(code == 0, log);
            Assert.DoesNotContain("Error", log);
        }
    }
}
