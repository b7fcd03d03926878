using System.Collections.Generic;
using SimpleUdpMediaClient.Util;

namespace SimpleUdpMediaClient.Packets
{
    /// <summary>
    /// Registers the sender's endpoint under its guid at the relay, which echoes it back.
    /// Wire format (every packet starts with its type byte: 0 media header, 1 media continuation,
    /// 2 control, 3 ping; a guid is one length byte, then its UTF-8 bytes):
    /// type 3, sequence (4 bytes, little-endian), source guid.
    /// </summary>
    public class PingPacket
    {
        public const byte Type = 3;

        public string SourceGuid { get; set; }

        public int Sequence { get; set; }

        public PingPacket()
        {
        }

        public PingPacket(string sourceGuid, int sequence)
        {
            this.SourceGuid = sourceGuid;
            this.Sequence = sequence;
        }

        public void FromBytes(byte[] data)
        {
            PacketReader.CheckType(data, Type, 6);
            this.Sequence = data[1] | data[2] << 8 | data[3] << 16 | data[4] << 24;
            int offset = 5;
            this.SourceGuid = PacketReader.ReadGuid(data, ref offset);
        }

        public byte[] GetBytes()
        {
            List<byte> packet = new List<byte> { Type, (byte)Sequence, (byte)(Sequence >> 8), (byte)(Sequence >> 16), (byte)(Sequence >> 24) };
            PacketReader.WriteGuid(packet, this.SourceGuid);
            return packet.ToArray();
        }
    }
}
