/*
 * Seeds the database, runs the program and checks the score rows it writes: a daily row for each
 * unit that has run, the cases that skip or rewrite a unit, and the monthly RC baseline, a
 * least-squares initial RC saved to rc_base that past rc_score values are rescored against.
 * Expected values are computed from the seeded numbers. One test calls Main twice in the test's
 * own process.
 */
using Xunit;
using static CapacitorTests.Db;

namespace CapacitorTests
{
    public class ScoringTests
    {
        [Fact]
        public void DailyScoring_AppendsTodaysScoresOfAnAxisThatHasRun()
        {
            // With 8760 hours and a score row from this month, a daily row is added but no
            // baseline is made.
            Fresh($@"UPDATE score_info_cu0_axis0 SET date_info='{ThisMonth}'; UPDATE run_time_info SET run_time_cu0_axis0=8760;
                INSERT INTO rc_info_0 (rc_time1) VALUES (1000), (950);
                INSERT INTO run_data_cu0_axis0 (date_info, r370_max) VALUES ('{Day(-2)}', 90), ('{Day(-1)}', 85), ('{Day(-1)}', 84);");

            RunScoring("127.0.0.1");

            // 8760/87600*10 = 1 point of time wear, scaled by 1-2^((85-93)/10) = 1-0.574 = 0.426,
            // so temp = 9.574; 85 is yesterday's highest, and Day(-2)'s 90 is not used.
            double temp = 10 - 8760.0 / 87600 * 10 * (1 - Math.Pow(2, (85 - 93) / 10.0));
            object[] row = Rows("SELECT rc_score, temp_score, ripple_score, sum_score, date_info, temp, runtime FROM score_info_cu0_axis0 WHERE record_num=2").Single();
            // Here the sum is 0.8*100 + 0.1*90 + 0.1*95.74 = 98.574.
            Assert.Equal(Rounded(new object[] { 100.0, temp / 0.1, 90.0, 80 + 9 + temp, Day(0), 85.0, 8760.0 }), Rounded(row));
        }

        [Fact]
        public void DailyScoring_Rules()
        {
            // axis0 has no run time, so its row 1 is rescored: 0.8*90 + 10 + 10 = 92.
            Fresh($@"UPDATE score_info_cu0_axis0 SET date_info='{ThisMonth}', rc_score=90, sum_score=90;
                UPDATE score_info_cu0_axis1 SET date_info='{ThisMonth}'; UPDATE score_info_cu0_rect SET date_info='{ThisMonth}';
                UPDATE score_info_cu1_axis0 SET date_info='{ThisMonth}';
                UPDATE run_time_info SET run_time_cu0_axis1=8760, run_time_cu0_rect=8760, run_time_cu1_axis0=8760, run_time_cu2_axis0=8760;
                UPDATE factor SET rect_factor_0=2;
                INSERT INTO run_data_cu0_axis1 (date_info, r370_max) VALUES ('{Day(-1)}', 90);
                INSERT INTO run_data_cu0_rect (date_info, r370_max) VALUES ('{Day(-1)}', 80);");

            // Arguments map by position to CU0, CU1 and CU2. At 8760 hours axis1, above 88
            // degrees, loses the whole point, 10-1 = 9, and a factor of 2 halves the ripple wear,
            // 10/2 = 5, giving 95.
            RunScoring("127.0.0.1", "", "127.0.0.1");

            // an axis with 0 hours gets its row 1 rewritten
            Assert.Equal(new object[] { 1, 90.0, 92.0, Day(0) }, Rounded(Rows("SELECT record_num, rc_score, sum_score, date_info FROM score_info_cu0_axis0").Single()));
            // above 88 degrees the whole wear of the hours counts; the ripple wear is divided by the CU's factor
            Assert.Equal(new object[] { 90.0, 95.0, 80 + 9.5 + 9.0 }, Rounded(Rows("SELECT temp_score, ripple_score, sum_score FROM score_info_cu0_axis1 WHERE record_num=2").Single()));
            // the rectifier, at 82 degrees or less, keeps its temperature score
            Assert.Equal(new object[] { 100.0, 95.0, 80 + 9.5 + 10.0 }, Rounded(Rows("SELECT temp_score, ripple_score, sum_score FROM score_info_cu0_rect WHERE record_num=2").Single()));
            // a CU without IP is left alone, and a CU already scored today gets no second row
            Assert.Equal(new[] { ThisMonth }, Texts("SELECT date_info FROM score_info_cu1_axis0"));
            Assert.Single(Rows("SELECT * FROM score_info_cu2_axis0"));
        }

        [Fact]
        public void MonthlyBaseline_StoresTheFittedInitialRcAndRescoresTheHistory()
        {
            // Asset 1's runtime_old of 500 joins the 10000 hours, and the earlier rc_origin point
            // sits at 4500+500 = 5000 hours.
            Fresh($@"UPDATE score_info_cu0_axis0 SET date_info='{LastMonth}';
                INSERT INTO score_info_cu0_axis0 (rc_score, temp_score, ripple_score, sum_score, date_info, display_sum) VALUES (97, 100, 100, 97.6, '{LastMonth}', 1000);
                UPDATE run_time_info SET run_time_cu0_axis0=10000; UPDATE asset SET runtime_old=500 WHERE number=1;
                INSERT INTO rc_info_0 (rc_time1) VALUES (1000), (950);
                INSERT INTO rc_origin (rc, runtime, runtime0, rc_name) VALUES (1000, 4500, 500, 'rc_info_0');
                UPDATE score_info_cu0_rect SET date_info='{LastMonth}', rc_score=98, display_sum=1000;
                UPDATE score_info_cu0_axis1 SET date_info='{LastMonth}', rc_score=98, display_sum=1000;
                UPDATE run_time_info SET run_time_cu0_rect=10000, run_time_cu0_axis1=10000;");

            RunScoring("127.0.0.1");

            // the line through (5000 h, 1000) and (10500 h, 950) meets 0 h at 1045.45
            Assert.Equal(new object[] { 950.0, 10000.0, 500.0, "rc_info_0" }, Rows("SELECT rc, runtime, runtime0, rc_name FROM rc_origin WHERE id=2").Single());
            Assert.Equal(new object[] { 1045.454545, "rc_info_0", Day(0) }, Rounded(Rows("SELECT rc_base, rc_name, date_info FROM rc_base").Single()));
            // The rescored values divide by 1045, not 1045.45: 100*1000/1045 = 95.694 for the
            // seeded 97.
            double history = 100 * 1000 / 1045.0;
            // Row 1 stays 100, the seeded row becomes 95.694 and today's row is 100*950/1045 =
            // 90.909.
            Assert.Equal(new[] { 100, Math.Round(history, 6), Math.Round(100 * 950 / 1045.0, 6) }, Numbers("SELECT rc_score FROM score_info_cu0_axis0").Select(d => Math.Round(d, 6)));
            // 0.8*95.694 + 20 = 96.555, down from 97.6 before.
            Assert.Equal(Math.Round(history * 0.8 + 20, 6), Math.Round(Numbers("SELECT sum_score FROM score_info_cu0_axis0 WHERE record_num=2")[0], 6));
            // a first row below 100 is rescored too, with no earlier row to cap it
            foreach (string unit in new[] { "rect", "axis1" })
                Assert.Equal(new[] { Math.Round(history, 6), Math.Round(100 * 950 / 1045.0, 6) }, Numbers($"SELECT rc_score FROM score_info_cu0_{unit}").Select(d => Math.Round(d, 6)));
        }

        [Fact]
        public void MonthlyBaseline_IsMadeOnceWhenOneProcessRunsTheProgramAgain()
        {
            Fresh($@"UPDATE score_info_cu0_axis0 SET date_info='{LastMonth}'; UPDATE run_time_info SET run_time_cu0_axis0=10000;
                INSERT INTO rc_info_0 (rc_time1) VALUES (1000), (950);");

            // as a host that keeps the program loaded runs it day after day
            Assert.Equal(0, capacitor_alone_dll.Capacitor.Main(new[] { Connect, "127.0.0.1" }));
            // Static fields such as connect_string_drvie keep their values between the two calls,
            // as in a host that keeps the program loaded.
            Assert.Equal(0, capacitor_alone_dll.Capacitor.Main(new[] { Connect, "127.0.0.1" }));

            Assert.Single(Rows("SELECT * FROM rc_origin"));
        }

        [Fact]
        public void MonthlyBaseline_SinglePointStoresNoBaseline()
        {
            // One rc_origin point gives no line to fit, so rc_base stays empty and today's score
            // is 100*950/1000 = 95.
            Fresh($@"UPDATE score_info_cu0_axis0 SET date_info='{LastMonth}'; UPDATE run_time_info SET run_time_cu0_axis0=10000;
                INSERT INTO rc_info_0 (rc_time1) VALUES (1000), (950);");

            RunScoring("127.0.0.1");

            Assert.Single(Rows("SELECT * FROM rc_origin"));
            Assert.Empty(Rows("SELECT * FROM rc_base"));
            // scored against the first RC measurement
            Assert.Equal(95, Math.Round(Numbers("SELECT rc_score FROM score_info_cu0_axis0 WHERE record_num=2")[0], 6));
        }

        [Fact]
        public void Start_WithoutArguments_PrintsUsageAndFails()
        {
            (int code, string output) = Run();
            Assert.Equal(1, code);
            // The usage text comes on stderr, ahead of any log.
            Assert.StartsWith("Usage:", output);
        }
    }
}
