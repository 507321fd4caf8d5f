/*
 * Holds bytes read from a NetworkStream in one flat array, with read and write positions around
 * the unparsed span. The caller reads into the free tail, consumes packets by advancing the read
 * position, then calls arrange to slide the leftover bytes to the front.
 */
using System;


using System.Net.Sockets;

namespace Network
{
    public class CBuffer
    {
        protected int _read_pos;
        protected int _write_pos;
        protected byte[] _buffer;
        protected int _max_size;

        public CBuffer(int max_size)
        {
            _max_size = max_size;

            _read_pos = 0;
            _write_pos = 0;
            _buffer = new byte[_max_size];
        }

        /// <summary>
        /// Reads at most the free size into the space after the write position. That count fits
        /// only when the read position is 0, so arrange must run between reads, as OnReceive does.
        /// A zero-byte read returns false, which ends the receive loop.
        /// </summary>
        public virtual bool recv_data_copy(NetworkStream networkStream)
        {
            int recv_size = networkStream.Read(get_buffer(), get_write_pos(), get_emtpy_size());

            if (0 == recv_size)
            {
                return false;
            }

            set_write_pos(recv_size);

            return true;
        }

        public byte[] get_buffer() { return _buffer; }
        public int get_read_pos() { return _read_pos; }
        public int get_write_pos() { return _write_pos; }
        /// <summary>
        /// Both setters add to the position rather than assign it.
        /// </summary>
        public void set_read_pos(int add_pos) { _read_pos += add_pos; }
        public void set_write_pos(int add_pos) { _write_pos += add_pos; }
        public int get_max_size() { return _max_size; }
        public int get_emtpy_size() { return _max_size - get_used_size(); }
        public int get_used_size() { return _write_pos - _read_pos; }

        public void arrange()
        {
            int used_size = get_used_size();
            if (used_size <= 0)
            {
                _write_pos = _read_pos = 0;
                return;
            }

            // Example: read 100 and write 150 copies 50 bytes to index 0, leaving read 0 and write
            // 50.
            Buffer.BlockCopy(_buffer, _read_pos, _buffer, 0, used_size);
            _read_pos = 0;
            _write_pos = used_size;
        }
    }
}
