using System;
using System.Collections.Generic;
using System.Text;

namespace SimpleUdpMediaClient.Util
{
    /// <summary>
    /// Reads and writes the fields the packets share. A guid is one length byte followed by that
    /// many UTF-8 bytes. Every read throws ArgumentException when the datagram is too short.
    /// </summary>
    public static class PacketReader
    {
        /// <summary>
        /// Checks that the datagram is at least minimumLength bytes long and starts with the given type byte.
        /// </summary>
        public static void CheckType(byte[] data, byte type, int minimumLength)
        {
            if (data == null || data.Length < minimumLength)
            {
                throw new ArgumentException("Datagram too short for its packet type.");
            }

            if (data[0] != type)
            {
                throw new ArgumentException("Datagram is of packet type " + data[0] + ", not " + type + ".");
            }
        }

        /// <summary>
        /// Reads the guid that starts at offset and moves offset past it.
        /// </summary>
        public static string ReadGuid(byte[] data, ref int offset)
        {
            if (offset >= data.Length || offset + 1 + data[offset] > data.Length)
            {
                throw new ArgumentException("Datagram too short for its guid.");
            }

            int length = data[offset];
            string guid = Encoding.UTF8.GetString(data, offset + 1, length);
            offset += 1 + length;
            return guid;
        }

        /// <summary>
        /// Appends the guid as its length byte and UTF-8 bytes.
        /// </summary>
        public static void WriteGuid(List<byte> packet, string guid)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(guid ?? string.Empty);
            if (bytes.Length > byte.MaxValue)
            {
                throw new ArgumentException("Guid longer than " + byte.MaxValue + " bytes.");
            }

            packet.Add((byte)bytes.Length);
            packet.AddRange(bytes);
        }
    }
}
