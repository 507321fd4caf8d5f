/*
 * Runs a TCP client connection on background workers. Initialize resolves the host and sizes the
 * queues. Connect opens the socket on a worker that then starts a receive loop and a send loop.
 * The receive loop decrypts each header in place, cuts whole packets out of the CBuffer and stores
 * them in a Queue that Recv polls. Send appends packets to a SendQueue and signals the send loop,
 * which writes contiguous runs to the stream; failure in either loop ends in Disconnect(false),
 * which raises eDisconnected once.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace Network
{


    /// <summary>
    /// Connection event args: Result holds a bool inside the connect worker and the socket handle
    /// when the handlers are raised.
    /// </summary>
    public class NetWorkEvent : SocketException
    {
        public Object Result { get; set; }
    }

    public class ClientNet
    {
        //////////////////////// Event Kind /////////////////////////////
        public delegate void ConnectingSuccessedEventHandler(object sender, NetWorkEvent e);
        public delegate void ConnectingFailedEventHandler(object sender, NetWorkEvent e);
        public delegate void DisconnectedEventHandler(object sender, NetWorkEvent e);
        public delegate void SystemErrorHandler(string msg);

        private event ConnectingSuccessedEventHandler eConnectingSuccessed;
        private event ConnectingFailedEventHandler eConnectingFailed;
        private event DisconnectedEventHandler eDisconnected;
        private event SystemErrorHandler eError;

        ////////////////////////// Property ////////////////////////////////
        public bool Connected { get { return clientSocket == null ? false : bConnect && clientSocket.Connected; } }
        /// <summary>
        /// Maps straight to Socket.NoDelay, where true turns Nagle's algorithm off. It dereferences
        /// the socket, so Connect must have run first.
        /// </summary>
        public bool Nagle { get { return clientSocket.NoDelay; } set { clientSocket.NoDelay = value; } }

        ////////////////////////// Member Value /////////////////////////////
        private Socket clientSocket;

        private NetworkStream networkStream;
        private BackgroundWorker bwReceiver;
        private BackgroundWorker bwSender;

        private IPEndPoint remoteEP;

        private IDescrypt _descrypt;

        private CBuffer _buffer;
        private Queue _queue;

        private SendQueue _send_queue;

        /// <summary>
        /// The send queue gets four times the byte capacity given for the receive queue.
        /// </summary>
        private const int SEND_QUEUE_SIZE_FACTOR = 4;
        private uint _seq;

        /// <summary>
        /// Manual-reset signal for the send loop, set by Send when data is queued and by Disconnect
        /// so the loop can notice the closed socket.
        /// </summary>
        private System.Threading.ManualResetEvent _send_event = new System.Threading.ManualResetEvent(false);
        private Object lockobj = new Object();
        /// <summary>
        /// Cleared by Disconnect so that eDisconnected fires only once; Initialize sets it back to
        /// true.
        /// </summary>
        private bool bConnect = true;

        /// for keep_alive
        [StructLayout(LayoutKind.Explicit, Size = 12)]
        unsafe struct TCPKeepAlive
        {
            /// <summary>
            /// The byte array overlays the three uints, so SetKeepAliveValues can copy the struct
            /// out byte by byte in host order.
            /// </summary>
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public fixed byte Bytes[12];

            [FieldOffset(0)]
            public uint On_Off;
            [FieldOffset(4)]
            public uint KeepAliveTime;
            [FieldOffset(8)]
            public uint KeepAliveInterval;
        }


        /// <summary>
        /// Starts with the pass-through decryptor, a receive buffer four times the maximum packet
        /// size and the console error handler. The queues stay unusable until Initialize.
        /// </summary>
        public ClientNet()
        {
            _descrypt = new CNotuse_Descrypt();
            _buffer = new CBuffer(Constants.MaxpacketSize * 4);
            _queue = new Queue();
            _send_queue = new SendQueue();
            eError += new SystemErrorHandler(Default_Error_Handler);
        }

        // encryption replace
        public bool replace_descrypt(IDescrypt replace_des)
        {
            // Refused while Connected is true, because the receive loop reads _descrypt for every
            // header.
            if (Connected)
                return false;

            _descrypt = replace_des;
            return true;
        }

        /// buffer replace
        public bool replace_buffer(CBuffer replace_buff)
        {
            if (Connected)
                return false;

            _buffer = replace_buff;
            return true;
        }

        public void relpace_error_handler(SystemErrorHandler eErrorHandler)
        {
            // Replaces the whole handler list, including the default console handler. Every error
            // path calls eError without a null check, so passing null makes those paths throw.
            eError = eErrorHandler;
        }
        
        /// <summary>
        /// Must succeed before Connect. Prefers an IPv4 address to match the InterNetwork socket
        /// that Connect creates, falling back to the first address. Returns false when a queue
        /// rejects its size; the receive queue needs queuesize above 131070 bytes. eDisconnected is
        /// later invoked without a null check.
        /// </summary>
        public bool Initialize(string remoteIP, int port, int queuesize, ConnectingSuccessedEventHandler ehConnectingSuccessed, ConnectingFailedEventHandler ehConnectingFailed, DisconnectedEventHandler ehDisconnected)
        {
            var host = Dns.GetHostEntry(remoteIP);
            IPAddress address = Array.Find(host.AddressList, a => a.AddressFamily == AddressFamily.InterNetwork) ?? host.AddressList[0];
            remoteEP = new IPEndPoint(address, port);
            eConnectingSuccessed = ehConnectingSuccessed;
            eConnectingFailed = ehConnectingFailed;
            eDisconnected = ehDisconnected;
            bConnect = true;

            _seq = 0;

            return _queue.Initialize(queuesize) && _send_queue.Initialize(queuesize * SEND_QUEUE_SIZE_FACTOR);
        }

        /// <summary>
        /// Acts on its socket parameter, not on the class's own socket. Packs on/off, time and
        /// interval into 12 bytes and passes them with IOControlCode.KeepAliveValues.
        /// </summary>
        public unsafe int SetKeepAliveValues(Socket clientSocket, bool On_Off, uint KeepAliveTime, uint KeepAliveInterval)
        {
            TCPKeepAlive alive = new TCPKeepAlive();
            
            alive.On_Off = Convert.ToUInt32(On_Off);  // on
            alive.KeepAliveTime = KeepAliveTime;
            alive.KeepAliveInterval = KeepAliveInterval;

            // byte 초기화..
            byte[] _alive = new byte[sizeof(TCPKeepAlive)];

            for (int i = 0; i < sizeof(TCPKeepAlive); i++)
            {
                _alive[i] = alive.Bytes[i];
            }

            return clientSocket.IOControl(IOControlCode.KeepAliveValues, _alive, null);
        }

        /// <summary>
        /// Returns the new socket's handle at once; the outcome arrives later through
        /// eConnectingSuccessed or eConnectingFailed. Calling init here restarts the decryptor's
        /// key chain for the new stream.
        /// </summary>
        public IntPtr Connect()
        {
            clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            clientSocket.NoDelay = true;
            _descrypt.init();

            BackgroundWorker bwTemp = new BackgroundWorker();
            bwTemp.DoWork += new DoWorkEventHandler(bwConnectorDoWork);
            bwTemp.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwConnectorRunWorkerCompleted);
            bwTemp.RunWorkerAsync();

            return clientSocket.Handle;
        }

        /// <summary>
        /// bSelf true marks a caller-initiated close and suppresses eDisconnected; the loops pass
        /// false. Any exception from closing or cancelling goes to eError and returns false, before
        /// the queues are cleared or the sender is woken.
        /// </summary>
        public bool Disconnect(bool bSelf)
        {
            lock (lockobj)
            {
                if ((true == bConnect) && (!bSelf))
                {
                    // The event's sender is the socket handle, not this object.
                    eDisconnected(clientSocket.Handle, new NetWorkEvent());
                }

                bConnect = false;
                if (clientSocket is Socket)
                {
                    try
                    {
                        clientSocket.Close();
                        bwReceiver.CancelAsync();
                        bwSender.CancelAsync();
                    }
                    catch (Exception ex)
                    {
                        eError(ex.Message);
                        return false;
                    }
                }
            }

            _queue.Clear();
            _send_queue.Clear();

            // Wakes OnSend so that its loop sees the closed socket and exits.
            _send_event.Set();

            return true;
        }

        /// <summary>
        /// Returns false without queuing when not connected. A send-queue overflow throws inside
        /// Enqueue and ends here in a disconnect.
        /// </summary>
        public bool Send(PacketSend packetsend)
        {
            try
            {
                if (false == Connected)
                    return false;

                // Enqueue returns the queued byte total, which is positive after any packet
                // because each holds at least its 12-byte header.
                if (0 < _send_queue.Enqueue(packetsend))
                {
                    _send_event.Set();
                }
                return true;
            }
            catch (Exception e)
            {
                eError(e.Message);
                Disconnect(false);
                return false;
            }
        }

        /// <summary>
        /// Non-blocking; returns false when no packet is waiting. The PacketRecv's parse offset is
        /// not reset here, so call its clear before parsing.
        /// </summary>
        public bool Recv(PacketRecv packetrecv)
        {
            return _queue.Dequeue(packetrecv);
        }

        /// <summary>
        /// Runs on a worker thread. The receive and send workers are created only after the connect
        /// succeeds, so a failed connect leaves them null.
        /// </summary>
        private void bwConnectorDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                clientSocket.Connect(remoteEP);

                var result = new NetWorkEvent();
                result.Result = true;
                e.Result = result;

                networkStream = new NetworkStream(clientSocket);

                bwReceiver = new BackgroundWorker();
                bwReceiver.WorkerSupportsCancellation = true;

                bwReceiver.DoWork += new DoWorkEventHandler(OnReceive);
                bwReceiver.RunWorkerAsync();

                bwSender = new BackgroundWorker();
                bwSender.WorkerSupportsCancellation = true;
                bwSender.DoWork += new DoWorkEventHandler(OnSend);
                bwSender.RunWorkerAsync();

            }
            catch (Exception ex)
            {
                eError(ex.Message);
                var result = new NetWorkEvent();
                result.Result = false;
                e.Result = result;
            }
        }

        /// <summary>
        /// Replaces the bool result with the socket handle before raising the matching event, then
        /// unhooks itself from the one-off worker.
        /// </summary>
        private void bwConnectorRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var result = e.Result as NetWorkEvent;

            if ((bool)result.Result)
            {
                result.Result = clientSocket.Handle;
                if (eConnectingSuccessed != null)
                {
                    eConnectingSuccessed(this, result);
                }
            }
            else
            {
                result.Result = clientSocket.Handle;
                if (eConnectingFailed != null)
                {
                    eConnectingFailed(this, result);
                }
            }
            ((BackgroundWorker)sender).DoWork -= bwConnectorDoWork;
            ((BackgroundWorker)sender).RunWorkerCompleted -= bwConnectorRunWorkerCompleted;
        }

        /// <summary>
        /// Loops while the socket is connected, blocking on _send_event between batches. Each pass
        /// writes one contiguous run from the queue and dequeues exactly the written size.
        /// </summary>
        private void OnSend(object sender, DoWorkEventArgs e)
        {
            while (clientSocket.Connected)
            {
                _send_event.WaitOne();

                if (clientSocket.Connected)
                {
                    try
                    {
                        byte[] buffer = null;
                        int offset;
                        int size;
                        if (false == _send_queue.FrontData(ref buffer, out offset, out size))
                        {
                            // Resets the event, then sets it again if bytes arrived meanwhile, so
                            // an Enqueue racing between FrontData and Reset is not left waiting.
                            _send_event.Reset();
                            if (0 < _send_queue._Size)
                                _send_event.Set();
                            continue;
                        }

                        networkStream.Write(buffer, offset, size);
                        networkStream.Flush();

                        _send_queue.Dequeue(size);
                    }
                    catch (Exception ex)
                    {
                        eError(ex.Message);
                        Disconnect(false);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// HeaderOK records whether the header at the read position still needs decrypting.
        /// Decryption works in place and advances the key chain. When a header is complete but its
        /// packet is not, HeaderOK false keeps that header from being decrypted a second time after
        /// more data arrives.
        /// </summary>
        private unsafe void OnReceive(object sender, DoWorkEventArgs e)
        {
            bool HeaderOK = true;
            while (clientSocket.Connected)
            {
                try
                {
                    // 버퍼 복사.
                    bool recvok = _buffer.recv_data_copy(networkStream);
                    if (false == recvok)
                    {
                        break;
                    }

                    // Example: 30 bytes held with a header saying 20 queues 20 bytes and leaves
                    // 10. That is under the 12-byte header, so the loop stops and arrange moves
                    // the 10 bytes to the front.
                    while (_buffer.get_used_size() >= Constants.PacketheaderSize)
                    {
                        byte[] low_buffer = _buffer.get_buffer();

                        if (HeaderOK && (!Header_decrypt(low_buffer)))
                            break;

                        fixed (byte* ptr_h = &low_buffer[_buffer.get_read_pos()])
                        {
                            Packet_HEADER* header = (Packet_HEADER*)ptr_h;
                            // A size below the header size would not move the read position past
                            // the header, so it is rejected.
                            if (header->_Header.size < Constants.PacketheaderSize)
                                throw new Exception("invalid packet size");
                            //유효버퍼 사이즈가 header size 보다 큰지 확인
                            HeaderOK = (_buffer.get_used_size() >= header->_Header.size);
                            if (HeaderOK == false)
                                break;

                            // Only the header passes through the decryptor; the payload is queued
                            // as received.
                            if (false == _queue.Enqueue(low_buffer, _buffer.get_read_pos(), header->_Header.size))
                                throw new Exception("Recv Buffer Overflow");
                            _buffer.set_read_pos(header->_Header.size);
                        }
                    }

                    _buffer.arrange();
                }
                catch (Exception ex)
                {
                    eError(ex.Message);

                    // Drops the socket here; Disconnect(false) after the loop then closes it and
                    // raises eDisconnected.
                    if (clientSocket is Socket
                        && clientSocket.Connected)
                        clientSocket.Disconnect(true);

                    break;
                }
            }
            Disconnect(false);
        }

        /// <summary>
        /// Never returns false: a failed decrypt or a changed size throws, and OnReceive's catch
        /// turns that into a disconnect.
        /// </summary>
        private bool Header_decrypt(byte[] low_buffer)
        {
            // ecrypt
            int size = 0;
            if (false == _descrypt.decrypt(low_buffer, _buffer.get_read_pos(), Constants.PacketheaderSize, low_buffer, _buffer.get_read_pos(), out size))
                throw new Exception("decrypt fail");

            if (size != Constants.PacketheaderSize)
                throw new Exception("decrypt fail");

            return true;
        }

        private void Default_Error_Handler(string msg)
        {
            Console.WriteLine(msg);
        }
    }
}
