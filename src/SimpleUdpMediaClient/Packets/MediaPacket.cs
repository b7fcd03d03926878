using SimpleUdpMediaClient.Util;

namespace SimpleUdpMediaClient.Packets
{
    /// <summary>
    /// A packet of a media frame. Wire format (see PingPacket): type, source guid, payload.
    /// The relay forwards the whole datagram unchanged, so only the source guid is read.
    /// </summary>
    public abstract class MediaPacket
    {
        private readonly byte type;

        protected MediaPacket(byte type)
        {
            this.type = type;
        }

        public string SourceGuid { get; set; }

        public void FromBytes(byte[] data)
        {
            PacketReader.CheckType(data, this.type, 2);
            int offset = 1;
            this.SourceGuid = PacketReader.ReadGuid(data, ref offset);
        }
    }

    /// <summary>
    /// First packet of a media frame, type 0.
    /// </summary>
    public class MediaHeaderPacket : MediaPacket
    {
        public MediaHeaderPacket() : base(0)
        {
        }
    }

    /// <summary>
    /// Further packet of a media frame, type 1.
    /// </summary>
    public class MediaContinuationPacket : MediaPacket
    {
        public MediaContinuationPacket() : base(1)
        {
        }
    }
}
