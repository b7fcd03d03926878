using System;
using SimpleUdpMediaClient.Util;

namespace SimpleUdpMediaClient.Packets
{
    /// <summary>
    /// Enables or disables the relay's forwarding of media from the source guid to the target guid.
    /// Wire format (see PingPacket): type 2, command (0 enable, 1 disable), source guid, target guid.
    /// </summary>
    public class ControlPacket
    {
        public const byte Type = 2;

        public enum CommandType
        {
            enableRouting,
            disableRouting
        }

        public string SourceGuid { get; set; }

        public string TargetGuid { get; set; }

        public CommandType Command { get; set; }

        public void FromBytes(byte[] data)
        {
            PacketReader.CheckType(data, Type, 4);
            if (!Enum.IsDefined(typeof(CommandType), (int)data[1]))
            {
                throw new ArgumentException("Unknown control command " + data[1] + ".");
            }

            this.Command = (CommandType)data[1];
            int offset = 2;
            this.SourceGuid = PacketReader.ReadGuid(data, ref offset);
            this.TargetGuid = PacketReader.ReadGuid(data, ref offset);
        }
    }
}
