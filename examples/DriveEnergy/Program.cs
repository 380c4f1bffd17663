// Example: the capacitor energy of one drive axis, read from its Control Unit over S7.
// dotnet run --project examples/DriveEnergy -- <drive IP> <BLM axis> <axis>
using drivedata;
using Sharp7;

namespace DriveEnergy
{
    public class Program
    {
        public static int Main(string[] args)
        {
            S7Client client = new();
            if (client.ConnectTo(args[0], 0, 0) != 0)
            {
                Console.WriteLine("Connection to the drive at " + args[0] + " failed");
                return 1;
            }
            Console.WriteLine("Capacitor energy: " + CapacitorData.G_Get_RC_info(client, int.Parse(args[1]), int.Parse(args[2])));
            client.Disconnect();
            return 0;
        }
    }
}
