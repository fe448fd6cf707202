// Stand-in for the ELP packet link library, which cannot be had. A packet on a stream is its
// destination address (2 bytes, high first), source address (2), destination port (1),
// source port (1), data length (2), then the data.
using System;

namespace ELP
{
    public class Packet
    {
        public UInt16 DestinationAddress;
        public UInt16 SourceAddress;
        public byte DestinationPort;
        public byte SourcePort;
        public UInt16 DataLength;
        public byte[] Data = new byte[0];

        public byte[] toByteArray()
        {
            byte[] bytes = new byte[8 + DataLength];
            bytes[0] = (byte)(DestinationAddress >> 8);
            bytes[1] = (byte)DestinationAddress;
            bytes[2] = (byte)(SourceAddress >> 8);
            bytes[3] = (byte)SourceAddress;
            bytes[4] = DestinationPort;
            bytes[5] = SourcePort;
            bytes[6] = (byte)(DataLength >> 8);
            bytes[7] = (byte)DataLength;
            Array.Copy(Data, 0, bytes, 8, Math.Min(DataLength, Data.Length));
            return bytes;
        }
    }
}
