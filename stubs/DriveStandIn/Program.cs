// Stand-in for a SINAMICS Control Unit (a device, not rebuilt): it answers the S7 drive parameter
// reads of this project on 127.0.0.1 port 102, and nothing else of a drive. Its arguments give the
// parameter values, one DO:PARAMETER=VALUE each, for example 2:120=1 2:206=110 2:208=400.
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using Sharp7;

namespace DriveStandIn
{
    public class Program
    {
        private static Dictionary<(int, int), double> parameters = new();

        public static void Main(string[] args)
        {
            foreach (string arg in args)
            {
                string[] part = arg.Split(':', '=');
                parameters[(int.Parse(part[0]), int.Parse(part[1]))] = double.Parse(part[2], CultureInfo.InvariantCulture);
            }
            TcpListener listener = new(IPAddress.Loopback, 102);
            listener.Start();
            Console.WriteLine("Drive stand-in listening on 127.0.0.1:102");
            while (true)
            {
                using TcpClient client = listener.AcceptTcpClient();
                try
                {
                    Serve(client.GetStream());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Connection ended: " + ex.Message);
                }
            }
        }

        // Answers one TPKT frame after another until the client closes the connection
        private static void Serve(NetworkStream stream)
        {
            byte[] header = new byte[4];
            while (stream.ReadAtLeast(header, 4, false) == 4)
            {
                byte[] frame = new byte[(header[2] << 8) | header[3]];
                header.CopyTo(frame, 0);
                stream.ReadExactly(frame, 4, frame.Length - 4);
                List<byte> answer;
                // The connection confirm goes out for any rack and slot in the request's TSAP,
                // whereas a real Control Unit refuses a connection request whose TSAP does not
                // name its own rack and slot.
                if (frame[5] == 0xE0)
                {
                    answer = new() { 0x06, 0xD0, 0x00, 0x01, 0x00, 0x01, 0x00 };
                }
                else if (frame[17] == 0xF0)
                {
                    answer = Ack(frame, new byte[] { 0xF0, 0x00, 0x00, 0x01, 0x00, 0x01, frame[23], frame[24] }, new());
                }
                else if (frame[17] == 0x04 && frame[21] == 0xA2)
                {
                    answer = Ack(frame, new byte[] { 0x04, 0x01 }, Item(frame));
                }
                else
                {
                    return;
                }
                answer.InsertRange(0, new byte[] { 0x03, 0x00, (byte)((answer.Count + 4) >> 8), (byte)(answer.Count + 4) });
                stream.Write(answer.ToArray());
            }
        }

        // COTP data frame with the S7 acknowledgement header, its parameter and its data
        private static List<byte> Ack(byte[] frame, byte[] param, List<byte> data)
        {
            List<byte> answer = new() { 0x02, 0xF0, 0x80, 0x32, 0x03, 0x00, 0x00, frame[11], frame[12],
                (byte)(param.Length >> 8), (byte)param.Length, (byte)(data.Count >> 8), (byte)data.Count, 0x00, 0x00 };
            answer.AddRange(param);
            answer.AddRange(data);
            return answer;
        }

        // The item of a drive read: the parameter's value, big-endian, for each requested element
        private static List<byte> Item(byte[] frame)
        {
            int word_len = frame[22];
            int amount = (frame[23] << 8) | frame[24];
            int do_number = (frame[25] << 8) | frame[26];
            int parameter = (frame[27] << 8) | frame[28];
            if (!parameters.TryGetValue((do_number, parameter), out double value))
            {
                return new() { 0x0A, 0x00, 0x00, 0x00 };
            }
            int size = word_len switch
            {
                S7DrvConsts.S7WLByte => 1,
                S7DrvConsts.S7WLWord or S7DrvConsts.S7WLInt => 2,
                _ => 4
            };
            byte[] element = new byte[size];
            if (word_len == S7DrvConsts.S7WLReal)
            {
                BinaryPrimitives.WriteSingleBigEndian(element, (float)value);
            }
            else
            {
                long integer = (long)value;
                for (int i = size - 1; i >= 0; i--, integer >>= 8)
                {
                    element[i] = (byte)integer;
                }
            }
            int length = word_len == S7DrvConsts.S7WLReal ? amount * size : amount * size * 8;
            List<byte> item = new() { 0xFF, (byte)(word_len == S7DrvConsts.S7WLReal ? 0x07 : 0x04), (byte)(length >> 8), (byte)length };
            for (int i = 0; i < amount; i++)
            {
                item.AddRange(element);
            }
            return item;
        }
    }
}
