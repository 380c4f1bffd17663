/*
 * Computes daily scores for each active unit's rectifier and six axes, stored in MySQL, and writes
 * them back. Each score has three parts: RC value, ripple and temperature, weighted 80/10/10.
 * Calculete is the only entry point and works in phases. It checks whether RC needs recalculating
 * this month, reads all inputs, may store a new RC baseline, scores, writes at most one row per
 * day, and finally rescales stored RC history if the baseline changed. Each private read helper
 * opens and closes the connection it is given, so callers must hand it over closed. Progress and
 * errors go to Capacitor.sw, flushed after each write.
 */
using System;
using System.Linq;
using MySql.Data.MySqlClient;
using capacitor_alone_dll;
using Capacitor_algorithm;

namespace CalcuDisplay
{
    /// <summary>
    /// All members are static. Calculete resets the two flag fields on every call, so nothing
    /// carries from one run to the next except through the database.
    /// </summary>
    class DataCalcu
    {

        /// <summary>
        /// The three maximum point values add up to 100, so a unit with full RC, ripple and
        /// temperature points has a sum score of 100.
        /// </summary>
        private static double score_rc = 80;//RC value score
        private static double score_ripple = 10;//ripple factor score
        private static double score_tem = 10;//running temperature score
        /// <summary>
        /// Stored component scores use a 0–100 scale. Multiplying by these weights turns them into
        /// points (100 × 0.8 = 80 RC points, 100 × 0.1 = 10 ripple or temperature points), and
        /// dividing by them converts points back before writing.
        /// </summary>
        private static double score_rc_scaling = 0.8;
        private static double score_ripple_scaling = 0.1;
        private static double score_tem_scaling = 0.1;
        /// <summary>
        /// RC points drop straight to 0 once the latest RC value is at or below 1 − 0.2 = 80% of
        /// the baseline.
        /// </summary>
        private static double scaling_rc = 0.2; //Set the RC value reduction scaling threshold when calculate the RC value score
        /// <summary>
        /// Denominator of both run-time-based reductions in Calcu_Ripple_Temp_Score, so 87600 hours
        /// of running means one full unit of ageing.
        /// </summary>
        private static double max_use_hour = 87600;  //Set the maximum working hours 24*365*10
        /// <summary>
        /// Read once when the type is initialised; every per-unit array, and the ip array passed
        /// in, is indexed 0 to cu_num − 1.
        /// </summary>
        private static int cu_num = Capacitor.CU_num;
        /// <summary>
        /// Turned on by the month check in Calculete; it gates both the new-baseline step and the
        /// RC score update.
        /// </summary>
        private static bool RC_cal_control = false;
        private static DateTime t_rc = DateTime.Now;

        /// <summary>
        /// ip is indexed per unit and must hold at least cu_num entries. A null or empty entry
        /// marks a unit as inactive, and every read, score and write below skips it.
        /// </summary>
        public static void  Calculete(string[] ip)
        {
            //String for reading and updating database
            String connect_string_drvie = Capacitor.connect_string_drvie;
            // Two connections on the same string. Helpers open and close conn_drive per query,
            // while conn_drive_2 runs updates during the rescaling pass while a reader is still
            // open on conn_drive, which one MySqlConnection does not allow.
            MySqlConnection conn_drive = new MySqlConnection(connect_string_drvie);
            MySqlConnection conn_drive_2 = new MySqlConnection(connect_string_drvie);

            // If reading the factors fails below, this array stays all zeros; see
            // Calcu_Ripple_Temp_Score for what a zero factor does.
            double[] ripple_factor = new double[cu_num];

            // Jagged arrays are [unit][axis] with six axes per unit; the matching *_rect arrays
            // hold the single rectifier value per unit.
            double[][] run_time_axis = new double[cu_num][];
            double[][] old_score_axis = new double[cu_num][];
            double[][] old_ripple_score = new double[cu_num][];
            double[][] old_temperature_score = new double[cu_num][];

            // Cap_run0 starts as the earliest recorded RC value and may be replaced by a stored
            // baseline; Cap_run1 is the latest RC value.
            double[] Cap_run0 = new double[cu_num];
            double[] Cap_run1 = new double[cu_num];
            double[] rc_base = new double[cu_num];

            double[][] max_temp = new double[cu_num][];
            string[][] max_temp_date = new string[cu_num][];

            double[][] sum_score = new double[cu_num][];

            double[][] new_rc_score = new double[cu_num][];
            double[][] new_Max_temp_score = new double[cu_num][];
            double[][] new_ripple_score = new double[cu_num][];

            double[] run_time_rect = new double[cu_num];
            string[] max_temp_date_rect = new string[cu_num];
            double[] max_temp_rect = new double[cu_num];

            double[] old_score_rect = new double[cu_num];
            double[] old_temperature_score_rect = new double[cu_num];
            double[] old_ripple_score_rect = new double[cu_num];

            double[] new_rc_score_rect = new double[cu_num];
            double[] new_temperature_score_rect = new double[cu_num];
            double[] new_ripple_score_rect = new double[cu_num];
            double[] new_sum_score_rect = new double[cu_num];

            for (int cu = 0; cu < cu_num; cu++)
            {
                run_time_axis[cu] = new double[6];
                max_temp_date[cu] = new string[6];
                max_temp[cu] = new double[6];

                old_score_axis[cu] = new double[6];
                new_rc_score[cu] = new double[6];
                new_Max_temp_score[cu] = new double[6];
                new_ripple_score[cu] = new double[6];

                sum_score[cu] = new double[6];
                old_ripple_score[cu] = new double[6];
                old_temperature_score[cu] = new double[6];
            }
            // A failure here is logged and swallowed, so scoring goes on with zero factors.
            try
            {
                ripple_factor = Read_ripple_factor(conn_drive);
            }
            catch (Exception ex)
            {
                Capacitor.sw.WriteLine(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff") + "_Error in reading ripple factor:" + ex.ToString() + "\r\n");
                Capacitor.sw.Flush();
            }

            // Month check: an active unit whose latest axis0 score falls in an earlier calendar
            // month turns recalculation on and ends the loop. A score from the previous month, or
            // from any earlier year, counts; one from the current month does not.
            t_rc = DateTime.Now;
            RC_cal_control = false;
            for (int cu = 0; cu < cu_num; cu++)
            {
                // A null entry makes the first comparison true and is then caught by the null
                // test, so it is skipped without being dereferenced.
                if (ip[cu]!="" &&ip[cu] != null)
                {
                    String sql_rc_date = "SELECT date_info FROM score_info_cu" + cu.ToString() + "_axis0 ORDER by record_num DESC LIMIT 0,1;";
                    string date = Read_date(conn_drive, sql_rc_date);
                    if (date!=null&&date != "")
                    {
                        // This loop runs outside any try block, so an exception from Read_date or
                        // from DateTime.Parse (current culture) leaves Calculete to its caller.
                        DateTime d = DateTime.Parse(date);
                        if(t_rc.Year> d.Year)
                        {
                            RC_cal_control = true;
                            break;
                        }
                        else
                        {
                            if (t_rc.Year == d.Year)
                            {
                                if (t_rc.Month > d.Month)
                                {
                                    RC_cal_control = true;
                                    break;
                                }
                                else { continue; }
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                    else
                    {
                        // The flag can only be false here, because a true value breaks out of the
                        // loop; a later unit can still set it.
                        RC_cal_control = false;
                    }
                }
            }

            try
            {
                // Reading phase: every input needed for scoring is gathered per active unit before
                // any score is computed.
                for (int cu = 0; cu < cu_num; cu++)
                {
                    if (ip[cu]!=""&&ip[cu] != null)
                    {
                        // record_num=1 gives the earliest RC value and the DESC query the latest.
                        // Read_rc_data returns each as an integer, or 0 if the table has no row.
                        String sql_cap_original = "SELECT rc_time1 FROM rc_info_" + cu.ToString() + " where record_num=1;";
                        Cap_run0[cu] = Read_rc_data(conn_drive, sql_cap_original);

                        String sql_run_time1 = "SELECT rc_time1 FROM rc_info_" + cu.ToString() + " ORDER by record_num DESC LIMIT 0,1;";
                        Cap_run1[cu] = Read_rc_data(conn_drive, sql_run_time1);

                        string col_name_rect = "run_time_cu" + cu.ToString() + "_rect";
                        run_time_rect[cu] = Read_RunTime(conn_drive, col_name_rect);
                        // Only yesterday's peak temperature is used. When no rows match, MAX
                        // returns NULL and Read_Max_temp yields 0, which counts as no overheating.
                        // The '/' in the custom format is the culture's date separator, so the
                        // string must match stored date_info in that form.
                        max_temp_date_rect[cu] = DateTime.Now.AddDays(-1).ToString("yyyy/MM/dd");
                        String sql_rect_max_temp = "SELECT max(r370_max) FROM run_data_cu" + cu.ToString() + "_rect where date_info='" + max_temp_date_rect[cu] + "' ORDER by record_num DESC LIMIT 0,1;";
                        max_temp_rect[cu] = Read_Max_temp(conn_drive, sql_rect_max_temp);

                        // The latest stored scores are turned from the 0–100 scale into points,
                        // e.g. a stored RC score of 90 becomes 72. An empty table gives 0 points
                        // for each part.
                        String sql = "SELECT * FROM score_info_cu" + cu.ToString() + "_rect ORDER by record_num DESC LIMIT 0,1;";
                        double[] scores_rect = Read_Score(conn_drive, sql);
                        old_score_rect[cu] = scores_rect[0] * score_rc_scaling;
                        old_temperature_score_rect[cu] = scores_rect[1] * score_tem_scaling;
                        old_ripple_score_rect[cu] = scores_rect[2] * score_ripple_scaling;

                        // Each of the six axes is read the same way as the rectifier, from its own
                        // run-time column and its own run_data and score_info tables.
                        for (int axis = 0; axis < 6; axis++)
                        {
                            string col_name = "run_time_cu" + cu.ToString() + "_axis" + axis.ToString();
                            run_time_axis[cu][axis] = Read_RunTime(conn_drive, col_name);
                            max_temp_date[cu][axis] = DateTime.Now.AddDays(-1).ToString("yyyy/MM/dd");
                            String sql_max_temp = "SELECT max(r370_max) FROM run_data_cu" + cu.ToString() + "_axis" + axis.ToString() + " where date_info='" + max_temp_date[cu][axis] + "' ORDER by record_num DESC LIMIT 0,1;";
                            max_temp[cu][axis] = Read_Max_temp(conn_drive, sql_max_temp);

                            String sql_score = "SELECT * FROM score_info_cu" + cu.ToString() + "_axis" + axis.ToString() + " ORDER by record_num DESC LIMIT 0,1;";
                            double[] scores_axis = Read_Score(conn_drive, sql_score);
                            old_score_axis[cu][axis] = scores_axis[0] * score_rc_scaling;
                            old_temperature_score[cu][axis] = scores_axis[1] * score_tem_scaling;
                            old_ripple_score[cu][axis] = scores_axis[2] * score_ripple_scaling;
                        }
                    }

                }
                // Baseline step, only in a recalculation month; its failures are logged without
                // stopping the scoring that follows.
                try
                {
                    if (RC_cal_control)
                    {
                        for (int cu = 0; cu < cu_num; cu++)
                        {
                            if (ip[cu]!="" &&ip[cu] != null)
                            {
                                // Slot 0 holds the rectifier run time and slots 1–6 the axes; the
                                // largest is taken as the unit's run time.
                                double[] running_time = new double[7];                              
                                running_time[0] = run_time_rect[cu];
                                for (int axis = 0; axis < 6; axis++)
                                {
                                    running_time[axis + 1] = run_time_axis[cu][axis];
                                }
                                double runtime_max = running_time.Max();

                                string rc_name = "rc_info_" + cu.ToString();
                                // Asset numbers are one-based, so unit 0 reads the row with
                                // number=1.
                                string String_run = "SELECT runtime_old FROM  asset where number=" + (cu + 1).ToString()+";";
                                double run_time_original = Read_rc_data(conn_drive, String_run);

                                RC_cal r = new RC_cal();
                                // Skipped when every run time is 0 or no latest RC value exists;
                                // the RC_cal object is created either way.
                                if (runtime_max != 0 && (Cap_run1[cu] != 0))
                                {
                                    // The rc_origin row is inserted before RC_calculation runs,
                                    // and that call receives only the table name and the
                                    // connection string.
                                    string s_write_to_rc_ori = "INSERT INTO  `rc_origin` (`rc`, `runtime`, `runtime0`, `rc_name`) VALUES('" + Cap_run1[cu].ToString() + "', '" + runtime_max.ToString() + "', '" + run_time_original.ToString() + "', '" + rc_name + "')";

                                    Write_score_data(conn_drive, s_write_to_rc_ori);
                                    double RC_ori = r.RC_calculation(rc_name, connect_string_drvie);
                                    Capacitor.sw.WriteLine(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff") +"_Drive system " +rc_name + "The initial RC value calculated is: " + RC_ori.ToString() + "\r\n");
                                    Capacitor.sw.Flush();

                                    // Only a non-zero, non-NaN result becomes a new rc_base row;
                                    // otherwise whatever baseline rc_base already holds is the one
                                    // read back below.
                                    if (RC_ori != 0 && !Double.IsNaN(RC_ori))
                                    {
                                        string s_write_to_rc_base = "INSERT INTO `rc_base` (`rc_base`, `rc_name`, `date_info`) VALUES ('" + RC_ori.ToString() + "', '" + rc_name + "', '" + DateTime.Now.ToString("yyyy/MM/dd") + "');";
                                        Write_score_data(conn_drive, s_write_to_rc_base);
                                    }                                    
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Capacitor.sw.WriteLine(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff") + "_Error in calling RC initial value:" + ex.ToString() + "\r\n");
                    Capacitor.sw.Flush();
                }

                // Set when the stored baseline is at least Cap_run0 and replaces it; it triggers
                // the rescaling pass at the end.
                bool Score1_Write = false;
                for (int cu = 0; cu < cu_num; cu++)
                {
                    if (ip[cu]!=""&&ip[cu] != null)
                    {
                        for (int axis = 0; axis < 6; axis++)
                        {
                            //RC cap
                            if (RC_cal_control)
                            {                               
                                string rc_name = "rc_info_" + cu.ToString();
                                // The latest baseline is re-read for every axis. Once Cap_run0 has
                                // been raised on the first axis, later axes find it equal and keep
                                // it.
                                String sql_Rc_original = "SELECT rc_base FROM  rc_base where rc_name='" + rc_name + "'  ORDER by id DESC LIMIT 0,1;";
                                rc_base[cu] = Read_rc_data(conn_drive, sql_Rc_original);

                                if (rc_base[cu] >= Cap_run0[cu])
                                {
                                    Cap_run0[cu] = rc_base[cu];
                                    Score1_Write = true;
                                }

                                if (Cap_run0[cu] != 0)
                                {
                                    // Worked example with a baseline of 1000: a latest value of
                                    // 900 gives a ratio of 0.9 > 0.8, so 80 × 0.9 = 72 points; 750
                                    // gives 0.75, not above 0.8, so 0 points. A latest value above
                                    // the baseline keeps the old points.
                                    if (Cap_run0[cu] >= Cap_run1[cu])
                                    {
                                        if (Cap_run1[cu] / Cap_run0[cu] > (1 - scaling_rc))
                                        {
                                            new_rc_score[cu][axis] = score_rc * (Cap_run1[cu] / Cap_run0[cu]);
                                            // The rectifier value is reassigned on every axis pass
                                            // from the same inputs, so each pass gives the same
                                            // result.
                                            new_rc_score_rect[cu] = score_rc * (Cap_run1[cu] / Cap_run0[cu]);
                                        }
                                        else
                                        {
                                            new_rc_score[cu][axis] = 0;
                                            new_rc_score_rect[cu] = 0;
                                        }
                                    }
                                    else
                                    {
                                        new_rc_score[cu][axis] = old_score_axis[cu][axis];
                                        new_rc_score_rect[cu] = old_score_rect[cu];
                                    }
                                    // RC points are capped at the previously stored score, so a
                                    // unit's RC score can only stay level or fall from day to day.
                                    if (new_rc_score[cu][axis] > old_score_axis[cu][axis])
                                    {
                                        new_rc_score[cu][axis] = old_score_axis[cu][axis];
                                    }
                                    if (new_rc_score_rect[cu] > old_score_rect[cu])
                                    {
                                        new_rc_score_rect[cu] = old_score_rect[cu];
                                    }
                                }
                                else
                                {
                                    new_rc_score[cu][axis] = old_score_axis[cu][axis];
                                    new_rc_score_rect[cu] = old_score_rect[cu];
                                }
                            }
                            else 
                            { 
                                // Outside a recalculation month the RC points are carried over
                                // unchanged.
                                new_rc_score[cu][axis] = old_score_axis[cu][axis];
                                new_rc_score_rect[cu] = old_score_rect[cu];
                            }

                            // A run time above 0 ages ripple and temperature, while exactly 0
                            // restores the full 10 + 10 points. A negative run time matches
                            // neither branch and leaves those entries and the sum at 0.
                            if (run_time_axis[cu][axis] > 0)
                            {

                                double[] All_score = Calcu_Ripple_Temp_Score(run_time_axis[cu][axis], ripple_factor[cu], old_ripple_score[cu][axis], old_temperature_score[cu][axis], max_temp[cu][axis]);
                                new_ripple_score[cu][axis] = All_score[0];
                                new_Max_temp_score[cu][axis] = All_score[1];
                                sum_score[cu][axis] = new_rc_score[cu][axis] + new_ripple_score[cu][axis] + new_Max_temp_score[cu][axis];                             
                            }
                            if (run_time_axis[cu][axis] == 0)
                            {
                                new_ripple_score[cu][axis] = score_ripple;
                                new_Max_temp_score[cu][axis] = score_tem;
                                sum_score[cu][axis] = new_rc_score[cu][axis] + new_ripple_score[cu][axis] + new_Max_temp_score[cu][axis];
                            }
                        }
                        // The rectifier has no zero-run-time branch, so with run time 0 its
                        // ripple, temperature and sum stay 0. It is only written when its run time
                        // is above 0.
                        if (run_time_rect[cu] > 0)
                        {
                            double[] All_score_rect = Calcu_Ripple_Temp_Score(run_time_rect[cu], ripple_factor[cu], old_ripple_score_rect[cu], old_temperature_score_rect[cu], max_temp_rect[cu]);
                            new_ripple_score_rect[cu] = All_score_rect[0]; 
                            new_temperature_score_rect[cu] = All_score_rect[1];    
                            new_sum_score_rect[cu]=new_rc_score_rect[cu]+new_temperature_score_rect[cu]+new_ripple_score_rect[cu];
                        }
                    }
                }
                // Writing phase: component points are divided by their weights to return to the
                // 0–100 scale (72 / 0.8 = 90, 9.5 / 0.1 = 95). sum_score stays in points, whose
                // maximum is 100.
                for (int cu = 0; cu < cu_num; cu++)
                {
                    if (ip[cu]!="" &&ip[cu]!= null)
                    {
                        for (int axis = 0; axis < 6; axis++)
                        {
                            new_rc_score[cu][axis] = new_rc_score[cu][axis] / score_rc_scaling;
                            new_ripple_score[cu][axis] = new_ripple_score[cu][axis] / score_ripple_scaling;
                            new_Max_temp_score[cu][axis] = new_Max_temp_score[cu][axis] / score_tem_scaling;

                            if (run_time_axis[cu][axis] > 0)
                            {
                                string sql_cap_date = "SELECT date_info FROM score_info_cu" + cu.ToString() + "_axis" + axis.ToString() + " ORDER by record_num DESC LIMIT 0,1;";
                                var date = Read_date(conn_drive, sql_cap_date);
                                // A row is inserted only if the table already has one and its
                                // latest date is not today. So at most one row is added per day,
                                // and an empty table never gets its first row here.
                                if (date != ""&&date!=null)
                                {
                                    if (date != DateTime.Now.ToString("yyyy/MM/dd"))
                                    {
                                        // display_sum stores the latest RC value Cap_run1, which
                                        // the rescaling pass later reads back. display_date and
                                        // temp hold yesterday's date and its peak temperature.
                                        string s_write_score = "INSERT INTO score_info_cu" + cu.ToString() +
                                            "_axis" + axis.ToString() + " (rc_score,temp_score,ripple_score,sum_score,date_info,display_sum,display_date,temp,runtime)" +
                                            "VALUE(" + new_rc_score[cu][axis].ToString() + "," + new_Max_temp_score[cu][axis].ToString() + "," + new_ripple_score[cu][axis].ToString() + "," + sum_score[cu][axis].ToString() + ",'" + DateTime.Now.ToString("yyyy/MM/dd") + "'," + Cap_run1[cu].ToString() + ",'" + max_temp_date[cu][axis] + "'," + max_temp[cu][axis].ToString() + "," + run_time_axis[cu][axis].ToString() + ");";
                                        Write_score_data(conn_drive, s_write_score);
                                    }
                                }
                            }
                            // An axis with zero run time gets no new row; record 1 is overwritten
                            // with today's date, RC score and sum instead.
                            if (run_time_axis[cu][axis] == 0)
                            {
                                string s_write_score = "UPDATE score_info_cu" + cu.ToString() +
                                       "_axis" + axis.ToString() + " SET rc_score=" + new_rc_score[cu][axis].ToString() + ",sum_score=" + sum_score[cu][axis].ToString() + ",date_info='" + DateTime.Now.ToString("yyyy/MM/dd") + "' WHERE record_num = 1;";
                                Write_score_data(conn_drive, s_write_score);
                            }
                        }
                        // The rectifier is converted back to the 0–100 scale and written under the
                        // same one-row-per-day rule as the axes.
                        new_rc_score_rect[cu] = new_rc_score_rect[cu] / score_rc_scaling;
                        new_ripple_score_rect[cu] = new_ripple_score_rect[cu] / score_ripple_scaling;
                        new_temperature_score_rect[cu] = new_temperature_score_rect[cu] / score_tem_scaling;

                        if (run_time_rect[cu] > 0)
                        {
                            string sql_cap_date = "SELECT date_info FROM score_info_cu" + cu.ToString() + "_rect ORDER by record_num DESC LIMIT 0,1;";
                            var date = Read_date(conn_drive, sql_cap_date);
                            if (date != ""&&date!=null)
                            {
                                if (date != DateTime.Now.ToString("yyyy/MM/dd"))
                                {
                                    string s_score = "INSERT INTO score_info_cu" + cu.ToString() +
                                        "_rect (rc_score,temp_score,ripple_score,sum_score,date_info,display_sum,display_date,temp,runtime)" +
                                        "VALUE(" + new_rc_score_rect[cu].ToString() + "," + new_temperature_score_rect[cu].ToString() + "," + new_ripple_score_rect[cu].ToString() + "," + new_sum_score_rect[cu].ToString() + ",'" + DateTime.Now.ToString("yyyy/MM/dd") + "'," + Cap_run1[cu].ToString() + ",'" + max_temp_date_rect[cu] + "'," + max_temp_rect[cu].ToString() + "," + run_time_rect[cu].ToString() + ");";
                                    Write_score_data(conn_drive, s_score);
                                }
                            }
                        }                       
                    }
                }
                // Rescaling pass, run only after a baseline replaced Cap_run0: every stored row's
                // RC score is recomputed against the new baseline. Failures are logged separately.
                try
                {
                    if (Score1_Write==true)
                    {
                        for (int cu = 0; cu < cu_num; cu++)
                        {
                            if (ip[cu]!=""&&ip[cu] != null)
                            {
                                if (run_time_rect[cu] > 0)
                                {
                                    // No ORDER BY is given, so rows are handled in the order the
                                    // server returns them.
                                    string sql_score_rc_rect = "SELECT record_num, rc_score,temp_score,ripple_score, sum_score,display_sum  FROM  score_info_cu" + cu.ToString() + "_rect;";
                                    MySqlCommand cmd_score_rc_rect = new MySqlCommand(sql_score_rc_rect, conn_drive);
                                    conn_drive.Open();
                    
                                    // conn_drive stays busy with the open reader, so each UPDATE
                                    // runs on conn_drive_2.
                                    conn_drive_2.Open();

                                    int num = 0;                               
                                    double[] Rc_sco = new double[2];
                                    using (MySqlDataReader reader = cmd_score_rc_rect.ExecuteReader())
                                    {
                                        while (reader.Read())
                                        {
                                            int num_new = reader.GetInt32(0);
                                            double Rc_score_old = reader.GetDouble(1);
                                            double Temp_display = reader.GetDouble(2);
                                            double ripple_display = reader.GetDouble(3);                                 
                                            double new_score = reader.GetDouble(4);
                                            double display_record = reader.GetDouble(5);
                                            num = num + 1; 
                                            // A row with an RC score of exactly 100, or a
                                            // display_sum of 0, keeps its stored RC score. That
                                            // score still acts as the cap for the next row.
                                            if (Rc_score_old != 100 && display_record!=0)
                                            {
                                                // Resizing to the row count makes index num − 1
                                                // valid; Rc_sco keeps each handled row's RC score so
                                                // the next row can be capped against it.
                                                Array.Resize(ref Rc_sco, num);
                                                // Simplifies to 100 × display_sum / Cap_run0. With a
                                                // baseline of 1000, a row showing 950 gets 95; if
                                                // the next row shows 960, its 96 is capped to the
                                                // previous 95.
                                                double new_rc_sco = (score_rc * (display_record / Cap_run0[cu])) / score_rc_scaling;
                                                if (num > 1 && new_rc_sco > Rc_sco[num-2])
                                                {
                                                    new_rc_sco = Rc_sco[num - 2];
                                                }
                                                Rc_sco[num-1] = new_rc_sco;

                                                // The sum is rebuilt from the new RC score and the
                                                // row's stored temperature and ripple scores,
                                                // weighted 0.8, 0.1 and 0.1.
                                                new_score = new_rc_sco * score_rc_scaling + Temp_display * score_tem_scaling + ripple_display * score_ripple_scaling;                                             
                                                string UpdateCmd = "UPDATE  `score_info_cu" + cu.ToString() + "_rect` SET `rc_score` = '" + new_rc_sco.ToString() + "', `sum_score` = '" + new_score.ToString() + "' WHERE (`record_num` = '" + num_new.ToString() + "');";
                                                using (MySqlCommand UpdateCmd_rc_rect = new MySqlCommand(UpdateCmd, conn_drive_2))
                                                {
                                                    UpdateCmd_rc_rect.ExecuteNonQuery();
                                                }
                                            }
                                            else {
                                                Array.Resize(ref Rc_sco, num);
                                                Rc_sco[num - 1] = Rc_score_old;
                                            }                                          
                                        }
                                    }
                                    // Both connections are closed before the next table is
                                    // handled, since the next block opens them again.
                                    conn_drive.Close();
                                    conn_drive_2.Close();
                                    Capacitor.sw.WriteLine(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff") + "_drive system " + cu.ToString() + "_Rectifier unit score updated\r\n");
                                    Capacitor.sw.Flush();
                                }

                                //Axis score calulation----------
                                for (int axis = 0; axis < 6; axis++)
                                {
                                    // Axes are rescaled the same way, independently of the
                                    // rectifier's run time, but only those whose own run time is
                                    // above 0.
                                    if (run_time_axis[cu][axis] > 0)
                                    {
                                        string sql_score_rc_axis = "SELECT record_num, rc_score,temp_score,ripple_score, sum_score,display_sum FROM  score_info_cu" + cu.ToString() + "_axis" + axis.ToString() + ";";
                                        MySqlCommand cmd_score_rc_axis = new MySqlCommand(sql_score_rc_axis, conn_drive);
                                        conn_drive.Open();
                   
                                        conn_drive_2.Open();

                                        int num = 0;
                               
                                        double[] Rc_sco = new double[2];
                                        using (MySqlDataReader reader = cmd_score_rc_axis.ExecuteReader())
                                        {
                                            while (reader.Read())
                                            {
                                                int num_new = reader.GetInt32(0);
                                                double Rc_score_old = reader.GetDouble(1);
                                                double Temp_display = reader.GetDouble(2);
                                                double ripple_display = reader.GetDouble(3);
                                                double new_score = reader.GetDouble(4);
                                                double display_record = reader.GetDouble(5);
                                                num = num + 1;                     
                                                if (Rc_score_old != 100 && display_record != 0)
                                                {
                                                    Array.Resize(ref Rc_sco, num);
                                                    double new_rc_sco = (score_rc * (display_record / Cap_run0[cu])) / score_rc_scaling;
                                                    if (num > 1 && new_rc_sco > Rc_sco[num - 2])
                                                    {
                                                        new_rc_sco = Rc_sco[num - 2];
                                                    }
                                                    Rc_sco[num - 1] = new_rc_sco;

                                                    new_score = new_rc_sco * score_rc_scaling + Temp_display * score_tem_scaling + ripple_display * score_ripple_scaling;
                                        
                                                    string UpdateCmd = "UPDATE  `score_info_cu" + cu.ToString() + "_axis" + axis.ToString() + "` SET `rc_score` = '" + new_rc_sco.ToString() + "', `sum_score` = '" + new_score.ToString() + "' WHERE (`record_num` = '" + num_new.ToString() + "');";
                                                    using (MySqlCommand UpdateCmd_rc_res = new MySqlCommand(UpdateCmd, conn_drive_2))
                                                    {
                                                        UpdateCmd_rc_res.ExecuteNonQuery();
                                                    }
                                                }
                                                else
                                                {
                                                    Array.Resize(ref Rc_sco, num);
                                                    Rc_sco[num - 1] = Rc_score_old;
                                                }
                                            }
                                        }
                                        conn_drive.Close();
                                        conn_drive_2.Close();
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Capacitor.sw.WriteLine(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff") + "_Error in update score" + ex.ToString() + "\r\n");
                    Capacitor.sw.Flush();
                }  

            }
            catch (Exception ex)
            {
                // Any other failure while reading, scoring or writing is logged and ends this run;
                // writes already made stay in the database.
                Capacitor.sw.WriteLine(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff") + "_Error in data calculation:" + ex.ToString() + "\r\n");
                Capacitor.sw.Flush();
            }
        }

        /// <summary>
        /// Takes the last row the query returns. Callers read [0] as the RC score, [1] as
        /// temperature and [2] as ripple; column 0 is skipped. With no row, all three are 0.
        /// </summary>
        private static double[] Read_Score(MySqlConnection sql_conn, string sql)
        {
            MySqlCommand cmd = new MySqlCommand(sql, sql_conn);
            sql_conn.Open();
            MySqlDataReader data_ready = cmd.ExecuteReader();
            double[] scores = new double[3];
            while (data_ready.Read())
            {
                
                scores[0] = data_ready.GetDouble(1);
                scores[1] = data_ready.GetDouble(2);
                scores[2] = data_ready.GetDouble(3);
                
            }
            sql_conn.Close();

            return scores;
        }

        /// <summary>
        /// Returns the last row's first column as text, or an empty string when there is no row;
        /// callers test both null and empty.
        /// </summary>
        private static string Read_date(MySqlConnection sql_conn, string sql)
        {
            MySqlCommand cmd = new MySqlCommand(sql, sql_conn);
            sql_conn.Open();
            MySqlDataReader data_ready = cmd.ExecuteReader();
            string dd = "";
            while (data_ready.Read())
            {
                dd = data_ready.GetString(0);
            }
            sql_conn.Close();

            return dd;
        }
        /// <summary>
        /// Stops at a NULL value, so an aggregate over no matching rows returns 0.
        /// </summary>
        private static double Read_Max_temp(MySqlConnection sql_conn, string sql)
        {
            double dd = 0;
           
            MySqlCommand cmd = new MySqlCommand(sql, sql_conn);
            sql_conn.Open();
            MySqlDataReader data_ready = cmd.ExecuteReader();            
            while (data_ready.Read())
            {
                if (data_ready.IsDBNull(0))
                    break;
                dd = data_ready.GetDouble(0);
            }
            sql_conn.Close();

            return dd;
        }
        /// <summary>
        /// Reads column 0 as Int32, so callers get whole numbers; a NULL value or no row gives 0.
        /// Also used for the asset run time and the stored baseline.
        /// </summary>
        private static double  Read_rc_data(MySqlConnection sql_conn, string sql)
        {
            MySqlCommand cmd = new MySqlCommand(sql, sql_conn);
            sql_conn.Open();
            MySqlDataReader data_ready = cmd.ExecuteReader();
            int dd = 0;            
            while (data_ready.Read())
            {
                if (data_ready.IsDBNull(0))
                    break;
                dd = data_ready.GetInt32(0);
            }
            sql_conn.Close();

            return dd;
        }

        /// <summary>
        /// One query per unit, with the connection opened and closed around each. A missing row
        /// leaves that unit's factor at 0.
        /// </summary>
        private static double[] Read_ripple_factor(MySqlConnection sql_conn)
        {
            double[] ripple_factor = new double[cu_num];
            for (int cu = 0; cu < cu_num; cu++)
            {
                string sql_rf = "select rect_factor_" + cu.ToString() + " from factor where idfactor=1";
                MySqlCommand cmd_rf = new MySqlCommand(sql_rf, sql_conn);
                sql_conn.Open();
                MySqlDataReader data_ready_rf = cmd_rf.ExecuteReader();
                if (data_ready_rf.Read())
                {
                    ripple_factor[cu] = data_ready_rf.GetDouble(0);
                }
                sql_conn.Close();
            }
            return ripple_factor;
        }

        /// <summary>
        /// The caller supplies the column name; the value comes from the row with record_num=1, or
        /// is 0 if that row is absent.
        /// </summary>
        private static double Read_RunTime(MySqlConnection sql_conn, string colum_name)
        {
            double run_times = 0;
            string sql_run_time = "select " + colum_name + " from run_time_info where record_num=1";
            MySqlCommand cmd_run_time = new MySqlCommand(sql_run_time, sql_conn);
            sql_conn.Open();
            MySqlDataReader data_ready_run_time = cmd_run_time.ExecuteReader();
            while (data_ready_run_time.Read())
            {
                run_times = data_ready_run_time.GetDouble(0);
            }
            sql_conn.Close();

            return run_times;
        }

        /// <summary>
        /// Returns {ripple points, temperature points}, each capped at its old value, so the result
        /// never rises above what is already stored.
        /// </summary>
        private static double[] Calcu_Ripple_Temp_Score(double run_time_axis, double factor_ripple, double score_ripple_old_axis, double score_temperature_old_axis, double Max_temp_axis)
        {
            double[] score_return = new double[2];
            // Example: 8760 hours with factor 2 gives 8760 / 2 / 87600 = 0.05, so 10 × 0.95 = 9.5
            // points. A factor of 0 with positive run time makes the quotient infinite, so the
            // score drops to 0.
            double score_ripple_new = score_ripple * (1 - (run_time_axis / factor_ripple / max_use_hour));
            if (score_ripple_new < 0)
            {
                score_ripple_new = 0;
            }
            if (score_ripple_new > score_ripple_old_axis)
            {
                score_ripple_new = score_ripple_old_axis;
            }

            double score_temperture_reduction_percentage;
            // The possible loss scales the old temperature points by the share of 87600 hours run,
            // e.g. 8760 hours on 10 points gives 1.
            double score_temperture_reduction = (run_time_axis / max_use_hour) * score_temperature_old_axis;
            double score_temperture_new;

            if (Max_temp_axis > 82)
            {
                // Example at 85 °C: maxtemp = 85 + 2 × 4 = 93, so the percentage is 2^((85 − 93) /
                // 10) = 2^−0.8 ≈ 0.574. With a possible loss of 1, the new score is 10 − 0.426 ≈
                // 9.57.
                var maxtemp = 85 + ((Max_temp_axis - 83) * 4); //every 1 deerce C above 82 deg C, ac current pulse width is 4%;
                score_temperture_reduction_percentage = (Math.Pow(2, ((85 - maxtemp) / score_tem)));
            }
            else
            {
                score_temperture_reduction_percentage = 1;
            }
            
            // Above 88 °C the percentage is 0, so the full loss applies, e.g. 10 − 1 = 9.
            if (Max_temp_axis > 88)
            {
                score_temperture_reduction_percentage = 0;
            }

            if (Max_temp_axis > 82)
            {
                score_temperture_new = score_temperature_old_axis - score_temperture_reduction * (1 - score_temperture_reduction_percentage);
            }
            else
            {
                score_temperture_new = score_temperature_old_axis;
            }

            // Between 82 and 83 °C maxtemp is below 85 and the percentage exceeds 1. At 82.5 °C it
            // is 2^0.2 ≈ 1.149, which would raise the score, so this cap keeps it at the old
            // value.
            if (score_temperture_new > score_temperature_old_axis)
            {
                score_temperture_new = score_temperature_old_axis;
            }

            score_return[0] = score_ripple_new;
            score_return[1] = score_temperture_new;
            return score_return;
        }

        /// <summary>
        /// Opens the connection only if it is closed, runs the statement and closes the connection
        /// afterwards.
        /// </summary>
        private static void Write_score_data(MySqlConnection sql_conn, string sql)
        {
            MySqlCommand cmd = new MySqlCommand(sql, sql_conn);
            if (sql_conn.State == System.Data.ConnectionState.Closed)
            {
                sql_conn.Open();
            }
            
            cmd.ExecuteNonQuery();
            sql_conn.Close();

            return;
        }
    }
}
