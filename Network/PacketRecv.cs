/*
 * Holds one received packet, copied from the receive queue into a MaxpacketSize buffer, and reads
 * its header fields through a Packet_HEADER overlay. parse reads payload structs in sequence from
 * an offset that clear sets just past the 12-byte header. It refuses any read that would run past
 * the header's size.
 */
using System;
using System.Runtime.InteropServices;

namespace Network
{
    public class PacketRecv
    {
        private byte[] _data;
        private int _offset;

        public void clear()
        {
            _offset = Constants.PacketheaderSize;
        }
        /// <summary>
        /// Copies as many bytes as the header at src[offset] states, so the whole packet must lie
        /// contiguously in src. The parse offset is left unchanged.
        /// </summary>
        public unsafe void SetData(byte[] src, int offset)
        { 
            fixed (byte* ptr = &src[offset])
            {
                 Packet_HEADER* header = (Packet_HEADER*)ptr;
                 System.Buffer.BlockCopy(src, offset, _data, 0, header->_Header.size);
            }
        }

        /// <summary>
        /// The size comes from the runtime type of dst. Example: with header size 20 and offset 12,
        /// a 4-byte int moves the offset to 16. An 8-byte struct next would need 24, which is over
        /// 20, so parse returns false and leaves the offset and dst unchanged.
        /// </summary>
        public unsafe bool parse<T>(ref T dst)
        {
            fixed (byte* ptr = &_data[0])
            {
                Packet_HEADER* packet = (Packet_HEADER*)ptr;

                int size = Marshal.SizeOf(dst);
                if (_offset + size > packet->_Header.size)
                    return false;

                fixed (byte* ptr2 = &_data[_offset])
                {
                    dst = (T)Marshal.PtrToStructure((IntPtr)ptr2, typeof(T));
                    _offset += size;
                }
            }

            return true;
        }
        /// <summary>
        /// Checks all count elements up front, then fills dst[0] to dst[count-1]; dst must already
        /// hold at least count elements.
        /// </summary>
        public unsafe bool parse<T>(ref T[] dst, int count)
        {
            fixed (byte* ptr = &_data[0])
            {
                Packet_HEADER* packet = (Packet_HEADER*)ptr;

                int size = Marshal.SizeOf(typeof(T));
                if (_offset + size * count > packet->_Header.size)
                    return false;

                for ( int i = 0; i < count; i++ )
                {
                    fixed (byte* ptr2 = &_data[_offset])
                    {
                        dst[i] = (T)Marshal.PtrToStructure((IntPtr)ptr2, typeof(T));
                        _offset += size;
                    }
                }
            }

            return true;
        }
        public unsafe ushort Length
        {
            get
            {
                fixed (byte* ptr = &_data[0])
                {
                    Packet_HEADER* packet = (Packet_HEADER*)ptr;
                    return packet->_Header.size;
                }
            }
        }

        public unsafe ushort id
        {
            get
            {
                fixed (byte* ptr = &_data[0])
                {
                    Packet_HEADER* header = (Packet_HEADER*)ptr;
                    return header->_Header.id;
                }
            }
        }
        public unsafe uint Seq
        {
            get
            {
                fixed (byte* ptr = &_data[0])
                {
                    Packet_HEADER* header = (Packet_HEADER*)ptr;
                    // With CDescrypt, these four bytes are the ones decrypt uses as the packet
                    // key.
                    return header->_Common.sequence;
                }
            }
        }

        public PacketRecv()
        {
            clear();
            _data = new byte[Constants.MaxpacketSize];
        }
    }
}
