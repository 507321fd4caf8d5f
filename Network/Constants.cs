/*
 * MaxpacketSize equals the largest value the ushort size field can hold, and PacketheaderSize is
 * 12 from Packet_HEADER's packed layout.
 */
using Network;
using System.Runtime.InteropServices;

namespace Network
{
    public static class Constants
    {
        public const int MaxpacketSize = 65535;

        public static readonly int PacketheaderSize = Marshal.SizeOf(typeof(Packet_HEADER));
    }
}
