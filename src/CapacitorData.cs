/*
 * Works out a stored-energy figure for a drive's capacitors. G_Get_RC_info reads the drive type
 * and rating parameters over an S7 connection through the two private read helpers. It builds a
 * text key of the form letter, voltage, "V", power, "KW" and passes it to Getdata. Getdata looks
 * the key up in a fixed table holding two numbers per rating, and the caller combines those
 * numbers or, in one multi-axis case, uses a fixed value. No state is kept between calls: the
 * table is rebuilt each time Getdata runs.
 */
using System.Collections.Generic;
using Sharp7;
namespace drivedata
{
    public class CapacitorData
    {
        /// <summary>
        /// Maps a rating key to a two-element array. It returns the table entry when the key exists
        /// and otherwise a new array of two zeros.
        /// </summary>
        public static double[] Getdata(string drive_string)
        {
            // This zero pair is what an unknown key gets, including the empty string G_Get_RC_info
            // passes when no branch builds a key.
            double[] data = new double[2];

            // The default string comparer is ordinal and case-sensitive, so a key must match
            // exactly, e.g. "G400V110KW" but not "g400v110kw" or "G400.0V110KW". One key,
            // "M400V800KWS", carries an extra trailing letter.
            var myDictionary = new Dictionary<string, double[]>();
            myDictionary["G400V110KW"] = new double[] { 7200, 40 };
            myDictionary["G400V132KW"] = new double[] { 9600, 33 };
            myDictionary["G400V160KW"] = new double[] { 11600, 33 };
            myDictionary["G400V200KW"] = new double[] { 14500, 24 };
            myDictionary["G400V250KW"] = new double[] { 19500, 15 };
            myDictionary["G400V315KW"] = new double[] { 24000, 15 };
            myDictionary["G400V400KW"] = new double[] { 28800, 15 };
            myDictionary["G400V450KW"] = new double[] { 31200, 15 };
            myDictionary["G400V560KW"] = new double[] { 36900, 12 };
            myDictionary["G600V110KW"] = new double[] { 4200, 70 };
            myDictionary["G600V132KW"] = new double[] { 5800, 50 };
            myDictionary["G600V160KW"] = new double[] { 7300, 50 };
            myDictionary["G600V200KW"] = new double[] { 8670, 33 };
            myDictionary["G600V250KW"] = new double[] { 9870, 24 };
            myDictionary["G600V315KW"] = new double[] { 11200, 24 };
            myDictionary["G600V400KW"] = new double[] { 15470, 20 };
            myDictionary["G600V450KW"] = new double[] { 19200, 16.5 };
            myDictionary["G600V560KW"] = new double[] { 23200, 16.5 };
            myDictionary["G690V75KW"] = new double[] { 2470, 100 };
            myDictionary["G690V90KW"] = new double[] { 2470, 100 };
            myDictionary["G690V110KW"] = new double[] { 2800, 100 };
            myDictionary["G690V132KW"] = new double[] { 3870, 100 };
            myDictionary["G690V160KW"] = new double[] { 4200, 70 };
            myDictionary["G690V200KW"] = new double[] { 5800, 50 };
            myDictionary["G690V250KW"] = new double[] { 7300, 50 };
            myDictionary["G690V315KW"] = new double[] { 8670, 33 };
            myDictionary["G690V400KW"] = new double[] { 9870, 24 };
            myDictionary["G690V450KW"] = new double[] { 12100, 24 };
            myDictionary["G690V560KW"] = new double[] { 16600, 20 };
            myDictionary["G690V710KW"] = new double[] { 19200, 16.5 };
            myDictionary["G690V800KW"] = new double[] { 23200, 16.5 };
            // Every M row has 0 as its second value, so the product formula in G_Get_RC_info would
            // give 0 for it. That method only builds keys starting with "G", so these rows are
            // reached only through a direct call to Getdata.
            myDictionary["M400V1.1KW"] = new double[] { 110, 0 };
            myDictionary["M400V2.2KW"] = new double[] { 110, 0 };
            myDictionary["M400V4KW"] = new double[] { 110, 0 };
            myDictionary["M400V7.5KW"] = new double[] { 220, 0 };
            myDictionary["M400V10KW"] = new double[] { 390, 0 };
            myDictionary["M400V15KW"] = new double[] { 705, 0 };
            myDictionary["M400V22KW"] = new double[] { 1230, 0 };
            myDictionary["M400V30KW"] = new double[] { 1410, 0 };
            myDictionary["M400V37KW"] = new double[] { 1880, 0 };
            myDictionary["M400V55KW"] = new double[] { 2820, 0 };
            myDictionary["M400V75KW"] = new double[] { 3995, 0 };
            myDictionary["M400V110KW"] = new double[] { 4200, 0 };
            myDictionary["M400V132KW"] = new double[] { 5200, 0 };
            myDictionary["M400V160KW"] = new double[] { 6300, 0 };
            myDictionary["M400V200KW"] = new double[] { 7800, 0 };
            myDictionary["M400V250KW"] = new double[] { 9600, 0 };
            myDictionary["M400V315KW"] = new double[] { 12600, 0 };
            myDictionary["M400V400KW"] = new double[] { 15600, 0 };
            myDictionary["M400V450KW"] = new double[] { 16800, 0 };
            myDictionary["M400V560KW"] = new double[] { 18900, 0 };
            myDictionary["M400V710KW"] = new double[] { 26100, 0 };
            myDictionary["M400V800KW"] = new double[] { 28800, 0 };
            myDictionary["M400V800KWS"] = new double[] { 19200, 0 };
            myDictionary["M690V75KW"] = new double[] { 1200, 0 };
            myDictionary["M690V90KW"] = new double[] { 1200, 0 };
            myDictionary["M690V110KW"] = new double[] { 1600, 0 };
            myDictionary["M690V132KW"] = new double[] { 2800, 0 };
            myDictionary["M690V160KW"] = new double[] { 2800, 0 };
            myDictionary["M690V200KW"] = new double[] { 2800, 0 };
            myDictionary["M690V250KW"] = new double[] { 3900, 0 };
            myDictionary["M690V315KW"] = new double[] { 4200, 0 };
            myDictionary["M690V400KW"] = new double[] { 7400, 0 };
            myDictionary["M690V450KW"] = new double[] { 7400, 0 };
            myDictionary["M690V560KW"] = new double[] { 7400, 0 };
            myDictionary["M690V710KW"] = new double[] { 11100, 0 };
            myDictionary["M690V800KW"] = new double[] { 11100, 0 };
            myDictionary["M690V900KW"] = new double[] { 14400, 0 };
            myDictionary["M690V1000KW"] = new double[] { 14400, 0 };
            myDictionary["M690V1200KW"] = new double[] { 19200, 0 };
            myDictionary["B400V20KW"] = new double[] { 940, 0 };
            myDictionary["B400V40KW"] = new double[] { 1880, 0 };
            myDictionary["B400V100KW"] = new double[] { 4100, 0 };
            myDictionary["B400V900KW"] = new double[] { 34800, 2.2 };
            myDictionary["B690V1500KW"] = new double[] { 19500, 4 };
            myDictionary["S400V5KW"] = new double[] { 220, 0 };
            myDictionary["S400V10KW"] = new double[] { 330, 0 };
            myDictionary["S400V16KW"] = new double[] { 705, 0 };
            myDictionary["S400V36KW"] = new double[] { 1410, 0 };
            myDictionary["S400V55KW"] = new double[] { 1880, 0 };
            myDictionary["S400V250KW"] = new double[] { 8400, 12 };
            myDictionary["S400V355KW"] = new double[] { 12000, 12 };
            myDictionary["S400V500KW"] = new double[] { 16800, 4 };
            myDictionary["S400V630KW"] = new double[] { 18900, 4 };
            myDictionary["S400V800KW"] = new double[] { 28800, 4 };
            myDictionary["S690V450KW"] = new double[] { 5600, 12 };
            myDictionary["S690V710KW"] = new double[] { 7400, 4 };
            myDictionary["S690V1000KW"] = new double[] { 11100, 4 };
            myDictionary["S690V1400KW"] = new double[] { 14400, 4 };
            myDictionary["A400V16KW"] = new double[] { 705, 6.8 };
            myDictionary["A400V36KW"] = new double[] { 1610, 6.8 };
            myDictionary["A400V55KW"] = new double[] { 1880, 6.8 };
            myDictionary["A400V80KW"] = new double[] { 2820, 6.8 };
            myDictionary["A400V120KW"] = new double[] { 3995, 6.8 };
            myDictionary["A400V132KW"] = new double[] { 4200, 6.8 };
            myDictionary["A400V160KW"] = new double[] { 5200, 6.8 };
            myDictionary["A400V235KW"] = new double[] { 7800, 3.4 };
            myDictionary["A400V300KW"] = new double[] { 9600, 3.4 };
            myDictionary["A400V380KW"] = new double[] { 12600, 2.2 };
            myDictionary["A400V450KW"] = new double[] { 15600, 2.2 };
            myDictionary["A400V500KW"] = new double[] { 16800, 1.1 };
            myDictionary["A400V630KW"] = new double[] { 18900, 1.1 };
            myDictionary["A400V800KW"] = new double[] { 26100, 1.1 };
            myDictionary["A400V900KW"] = new double[] { 28800, 1.1 };
            myDictionary["A690V630KW"] = new double[] { 7400, 4 };
            myDictionary["A690V800KW"] = new double[] { 11100, 2 };
            myDictionary["A690V900KW"] = new double[] { 11100, 2 };
            myDictionary["A690V1100KW"] = new double[] { 14400, 2 };
            myDictionary["A690V1400KW"] = new double[] { 19200, 2 };
            // The returned array is the table's own entry. Because the table is rebuilt on every
            // call, changing it affects no later lookup.
            if (myDictionary.ContainsKey(drive_string))
            {
                data = myDictionary[drive_string];
            }

            return data;
        }
        /// <summary>
        /// Returns a capacitor energy figure for axis_num. It reads the drive type first, then
        /// picks which parameters form the key according to that type and BLM_axis_num. The result
        /// is 0 when no key is built, the key is not in the table, or the multi-axis case hits no
        /// fixed value.
        /// </summary>
        public static double G_Get_RC_info(S7Client ActiveClient, int BLM_axis_num, int axis_num)
        {
            string drive_string = "";
            double CapEnergy = 0;
            double refValue = 0;
            double kw = 0;
            double power;
            double voltage;
            // Parameter 120 is read as an unsigned word and selects the branch. A value of 0
            // matches neither branch, so the key stays empty and the result is 0.
            int DriveType = Read_S7_int(ActiveClient, axis_num, 120);
            if (DriveType == 1)
            {
                power = Read_S7_float(ActiveClient, axis_num, 206);
                voltage = Read_S7_float(ActiveClient, axis_num, 208);
                // double.ToString uses the current culture and prints whole values without
                // decimals. For example, voltage 400 and power 110 give "G400V110KW", while a
                // value such as 1.1 prints with the culture's decimal separator.
                drive_string = "G" + voltage.ToString() + "V" + power.ToString() + "KW";
            }
            if (DriveType >= 2)
            {
                if (BLM_axis_num == 0)
                {
                    // With no BLM axis, power comes from parameter 7250 instead of 206. Voltage
                    // still comes from 208.
                    kw = Read_S7_float(ActiveClient, axis_num, 7250);
                    voltage = Read_S7_float(ActiveClient, axis_num, 208);
                    drive_string = "G" + voltage.ToString() + "V" + kw.ToString() + "KW";
                }
                if (BLM_axis_num > 0)
                {
                    // The reference value is read from the BLM axis, not from axis_num. Only a
                    // value above 1200 leads to reading axis_num's own ratings; otherwise the key
                    // stays empty.
                    refValue = Read_S7_float(ActiveClient, BLM_axis_num, 7250);
                    if (refValue > 1200)
                    {
                        kw = Read_S7_float(ActiveClient, axis_num, 7250);
                        voltage = Read_S7_float(ActiveClient, axis_num, 208);
                        drive_string = "G" + voltage.ToString() + "V" + kw.ToString() + "KW";
                    }
                }
            }
            // The lookup runs on every path, but the BLM branch below ignores its result.
            double[] data = Getdata(drive_string);
            if (DriveType == 1)
            {
                // Twice the product of the two table values, divided by 1000. For example,
                // "G400V110KW" gives 2 × 40 × 7200 / 1000 = 576, and "G690V75KW" gives 2 × 100 ×
                // 2470 / 1000 = 494.
                CapEnergy = 2 * data[1] * data[0] / 1000;
            }
            if (DriveType >= 2)
            {
                if (BLM_axis_num == 0)
                {
                    CapEnergy = 2 * data[1] * data[0] / 1000;
                }
                if (BLM_axis_num > 0)
                {
                    if (refValue > 1200)
                    {
                        // In this branch the table is not used. Power read as exactly 1200 or 1000
                        // selects a fixed figure, and any other value leaves CapEnergy at 0, even
                        // when the key exists in the table.
                        if (kw == 1200)
                        {
                            CapEnergy = 309600;
                        }
                        if (kw == 1000)
                        {
                            CapEnergy = 328800;
                        }
                    }
                }
            }
            return CapEnergy;
        }
        /// <summary>
        /// Reads one S7 real from drive object axis_num, parameter para_num, index 0. It decodes
        /// the first four bytes of the buffer as a float.
        /// </summary>
        private static double Read_S7_float(S7Client ActiveClient, int axis_num, int para_num)
        {
            byte[] buffer = new byte[8];
            ActiveClient.ReadDrvArea(axis_num, para_num, 0, 1, S7DrvConsts.S7WLReal, buffer);
            return S7Drv.GetRealAt(buffer, 0);
        }
        /// <summary>
        /// Reads one S7 word from the same kind of address. GetWordAt yields an unsigned 16-bit
        /// value, 0 to 65535, which is widened to int.
        /// </summary>
        private static int Read_S7_int(S7Client ActiveClient, int axis_num, int para_num)
        {
            byte[] buffer = new byte[4];
            ActiveClient.ReadDrvArea(axis_num, para_num, 0, 1, S7DrvConsts.S7WLWord, buffer);
            return S7.GetWordAt(buffer, 0);
        }
    }
}
