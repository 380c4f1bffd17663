/*
 * Refreshes the display columns of a capacitor MySQL database for each configured unit (CU) and
 * its six axes. ForDisplay makes two passes over the units. The first pass reads each axis's
 * newest score row and, when present, samples up to seven distinct dates of sum scores. The second
 * pass samples up to seven recent dates of temperature maxima per axis and of DC extremes per
 * unit. Each sample set is written back into the rows with record_num 1 to 7 of the table it came
 * from. Every helper opens and closes the one shared MySqlConnection itself, so the calls run
 * strictly one after another and the connection is closed between them.
 */
using capacitor_alone_dll;
using MySql.Data.MySqlClient;
using Sharp7;

namespace Display_Calcu
{
    //用于实现最终显示时的信息进行计算与调整
    internal class Calculate
    {
        /// <summary>
        /// 对显示的数据进行处理
        /// </summary>
        /// <param name="ip">电容IP名</param>
        public static void ForDisplay(string[] ip)
        {
            //声明数据库连接工具
            string mysql_link = Capacitor.connect_string_drvie;

            // This one connection is passed to every helper, and each helper opens it and closes
            // it before returning, so it must be closed whenever a helper is called, because Open
            // on an already open connection throws.
            MySqlConnection sql_connect = new(mysql_link);
            //连接数据库表名、执行sql语句等

            //各轴数据最新数据
            int[][] each_max_num_array = new int[Capacitor.CU_num][];
            double[][] each_rc_score_array = new double[Capacitor.CU_num][];
            double[][] each_temp_score_array = new double[Capacitor.CU_num][];
            double[][] each_ripple_score_array = new double[Capacitor.CU_num][];

            double[][] each_sum_score_array = new double[Capacitor.CU_num][];

            string[][] each_max_date_array = new string[Capacitor.CU_num][];
            string[][] each_max_score_date = new string[Capacitor.CU_num][];
            //原始软件
            double[][] each_M_Temp = new double[Capacitor.CU_num][];
            string[][] each_M_Latest_date = new string[Capacitor.CU_num][];
            //新的
            string[][] each_Latest_date = new string[Capacitor.CU_num][];

            // Each unit gets six slots in every array, one per axis, and all indexing below
            // follows [unit][axis].
            for (int i = 0; i < Capacitor.CU_num; i++)
            {
                each_max_num_array[i] = new int[6];
                each_rc_score_array[i] = new double[6];
                each_temp_score_array[i] = new double[6];
                each_ripple_score_array[i] = new double[6];

                each_sum_score_array[i] = new double[6];

                each_max_date_array[i] = new string[6];
                each_max_score_date[i] = new string[6];
                each_M_Temp[i] = new double[6];
                each_M_Latest_date[i] = new string[6];
                each_Latest_date[i] = new string[6];
            }


            for (int i = 0; i < Capacitor.CU_num; i++)
            {
                // ip needs at least CU_num entries, and a null or empty entry marks an unused unit
                // that is skipped here and again in the second pass.
                if (ip[i] != "" && ip[i] != null)
                {
                    for (int axis = 0; axis < 6; axis++)
                    {
                        //每次电容心跳显示
                        string tableName = "cu" + i + "_axis" + axis;
                        // DESC with LIMIT 0,1 returns only the row with the highest record_num;
                        // for example, unit 2, axis 3 reads score_info_cu2_axis3.
                        string sql = @"SELECT * FROM score_info_" + tableName + "  ORDER by record_num DESC LIMIT 0,1;";
                        // For an empty table, Read_new_data returns a count of 0, four zero scores
                        // and an empty date.
                        Read_new_data(sql_connect, sql, out each_max_num_array[i][axis], out double[] NEW_info, out each_max_date_array[i][axis]);
                        // NEW_info is ordered rc, temp, ripple, sum, so index 3 is the sum score
                        // and index 1 the temperature score.
                        each_rc_score_array[i][axis] = NEW_info[0];
                        each_sum_score_array[i][axis] = NEW_info[3];
                        each_temp_score_array[i][axis] = NEW_info[1];
                        each_ripple_score_array[i][axis] = NEW_info[2];
                        //本次显示
                        if (each_max_num_array[i][axis] > 1)
                        {
                            // This runs only when the newest row's first column exceeds 1, so an
                            // empty table, which yields 0, never reaches the history sampling.
                            string table_name = "score_info_cu" + i + "_axis" + axis;
                            Read_Score_data(sql_connect, table_name, out double[] NEW_Score_information, out string[] NEW_date_information);
                            // The sampled scores go back into the same table they were read from,
                            // into the display columns of rows 1 to n.
                            Write_Score_data(sql_connect, table_name, NEW_Score_information, NEW_date_information);
                        }
                    }
                }
            }
            // The second pass starts only after every unit's scores have been refreshed.
            for (int i = 0; i < Capacitor.CU_num; i++)
            {
                if (ip[i] != "" && ip[i] != null)
                {
                    string table_name;
                    string sql, latest_date;
                    for (int axis = 0; axis < 6; axis++)
                    {
                        table_name = "run_data_cu" + i + "_axis" + axis;

                        // An empty string comes back when the run data table has no rows, and then
                        // the temperature step for that axis is skipped.
                        sql = @"select date_info from " + table_name + " ORDER by record_num DESC LIMIT 0,1";
                        each_Latest_date[i][axis] = Read_latest_date(sql_connect, sql);
                        if (each_Latest_date[i][axis] != "")
                        {
                            // The latest date is passed as t2, and it must parse as a DateTime or
                            // Read_Temp_data throws before reading anything.
                            Read_Temp_data(sql_connect, table_name, each_Latest_date[i][axis], out double[] NEW_temp_information, out string[] NEW_date_information);
                            Write_temp_data(sql_connect, table_name, NEW_temp_information, NEW_date_information);
                        }
                    }
                    //DC值展示
                    table_name = "dc_info_" + i;
                    // DC data is kept once per unit in dc_info_{unit}, so this step runs once per
                    // unit, not once per axis.
                    sql = @"select r70_date from " + table_name + " ORDER by record_num DESC LIMIT 0,1";
                    latest_date = Read_latest_date(sql_connect, sql);
                    if (latest_date != "")
                    {
                        Read_DC_data(sql_connect, table_name, latest_date, out double[] NEW_DC_max_information, out double[] NEW_DC_min_information, out string[] NEW_date_information);
                        Write_DC_data(sql_connect, table_name, NEW_DC_max_information, NEW_DC_min_information, NEW_date_information);
                    }
                }
            }
        }
        /// <summary>
        /// 获取本次显示数据的分数
        /// </summary>
        /// <param name="sql_conn"></param>
        /// <param name="table_name"></param>
        static void Read_Score_data(MySqlConnection sql_conn, string table_name, out double[] Score_info, out string[] date_info)
        {

            // Without ORDER BY, dates arrive in the server's row order; Distinct then keeps the
            // first occurrence of each, so repeated dates collapse to one entry.
            string sql = @"SELECT date_info FROM  " + table_name;
            MySqlCommand command = new(sql, sql_conn);
            sql_conn.Open();
            MySqlDataReader reader = command.ExecuteReader();
            // There are always seven score slots, and any slot without a matching date stays 0.
            double[] score_info = new double[7];
            string[] date_info1;
            string[] date_info2 = new string[7];
            List<string> date_info_list = new();

            while (reader.Read())
            {
                date_info_list.Add(reader.GetString(0));
            }

            string[] date_info_array = date_info_list.Distinct().ToArray();
            sql_conn.Close();

            //不定量收据处理
            // 如果不超过8条，读取所有信息然后返回

            //如果超过八条，则分别读取

            //保存日期列表
            if (date_info_array.Length < 8)
            {
                // With seven or fewer distinct dates, every date is used, and score_info[i] pairs
                // with date_info_array[i].
                date_info1 = date_info_array;
                for (int i = date_info_array.Length - 1; i >= 0; i--)
                {
                    // For a given date, this picks the sum_score of the row with the highest
                    // record_num.
                    string sql2 = @"SELECT sum_score FROM  " + table_name + "  where date_info=@date_info order by record_num desc LIMIT 0,1";
                    MySqlCommand command2 = new(sql2, sql_conn);
                    command2.Parameters.AddWithValue("@date_info", date_info_array[i]);
                    sql_conn.Open();
                    MySqlDataReader reader2 = command2.ExecuteReader();
                    while (reader2.Read())
                    {
                        score_info[i] = reader2.GetDouble(0);
                    }
                    sql_conn.Close();
                }

            }
            else
            {
                //按照7等分
                int num_rows = date_info_array.Length / 7;
                // The first and last dates are kept, and the five inner dates are taken at
                // multiples of Length/7. For 20 dates the step is 2, giving indexes
                // 0,2,4,6,8,10,19; for 8 dates the step is 1, giving 0 to 5 and 7. The largest
                // inner index, 5 times the step, always stays below Length.
                date_info2[0] = date_info_array[0];
                date_info2[6] = date_info_array[date_info_array.Length - 1];

                for (int i = 1; i < 6; i++)
                {
                    date_info2[i] = date_info_array[i * num_rows];
                }
                // score_info[i] matches date_info2[i], and a date whose query returns no row
                // leaves its slot at 0.
                for (int i = 6; i >= 0; i--)
                {
                    string sql2 = @"SELECT sum_score FROM  " + table_name + "  where date_info=@date_info order by record_num desc LIMIT 0,1";
                    MySqlCommand command2 = new(sql2, sql_conn);
                    command2.Parameters.AddWithValue("@date_info", date_info2[i]);
                    sql_conn.Open();
                    MySqlDataReader reader2 = command2.ExecuteReader();
                    while (reader2.Read())
                    {
                        score_info[i] = reader2.GetDouble(0);
                    }
                    sql_conn.Close();
                }
                sql_conn.Close();
                date_info1 = date_info2;

            }
            Score_info = score_info;
            date_info = date_info1;
            sql_conn.Close();
        }

        /// <summary>
        /// 写入本次显示数据的分数
        /// </summary>
        /// <param name="sql_conn"></param>
        /// <param name="table_name"></param>
        /// <param name="score"></param>
        /// <param name="date_value"></param>
        static void Write_Score_data(MySqlConnection sql_conn, string table_name, double[] score, string[] date_value)
        {
            // A single Open covers all the updates in the loop.
            sql_conn.Open();
            // Entry i is written into the row with record_num i+1, so at most rows 1 to 7 change.
            // Rows past the sample count keep their old display values, and a missing record_num
            // simply updates nothing.
            for (int i = 0; i < date_value.Length; i++)
            {
                string sql = $"UPDATE {table_name}" +
                             $" SET `display_sum` = @display_sum" +
                             $", `display_date` = @display_date " +
                             $" WHERE (`record_num` = {i + 1})";
                MySqlCommand command = new(sql, sql_conn);
                command.Parameters.AddWithValue("@display_sum", score[i]);
                command.Parameters.AddWithValue("@display_date", date_value[i]);
                command.ExecuteNonQuery();
            }
            sql_conn.Close();
        }

        /// <summary>
        /// 获取某个轴的最新数据信息
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="sql_conn"></param>
        /// <param name="max_num"></param>
        /// <param name="score_info"></param>
        /// <param name="date_info"></param>
        static void Read_new_data(MySqlConnection sql_conn, string sql, out int max_num, out double[] score_info, out string date_info)
        {
            // SELECT * relies on the table's column order: an integer at 0, four doubles at 1 to 4
            // (rc, temp, ripple, sum) and a string at 5.
            MySqlCommand command = new(sql, sql_conn);
            sql_conn.Open();
            MySqlDataReader reader = command.ExecuteReader();
            // These defaults are what the caller receives when the query returns no row.
            int max_num_info = 0;
            double[] NEW_score_info = new double[4];
            string NEW_date_info = "";
            while (reader.Read())
            {
                max_num_info = reader.GetInt32(0);
                NEW_score_info[0] = reader.GetDouble(1);//rc_score
                NEW_score_info[1] = reader.GetDouble(2);//temp_score
                NEW_score_info[2] = reader.GetDouble(3);//ripple_score
                NEW_score_info[3] = reader.GetDouble(4);//sum_score
                NEW_date_info = reader.GetString(5);
            }
            sql_conn.Close();
            max_num = max_num_info;
            score_info = NEW_score_info;
            date_info = NEW_date_info;
        }

        #region 温度
        /// <summary>
        /// 获取最近7个日期的温度信息
        /// </summary>
        /// <param name="sql_conn"></param>
        /// <param name="table_name"></param>
        static void Read_Temp_data(MySqlConnection sql_conn, string table_name, string t2, out double[] inver_temp_info, out string[] date_info)
        {
            double[] temp_info = new double[7];
            DateTime dt1 = DateTime.Parse(t2);
            // Distinct dates come newest first, ordered by record_num.
            string sql1 = "select distinct date_info from " + table_name + " order by record_num DESC;";
            sql_conn.Open();
            MySqlCommand command1 = new(sql1, sql_conn);
            MySqlDataReader reader1 = command1.ExecuteReader();
            List<string> timeList = new();

            while (reader1.Read())
            {
                timeList.Add(reader1.GetString(0));
                // Reading stops at the seventh date, so date_list never outgrows the seven slots
                // of temp_info.
                if (timeList.Count > 6)
                {
                    break;
                }
            }
            sql_conn.Close();
            string[] date_list = timeList.ToArray();
            //以上获取了时间点
            for (int i = 0; i < date_list.Length; i++)
            {
                // An aggregate query always returns one row, and MAX is NULL when no row has that
                // date, so the IsDBNull check leaves the slot at 0.
                string sql = "select max(r370_max) from " + table_name + " where date_info=@date_info";

                MySqlCommand command = new(sql, sql_conn);
                command.Parameters.AddWithValue("@date_info", date_list[i]);
                sql_conn.Open();
                MySqlDataReader reader = command.ExecuteReader();
                if (reader.Read())
                {
                    if (!reader.IsDBNull(0))
                    {
                        temp_info[i] = reader.GetDouble(0);
                    }
                }
                sql_conn.Close();
            }
            inver_temp_info = temp_info;
            date_info = date_list;
        }
        #endregion
        #region DC值
        /// <summary>
        /// 获取最近7个日期的DC信息
        /// </summary>
        /// <param name="sql_conn"></param>
        /// <param name="table_name"></param>
        static void Read_DC_data(MySqlConnection sql_conn, string table_name, string t2, out double[] DC_max_info, out double[] DC_min_info, out string[] date_info)
        {
            double[] DC_max = new double[7];
            double[] DC_min = new double[7];

            // This collects the newest distinct DC dates, up to seven, exactly as the temperature
            // reader does.
            string sql1 = "select distinct r70_date from " + table_name + " order by record_num DESC;";
            sql_conn.Open();
            MySqlCommand command1 = new(sql1, sql_conn);
            MySqlDataReader reader1 = command1.ExecuteReader();

            List<string> timeList = new();

            while (reader1.Read())
            {
                timeList.Add(reader1.GetString(0));
                if (timeList.Count > 6)
                {
                    break;
                }
            }
            sql_conn.Close();
            string[] date_list = timeList.ToArray();
            //以上获取了时间点
            for (int i = 0; i < date_list.Length; i++)
            {
                // For each date this yields one pair: the largest r70_max and the smallest
                // r70_min. Both slots stay 0 when the max comes back NULL.
                string sql = "select max(r70_max),min(r70_min) from " + table_name + " where r70_date=@r70_date";
                MySqlCommand command = new(sql, sql_conn);
                command.Parameters.AddWithValue("@r70_date", date_list[i]);
                sql_conn.Open();
                MySqlDataReader reader = command.ExecuteReader();
                if (reader.Read())
                {
                    if (!reader.IsDBNull(0))
                    {
                        DC_max[i] = reader.GetDouble(0);
                        DC_min[i] = reader.GetDouble(1);
                    }
                }
                sql_conn.Close();
            }
            DC_max_info = DC_max;
            DC_min_info = DC_min;
            date_info = date_list;
        }
        #endregion
        /// <summary>
        /// 填写用户判断界面的温度信息
        /// </summary>
        /// <param name="sql_conn"></param>
        /// <param name="table_name"></param>
        static void Write_temp_data(MySqlConnection sql_conn, string table_name, double[] inver_temp_info, string[] date_value)
        {
            sql_conn.Open();
            for (int i = 0; i < date_value.Length; i++)
            {
                // Null dates are skipped; otherwise entry i goes into the row with record_num i+1,
                // together with its temperature maximum.
                if (date_value[i] != null)
                {
                    string sql = $"UPDATE {table_name}" +
                              $" SET `r370_max_display` = @r370_max_display" +
                              $", `r370_date_display` = @r370_date_display " +
                              $" WHERE (`record_num` = {i + 1})";
                    MySqlCommand command = new(sql, sql_conn);
                    command.Parameters.AddWithValue("@r370_max_display", inver_temp_info[i]);
                    command.Parameters.AddWithValue("@r370_date_display", date_value[i]);
                    command.ExecuteNonQuery();
                }
            }
            sql_conn.Close();
        }
        static void Write_DC_data(MySqlConnection sql_conn, string table_name, double[] DC_max, double[] DC_min, string[] date_value)
        {
            sql_conn.Open();
            // Each date's min, max and date are written into the row with record_num i+1, with no
            // null check on the date.
            for (int i = 0; i < date_value.Length; i++)
            {
                {
                    string sql = $"UPDATE {table_name}" +
                              $" SET `r70_min_display` = @r70_min_display" +
                              $", `r70_max_display` = @r70_max_display" +
                              $", `r70_date_display` = @r70_date_display " +
                              $" WHERE (`record_num` = {i + 1})";
                    MySqlCommand command = new(sql, sql_conn);
                    command.Parameters.AddWithValue("@r70_min_display", DC_min[i]);
                    command.Parameters.AddWithValue("@r70_max_display", DC_max[i]);
                    command.Parameters.AddWithValue("@r70_date_display", date_value[i]);
                    command.ExecuteNonQuery();
                }
            }
            sql_conn.Close();
        }

        /// <summary>
        /// 获取温度/DC值最后一次检测日期
        /// </summary>
        /// <param name="sql_conn"></param>
        /// <param name="sql"></param>
        /// <returns></returns>
        static string Read_latest_date(MySqlConnection sql_conn, string sql)
        {
            // The query is expected to return a single text column. The loop keeps the last row
            // read, which under the callers' LIMIT 0,1 is the only row. When there are no rows it
            // returns an empty string, and the callers use that to skip the step.
            MySqlCommand command = new(sql, sql_conn);
            sql_conn.Open();
            MySqlDataReader reader = command.ExecuteReader();
            string latest_date = "";
            while (reader.Read())
            {
                latest_date = reader.GetString(0);
            }
            sql_conn.Close();
            return latest_date;
        }

    }
}
