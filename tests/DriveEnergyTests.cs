using System.Diagnostics;
using drivedata;
using Sharp7;
using Xunit;

namespace CapacitorTests
{
    public class DriveEnergyTests
    {
        [Fact]
        public void DriveEnergy_FromDriveTypePowerAndVoltage()
        {
            ProcessStartInfo start = new("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(typeof(DriveStandIn.Program).Assembly.Location);
            "2:120=1 2:206=110 2:208=400 3:120=2 3:206=132 3:7250=110 3:208=600 4:7250=1500 5:120=2 5:7250=1200 5:208=690 6:120=1 6:206=111 6:208=400"
                .Split(' ').ToList().ForEach(start.ArgumentList.Add);
            using Process drive = Process.Start(start)!;
            try
            {
                // Its first output line is awaited before connecting.
                drive.StandardOutput.ReadLine();
                S7Client client = new();
                Assert.Equal(0, client.ConnectTo("127.0.0.1", 0, 0));
                // type 1: r206 110 kW, r208 400 V: G400V110KW, 2 x 40 x 7200 / 1000
                Assert.Equal(576, CapacitorData.G_Get_RC_info(client, 0, 2));
                // type 2 without BLM: the power of p7250 (110 kW, not r206's 132): G600V110KW
                Assert.Equal(2 * 70 * 4200 / 1000, CapacitorData.G_Get_RC_info(client, 0, 3));
                // a BLM over 1200 kW with an axis of 1200 kW
                Assert.Equal(309600, CapacitorData.G_Get_RC_info(client, 4, 5));
                // a drive the table does not hold
                Assert.Equal(0, CapacitorData.G_Get_RC_info(client, 0, 6));
                client.Disconnect();
            }
            finally
            {
                drive.Kill();
            }
        }
    }
}
