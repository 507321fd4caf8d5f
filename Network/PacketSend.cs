/*
 * Builds an outgoing packet in a MaxpacketSize buffer whose header is written through a
 * Packet_HEADER overlay. _Size is the number of leading bytes that SendQueue copies when the
 * packet is queued.
 */
using System;

using System.CodeDom;

namespace Network
{
    public class PacketSend
    {
        private byte[] _data;
        public byte[] _Data { get { return _data; } }

        private int _size;
        public int _Size { get { return _size; } }

        /// <summary>
        /// Writes the opcode and sets both the header size and _Size to the 12-byte header length.
        /// Bytes after the header keep their old contents.
        /// </summary>
        public unsafe void Clear(ushort opcode)
        {
            fixed (byte* ptr = &_data[0])
            {
                Packet_HEADER* packet = (Packet_HEADER*)ptr;
                packet->_Header.id = opcode;
                _size = (packet->_Header.size = (ushort)Constants.PacketheaderSize);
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

                    return header->_Common.sequence;
                }
            }
            set
            {
                fixed (byte* ptr = &_data[0])
                {
                    Packet_HEADER* header = (Packet_HEADER*)ptr;


                    header->_Common.sequence = value;
                }
            }
        }
        /// <summary>
        /// Copies only the first ps._Size bytes and takes that size, so the header's size field
        /// comes along with them.
        /// </summary>
        public void copy( PacketSend ps )
        {
            Buffer.BlockCopy(ps._data, 0, _data, 0, ps._size);
            _size = ps._size;
        }

        /// <summary>
        /// Clear writes into _data, so the array is allocated first.
        /// </summary>
        public PacketSend(ushort opcode)
        {
            _data = new byte[Constants.MaxpacketSize];
            Clear(opcode);
        }
    }
}
