/*
 * Checks the display columns the program fills after scoring: the score trend cut down to seven
 * points, the highest temperature of each of the last seven days and the daily DC-link extremes.
 * Each test seeds a fresh database and runs the program for one CU.
 */
using Xunit;
using static CapacitorTests.Db;

namespace CapacitorTests
{
    public class DisplayTests
    {
        [Fact]
        public void DisplayTrends_SevenScorePointsTemperatureDaysAndDcLink()
        {
            // i from 1 to 14 gives scores 51 to 64 from 13 days ago to today; with row 1 at 50,
            // score 50+n falls on Day(n-14).
            string scores = string.Join(",", Enumerable.Range(1, 14).Select(i => $"({50 + i}, '{Day(i - 14)}')"));
            // Day(-8) to Day(-1), two readings a day, so day i's highest is 70+i: 77 yesterday,
            // and the k-th latest day shows 78-k.
            string temperatures = string.Join(",", Enumerable.Range(0, 8).Select(i => $"('{Day(i - 8)}', {60 + i}), ('{Day(i - 8)}', {70 + i})"));
            // A run time of 1 keeps row 1 from being rewritten as for an axis with 0 hours;
            // Day(-2) spans 540 to 610 and Day(-1) spans 530 to 620.
            Fresh($@"UPDATE score_info_cu0_axis0 SET sum_score=50, date_info='{Day(-14)}';
                INSERT INTO score_info_cu0_axis0 (sum_score, date_info) VALUES {scores};
                UPDATE run_time_info SET run_time_cu0_axis0=1;
                INSERT INTO run_data_cu0_axis0 (date_info, r370_max) VALUES {temperatures};
                INSERT INTO dc_info_0 (r70_date, r70_max, r70_min) VALUES ('{Day(-2)}', 600, 540), ('{Day(-2)}', 610, 550), ('{Day(-1)}', 620, 530), ('{Day(-1)}', 605, 535);");

            RunScoring("127.0.0.1");

            // 15 score dates: the first, every second and the last
            int[] sampled = { 0, 2, 4, 6, 8, 10, 14 };
            Assert.Equal(sampled.Select(i => 50.0 + i), Numbers("SELECT display_sum FROM score_info_cu0_axis0 WHERE record_num <= 7"));
            Assert.Equal(sampled.Select(i => Day(i - 14)), Texts("SELECT display_date FROM score_info_cu0_axis0 WHERE record_num <= 7"));
            // the highest temperature of each of the last seven days, the latest first
            Assert.Equal(Enumerable.Range(1, 7).Select(k => 78.0 - k), Numbers("SELECT r370_max_display FROM run_data_cu0_axis0 WHERE record_num <= 7"));
            // There are eight days of data, yet row 8's date stays empty.
            Assert.Equal(Enumerable.Range(1, 7).Select(k => Day(-k)).Append(""), Texts("SELECT r370_date_display FROM run_data_cu0_axis0 WHERE record_num <= 8"));
            Assert.Equal(new object[] { 620.0, 530.0, Day(-1) }, Rows("SELECT r70_max_display, r70_min_display, r70_date_display FROM dc_info_0 WHERE record_num=1").Single());
            Assert.Equal(new object[] { 610.0, 540.0, Day(-2) }, Rows("SELECT r70_max_display, r70_min_display, r70_date_display FROM dc_info_0 WHERE record_num=2").Single());
            // There are only two DC-link days, so row 3 stays empty.
            Assert.Equal("", Texts("SELECT r70_date_display FROM dc_info_0 WHERE record_num=3")[0]);
        }

        [Fact]
        public void DisplayTrends_FewerThanEightScoreDates()
        {
            // Day(-2) holds 90 and then 91.
            Fresh($@"UPDATE score_info_cu0_axis0 SET sum_score=90, date_info='{Day(-2)}';
                INSERT INTO score_info_cu0_axis0 (sum_score, date_info) VALUES (91, '{Day(-2)}'), (92, '{Day(-1)}'), (93, '{Day(0)}');
                UPDATE run_time_info SET run_time_cu0_axis0=1;");

            RunScoring("127.0.0.1");

            // a date's last score, for each date; the rows past the dates keep theirs
            Assert.Equal(new[] { 91.0, 92, 93, 0 }, Numbers("SELECT display_sum FROM score_info_cu0_axis0"));
            Assert.Equal(new[] { Day(-2), Day(-1), Day(0), "" }, Texts("SELECT display_date FROM score_info_cu0_axis0"));
            // an axis with only its row 1 has no trend
            Assert.Equal("", Texts("SELECT display_date FROM score_info_cu0_axis1")[0]);
        }
    }
}
