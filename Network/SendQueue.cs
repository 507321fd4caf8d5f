/*
 * Ring buffer of outgoing bytes, filled by Send and drained by the send loop under one lock. When
 * the write offset reaches criticaloffset, the queue records that point as endoffset, wraps the
 * writer to 0 and sets the inverted flag, meaning the writer is a lap ahead. FrontData hands out
 * the contiguous run up to the writer or to endoffset. Dequeue wraps the reader and clears the
 * flag once the reader reaches endoffset.
 */
using System;



namespace Network
{
    public class SendQueue
    {
        private byte[] _qbuffer;
        private int _writeoffset;

        private int _readoffset;
        private bool _writeoffset_inverted;

        private int _criticaloffset;

        /// <summary>
        /// End of valid data in the reader's lap once the writer has wrapped.
        /// </summary>
        private int _endoffset;

        private int _max_size;
        private int _cur_size;
        
        private object lockobj = new object();

        public SendQueue()
        {
        }

        public int _Size { 
            get 
            {
                int ret = 0;
                lock (lockobj)
                {
                    ret = _cur_size;
                }

                return ret;
            } 
        }

        public void Clear()
        {
            _writeoffset = _readoffset = 0;
            _writeoffset_inverted = false;

            _cur_size = 0;
        }

        public bool Initialize(int queuesize)
        {
            // max no use
            if (Constants.MaxpacketSize * 2 >= queuesize)
                return false;

            _qbuffer = new byte[queuesize];

            _criticaloffset = queuesize - Constants.MaxpacketSize;

            _max_size = queuesize;

            Clear();

            return true;
        }

        /// <summary>
        /// Throws when the packet would overrun the reader; otherwise returns the byte total after
        /// queuing.
        /// </summary>
        public int Enqueue(PacketSend send)
        {
            lock (lockobj)
            {
                // bound check
                if (!check_enqueue_bound(send._Size))
                {
                    throw new Exception("Send Buffer Overflow");
                }

                Buffer.BlockCopy(send._Data, 0, _qbuffer, _writeoffset, send._Size);

                _writeoffset += send._Size;

                // Example: with a queue of 800000 bytes and a critical offset of 734465, a
                // 6000-byte packet at 730000 ends at 736000. That offset becomes endoffset as the
                // writer wraps.
                if (_writeoffset >= _criticaloffset)
                {
                    _endoffset = _writeoffset;
                    _writeoffset = 0;
                    _writeoffset_inverted = true;
                }

                _cur_size += send._Size;
            }
            return _cur_size;
        }

        /// <summary>
        /// Returns false when nothing is queued; offset and size then mean nothing. Example: read
        /// 700000 and write 0 after a wrap at 736000 gives a 36000-byte run.
        /// </summary>
        public bool FrontData(ref byte[] buffer, out int offset, out int size)
        {
            bool ret = true;
            lock ( lockobj )
            {
                buffer = _qbuffer;
                offset = _readoffset;
                if ( _writeoffset > _readoffset )
                {
                    size = _writeoffset - _readoffset;
                }
                else
                {
                    size = _endoffset - _readoffset;
                }
                ret = !( 0 == _cur_size );
            }
            
            return ret;
        }

        public void Dequeue(int size)
        {
            lock (lockobj)
            {
                if ( !check_dequeue_bound( size ) )
                {
                    throw new Exception("Send Buffer Underflow");
                }

                // Continuing that example, dequeuing 36000 reaches endoffset, so the reader goes
                // to 0 and the flag clears.
                if (_writeoffset_inverted && (_readoffset + size) >= _endoffset)
                {
                    _endoffset = _criticaloffset;
                    _readoffset = 0;
                    _writeoffset_inverted = false;
                }
                else
                    _readoffset += size;

                _cur_size -= size;
            }
        }

        #region INTERNAL_FUNCTION
        // capacity check
        private bool check_enqueue_bound(int size)
        {
            // Without a wrap, the writer starts below criticaloffset and so has at least
            // MaxpacketSize bytes before the end, enough for any packet.
            if (!_writeoffset_inverted)
                return true;

            // After a wrap, the packet must end at or before the read offset and stay below
            // criticaloffset.
            return _writeoffset + size <= _readoffset && _writeoffset + size < _criticaloffset;
        }

        // underflow check
        private bool check_dequeue_bound(int size)
        {
            // After a wrap, Dequeue bounds the reader by endoffset instead; otherwise the reader
            // must not pass the writer.
            if (_writeoffset_inverted)
                return true;

            return _readoffset + size <= _writeoffset;
        }

        #endregion
    }
}
