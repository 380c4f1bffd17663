// Stand-in for the part of the Sharp7 library that this project calls (no registry serves Sharp7):
// an S7 client that connects to a SINAMICS Control Unit over ISO-on-TCP (RFC 1006, port 102)
// and reads drive parameters. Written from the project's callers and the S7 protocol.
using System;
using System.Net.Sockets;

namespace Sharp7
{
    public class S7Client
    {
        /// <summary>
        /// These error numbers belong to this stub, while Sharp7 reports failures with its own,
        /// larger codes such as errIsoConnect and errCliNegotiatingPDU, so only a result of zero
        /// means the same in both.
        /// </summary>
        private const int errTCPConnect = 1;
        private const int errTCPData = 2;
        private const int errISOConnect = 3;
        private const int errS7Negotiate = 4;
        private const int errS7Read = 5;
        private const int errItem = 6;

        private TcpClient tcp;
        private NetworkStream stream;
        private int pdu_ref = 0;

        public int ConnectTo(string Address, int Rack, int Slot)
        {
            try
            {
                tcp = new TcpClient();
                tcp.Connect(Address, 102);
                tcp.ReceiveTimeout = 3000;
                stream = tcp.GetStream();
            }
            catch (Exception)
            {
                Disconnect();
                return errTCPConnect;
            }
            // COTP connection request, the remote TSAP naming rack and slot
            byte[] cr = Exchange(new byte[] { 0x11, 0xE0, 0x00, 0x00, 0x00, 0x01, 0x00, 0xC0, 0x01, 0x0A,
                0xC1, 0x02, 0x01, 0x00, 0xC2, 0x02, 0x01, (byte)(Rack * 32 + Slot) });
            if (cr == null || cr.Length < 6 || cr[5] != 0xD0)
            {
                Disconnect();
                return errISOConnect;
            }
            // S7 setup communication, asking for a PDU of 480 bytes
            byte[] ack = Exchange(new byte[] { 0x02, 0xF0, 0x80, 0x32, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x08, 0x00, 0x00,
                0xF0, 0x00, 0x00, 0x01, 0x00, 0x01, 0x01, 0xE0 });
            // Only the acknowledgement's header is checked and the granted PDU length is dropped,
            // whereas Sharp7 keeps the negotiated length and splits larger reads to fit it; here
            // each read goes out as one request whatever its size.
            if (ack == null || ack.Length < 19 || ack[7] != 0x32 || ack[8] != 0x03 || ack[17] != 0 || ack[18] != 0)
            {
                Disconnect();
                return errS7Negotiate;
            }
            return 0;
        }

        public int ReadDrvArea(int DONumber, int ParameterNumber, int Start, int Amount, int WordLen, byte[] Buffer)
        {
            if (stream == null)
            {
                return errTCPData;
            }
            pdu_ref = (pdu_ref + 1) & 0xFFFF;
            byte[] answer = Exchange(new byte[] { 0x02, 0xF0, 0x80,
                0x32, 0x01, 0x00, 0x00, (byte)(pdu_ref >> 8), (byte)pdu_ref, 0x00, 0x0E, 0x00, 0x00,
                0x04, 0x01,
                0x12, 0x0A, 0xA2, (byte)WordLen, (byte)(Amount >> 8), (byte)Amount, (byte)(DONumber >> 8), (byte)DONumber,
                (byte)(ParameterNumber >> 8), (byte)ParameterNumber, (byte)(Start >> 8), (byte)Start });
            if (answer == null)
            {
                return errTCPData;
            }
            if (answer.Length < 22 || answer[7] != 0x32 || answer[8] != 0x03 || answer[17] != 0 || answer[18] != 0)
            {
                return errS7Read;
            }
            int size = Amount * WordSize(WordLen);
            if (answer[21] != 0xFF || answer.Length < 25 + size)
            {
                return errItem;
            }
            Array.Copy(answer, 25, Buffer, 0, size);
            return 0;
        }

        public void Disconnect()
        {
            tcp?.Close();
            tcp = null;
            stream = null;
        }

        private static int WordSize(int WordLen)
        {
            switch (WordLen)
            {
                case S7DrvConsts.S7WLByte: return 1;
                case S7DrvConsts.S7WLWord:
                case S7DrvConsts.S7WLInt: return 2;
                default: return 4;
            }
        }

        // Sends one TPKT frame holding the payload and returns the whole answer frame, null when the line fails
        private byte[] Exchange(byte[] payload)
        {
            try
            {
                byte[] frame = new byte[payload.Length + 4];
                frame[0] = 0x03;
                frame[2] = (byte)(frame.Length >> 8);
                frame[3] = (byte)frame.Length;
                Array.Copy(payload, 0, frame, 4, payload.Length);
                stream.Write(frame, 0, frame.Length);

                byte[] header = new byte[4];
                stream.ReadExactly(header, 0, 4);
                byte[] answer = new byte[(header[2] << 8) | header[3]];
                Array.Copy(header, answer, 4);
                stream.ReadExactly(answer, 4, answer.Length - 4);
                return answer;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
