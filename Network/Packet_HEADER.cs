/*
 * Wire header of 12 bytes with no padding: sequence at bytes 0 to 3, Client at 4 to 7, id at 8 and
 * 9, and size at 10 and 11, all in host byte order.
 */
using System.Runtime.InteropServices;

namespace Network
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Packet_HEADER
    {
        public common _Common;
        public uint Client; //NotUse
        public header _Header;
    }

    [StructLayout(LayoutKind.Explicit)]
    public struct common
    {
        [FieldOffset(0)]
        public uint sequence;        
    }

    [StructLayout(LayoutKind.Explicit)]
    public struct header
    {
        /// <summary>
        /// packetstruct overlays id and size as one uint.
        /// </summary>
        [FieldOffset(0)]
        public uint packetstruct;
        [FieldOffset(0)]
        public ushort id;
        [FieldOffset(2)]
        public ushort size;
    }
}
