/*
 * Checks the arguments, keeps the connection string in a static field and the CU IPs in a fixed
 * array of CU_num slots, then runs DataCalcu.Calculete and then Calculate.ForDisplay on that array
 * while sw appends to Capacitor.log.
 */
using System;
using System.IO;
using CalcuDisplay;
using Display_Calcu;

namespace capacitor_alone_dll
{
    public class Capacitor
    {
        public static int CU_num = 10;
        public static string connect_string_drvie;
        public static StreamWriter sw;

        //args[0]: MySQL connection string, args[1..]: IP of CU0, CU1, ... ("" where there is no CU)
        public static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > CU_num + 1)
            {
                Console.Error.WriteLine("Usage: Capacitor <MySQL connection string> <CU0 IP> [<CU1 IP> ...] (at most " + CU_num.ToString() + " CUs)");
                return 1;
            }
            connect_string_drvie = args[0];
            string[] ip = new string[CU_num];
            // Slot i holds CU i's IP, so two IPs leave ip[2] onward null.
            Array.Copy(args, 1, ip, 0, args.Length - 1);
            using (sw = new StreamWriter("Capacitor.log", true))
            {
                DataCalcu.Calculete(ip);
                Calculate.ForDisplay(ip);
            }
            return 0;
        }
    }
}
