// Stand-in for the Sharp7 library's value helpers that this project calls: S7 data is big-endian.
using System;
using System.Buffers.Binary;

namespace Sharp7
{
    public static class S7
    {
        public static ushort GetWordAt(byte[] Buffer, int Pos)
        {
            return BinaryPrimitives.ReadUInt16BigEndian(Buffer.AsSpan(Pos));
        }
    }

    public static class S7Drv
    {
        public static float GetRealAt(byte[] Buffer, int Pos)
        {
            return BinaryPrimitives.ReadSingleBigEndian(Buffer.AsSpan(Pos));
        }
    }
}
