/*
 * Ring buffer of received packets, each stored whole and contiguous. A packet only starts below
 * criticaloffset, which is the queue size minus MaxpacketSize, so a packet of up to 65535 bytes
 * always fits before the end. Once the write or read offset reaches that mark, it wraps to 0 and
 * its round count grows. A lock serializes the receive loop's Enqueue with Recv's Dequeue.
 */
using System;

namespace Network
{
   
    public class Queue
    {
        private byte[] _qbuffer;
        
        private int _writeoffset;
        private ulong _writeround;   //add correct result
        
        private int _readoffset;
        private ulong _readround;
        
        private int _criticaloffset;

        private int _datacount;

        private object lockobj = new object();

        public Queue()
        {
        
        }

        public void Clear()
        {
            _writeoffset = _readoffset = 0;
            _readround = _writeround = 0;

            _datacount = 0;
        }

        /// <summary>
        /// queuesize must exceed twice MaxpacketSize. Example: 200000 gives a critical offset of
        /// 134465. A 5000-byte packet written at 130000 ends at 135000, so the writer wraps to 0,
        /// and the reader wraps at the same point when it reads that packet.
        /// </summary>
        public bool Initialize(int queuesize)
        {

            if (Constants.MaxpacketSize * 2 >= queuesize)
                return false;
            
            _qbuffer = new byte[queuesize];

            Clear();

            _criticaloffset = queuesize - Constants.MaxpacketSize;

            return true;
        }

        /// <summary>
        /// Refuses a packet only when the writer is one round ahead of the reader and the packet
        /// would reach the read offset. Dequeue decides emptiness by the packet count alone.
        /// </summary>
        public bool Enqueue(byte[] buffer, int offset, int size)
        {
            lock (lockobj)
            {
                //bufferfull
                if (((_writeround - 1) == _readround) && ((_writeoffset + size) >= _readoffset))
                    //1. (Write+1) == read
                    //2. new_size over max
                return false;

                System.Buffer.BlockCopy(buffer, offset, _qbuffer, _writeoffset, size);

                //Assume size for receive packet
                _writeoffset += size;

                _datacount++;

                if (_writeoffset >= _criticaloffset)
                {
                    _writeoffset = 0;
                    _writeround++;
                }
            }

            return true;
        }

        public bool Dequeue(PacketRecv packetrecv)
        {
            lock (lockobj)
            {
                //bufferEmpty
                if (0 == _datacount)
                    return false;

                packetrecv.SetData(_qbuffer, _readoffset);

                // Advances by the length from the packet's own header, matching Enqueue's step, so
                // both sides wrap at the same offset.
                if ((_readoffset + packetrecv.Length) >= _criticaloffset)
                {
                    _readoffset = 0;
                    _readround++;
                }
                else
                    _readoffset += packetrecv.Length;               

                _datacount--;

            }
            
            return true;
        }

        
    }
}
