using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;

namespace Capacitor_algorithm
{
    public class RC_cal
    {
        //Initial RC value of a drive system: the RC time at 0 running hours, from the least-squares line
        //through its rc_origin rows (rc against runtime + runtime0). NaN when there is no line.
        public double RC_calculation(string rc_name, string connect_string)
        {
            List<double> hours = new List<double>();
            List<double> rc = new List<double>();
            MySqlConnection conn = new MySqlConnection(connect_string);
            MySqlCommand cmd = new MySqlCommand("SELECT runtime + runtime0, rc FROM rc_origin where rc_name=@rc_name;", conn);
            cmd.Parameters.AddWithValue("@rc_name", rc_name);
            conn.Open();
            using (MySqlDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    hours.Add(reader.GetDouble(0));
                    rc.Add(reader.GetDouble(1));
                }
            }
            conn.Close();

            // Fewer than two distinct hours, including no rows at all, would make sum_xx zero and
            // leave no line.
            if (hours.Distinct().Count() < 2)
            {
                return Double.NaN;
            }
            double mean_hours = hours.Average();
            double mean_rc = rc.Average();
            double sum_xy = 0, sum_xx = 0;
            for (int i = 0; i < hours.Count; i++)
            {
                sum_xy = sum_xy + (hours[i] - mean_hours) * (rc[i] - mean_rc);
                sum_xx = sum_xx + (hours[i] - mean_hours) * (hours[i] - mean_hours);
            }
            // Intercept at 0 hours is mean_rc - slope * mean_hours. For example, points (0, 10)
            // and (10, 8) give a slope of -10 / 50 = -0.2 and an intercept of 9 + 0.2 * 5 = 10.
            return mean_rc - sum_xy / sum_xx * mean_hours;
        }
    }
}
