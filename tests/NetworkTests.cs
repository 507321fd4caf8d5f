/*
 * Runs ClientNet over loopback TCP. Each test either starts EchoServer.Program.Serve on a free
 * port or listens itself, accepting the client's socket so it can send raw bytes by hand. Connect
 * builds a client whose connected, failed and disconnected handlers set this instance's events and
 * whose error messages go into errors. Because xUnit makes a new instance per test, no test sees
 * another's signals. Packet builds raw 12-byte headers, and Until polls for about five seconds.
 * SendQueue, Queue with PacketRecv.parse, and CDescrypt are also tested on their own, without a
 * socket.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Network;
using Xunit;

public class NetworkTests
{
    /// <summary>
    /// Listing IDescrypt again lets this class's `new` decrypt take over the interface mapping, so
    /// calls through IDescrypt are counted before they reach the CNotuse_Descrypt behaviour.
    /// </summary>
    class CountingDescrypt : CNotuse_Descrypt, IDescrypt
    {
        public int Calls;

        public new bool decrypt(byte[] encrypted_data, int encrypted_start_pos, int encrypted_size, byte[] data, int data_start_pos, out int data_size)
        {
            Calls++;
            return base.decrypt(encrypted_data, encrypted_start_pos, encrypted_size, data, data_start_pos, out data_size);
        }
    }

    readonly ManualResetEvent connected = new ManualResetEvent(false);
    readonly ManualResetEvent failed = new ManualResetEvent(false);
    readonly ManualResetEvent disconnected = new ManualResetEvent(false);
    readonly List<string> errors = new List<string>();
    /// <summary>
    /// connectedResult is what the connected handler got in e.Result, and handle is what Connect
    /// returned; the first test compares the two.
    /// </summary>
    object connectedResult;
    IntPtr handle;

    /// <summary>
    /// The decryptor has to be replaced before Initialize and Connect, because a connected client
    /// refuses the swap. The assertion makes a refused swap fail the test at this point.
    /// </summary>
    ClientNet Connect(int port, IDescrypt descrypt = null)
    {
        ClientNet client = new ClientNet();
        if (descrypt != null)
            Assert.True(client.replace_descrypt(descrypt));
        // Every access to errors takes its lock, both here and in HasError.
        client.relpace_error_handler(msg => { lock (errors) errors.Add(msg); });
        Assert.True(client.Initialize("localhost", port, Constants.MaxpacketSize * 4,
            (s, e) => { connectedResult = e.Result; connected.Set(); }, (s, e) => failed.Set(), (s, e) => disconnected.Set()));
        handle = client.Connect();
        return client;
    }

    /// <summary>
    /// Serve accepts connections in a loop that never ends, so it runs on a background thread that
    /// stops with the test process.
    /// </summary>
    static int EchoServerPort(bool encrypt)
    {
        TcpListener listener = Listen();
        new Thread(() => EchoServer.Program.Serve(listener, encrypt)) { IsBackground = true }.Start();
        return Port(listener);
    }

    static TcpListener Listen()
    {
        // Port 0 makes the system pick a free port, and Port reads the chosen one back.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return listener;
    }

    static int Port(TcpListener listener)
    {
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    /// <summary>
    /// The header layout is Seq at byte 0, id at byte 8 and size at byte 10; bytes 4 to 7 stay
    /// zero. For example, Packet(6, 12, 9) gives 09 00 00 00, four zeros, 06 00, 0C 00. Sizes below
    /// 12 still give a full 12-byte header that claims the smaller size, and larger sizes give a
    /// zero body.
    /// </summary>
    static byte[] Packet(ushort id, ushort size, uint seq)
    {
        byte[] packet = new byte[Math.Max(size, Constants.PacketheaderSize)];
        BitConverter.GetBytes(seq).CopyTo(packet, 0);
        BitConverter.GetBytes(id).CopyTo(packet, 8);
        BitConverter.GetBytes(size).CopyTo(packet, 10);
        return packet;
    }

    static bool Until(Func<bool> done)
    {
        // There are at most 500 tries, with a 10 ms sleep after each failed one, so the wait is
        // about five seconds.
        for (int i = 0; i < 500; i++, Thread.Sleep(10))
            if (done())
                return true;
        return false;
    }

    /// <summary>
    /// Header-only packets are sent with Seq equal to their position, and each must come back in
    /// send order with length 12.
    /// </summary>
    void SendAndReceive(ClientNet client, params ushort[] ids)
    {
        for (int i = 0; i < ids.Length; i++)
        {
            PacketSend packet = new PacketSend(ids[i]);
            packet.Seq = (uint)i;
            Assert.True(client.Send(packet));
        }
        PacketRecv recv = new PacketRecv();
        foreach (ushort id in ids)
        {
            Assert.True(Until(() => client.Recv(recv)));
            Assert.Equal(id, recv.id);
            Assert.Equal(Constants.PacketheaderSize, recv.Length);
        }
    }

    bool HasError(string msg)
    {
        return Until(() => { lock (errors) return errors.Contains(msg); });
    }

    [Fact]
    public void ConnectingHandsTheSocketHandleToTheConnectedHandler()
    {
        ClientNet client = Connect(EchoServerPort(false));

        Assert.True(connected.WaitOne(5000));
        // The handle passed to the connected handler is the value Connect returned.
        Assert.Equal((object)handle, connectedResult);
        Assert.True(client.Connected);
        // A fresh client given a buffer of two maximum packets and no handlers is refused.
        Assert.False(new ClientNet().Initialize("localhost", 1, Constants.MaxpacketSize * 2, null, null, null));
    }

    [Fact]
    public void ConnectingWhereNothingListensFiresTheFailedAndErrorHandlers()
    {
        // Stopping the listener leaves a port that nothing listens on, so the connection attempt
        // fails.
        TcpListener listener = Listen();
        listener.Stop();
        ClientNet client = Connect(Port(listener));

        Assert.True(failed.WaitOne(5000));
        Assert.False(connected.WaitOne(0));
        Assert.NotEmpty(errors);
        Assert.False(client.Connected);
    }

    [Fact]
    public void SendWritesThePacketOnTheSocket()
    {
        // Send on a client that was never connected returns false.
        Assert.False(new ClientNet().Send(new PacketSend(1)));
        TcpListener listener = Listen();
        ClientNet client = Connect(Port(listener));
        using (Socket peer = listener.AcceptSocket())
        {
            Assert.True(connected.WaitOne(5000));
            PacketSend packet = new PacketSend(5);
            packet.Seq = 9;
            // Clear(6) sets the opcode to 6 and keeps Seq 9. copy carries both fields, so the
            // bytes on the wire equal Packet(6, 12, 9).
            packet.Clear(6);
            PacketSend copy = new PacketSend(0);
            copy.copy(packet);
            Assert.True(client.Send(copy));

            byte[] received = new byte[Constants.PacketheaderSize];
            Assert.Equal(received.Length, peer.Receive(received));
            Assert.Equal(Packet(6, 12, 9), received);
        }
    }

    [Fact]
    public void SendQueueWrapsRoundAndThrowsOnItsBounds()
    {
        SendQueue queue = new SendQueue();
        // The queue is one byte longer than two maximum packets.
        Assert.True(queue.Initialize(Constants.MaxpacketSize * 2 + 1));
        PacketSend packet = new PacketSend(1);
        // The write offset wraps once it reaches queuesize - MaxpacketSize.
        int count = (Constants.MaxpacketSize + 1 + 11) / 12;
        // count is the ceiling of (MaxpacketSize + 1) / 12, which is the fewest 12-byte packets
        // that add up to more than one maximum packet.
        for (int i = 0; i < count; i++)
            queue.Enqueue(packet);
        Assert.Equal("Send Buffer Overflow", Assert.Throws<Exception>(() => queue.Enqueue(packet)).Message);

        byte[] buffer = null;
        int offset, size;
        Assert.True(queue.FrontData(ref buffer, out offset, out size));
        // Before anything is dequeued, FrontData reports the whole run of queued bytes, count × 12
        // of them.
        Assert.Equal(count * 12, size);
        // a part sent past the critical offset leaves the rest up to the end offset
        queue.Dequeue(size - 4);
        Assert.True(queue.FrontData(ref buffer, out offset, out size));
        Assert.Equal(count * 12 - 4, offset);
        Assert.Equal(4, size);
        queue.Dequeue(size);
        Assert.False(queue.FrontData(ref buffer, out offset, out size));

        // After the queue drains, the next packet goes to offset 0, and Enqueue returns the 12
        // bytes it wrote.
        Assert.Equal(12, queue.Enqueue(packet));
        Assert.True(queue.FrontData(ref buffer, out offset, out size));
        Assert.Equal(0, offset);
        // Asking to dequeue 24 bytes when only 12 are queued throws.
        Assert.Equal("Send Buffer Underflow", Assert.Throws<Exception>(() => queue.Dequeue(24)).Message);
    }

    [Fact]
    public void ReceivedPacketsComeOutInOrder()
    {
        ClientNet client = Connect(EchoServerPort(false));
        Assert.True(connected.WaitOne(5000));

        // Ids 3, 1, 2 come back in that order, not sorted.
        SendAndReceive(client, 3, 1, 2);
    }

    [Fact]
    public void BytesAreCutIntoPacketsByTheHeaderSize()
    {
        TcpListener listener = Listen();
        CountingDescrypt descrypt = new CountingDescrypt();
        ClientNet client = Connect(Port(listener), descrypt);
        using (Socket peer = listener.AcceptSocket())
        {
            // These 37 bytes hold packet 1 (12 bytes), packet 2 (20 bytes) and the first 5 bytes
            // of packet 3's 30. Packet 3's header therefore starts out split.
            byte[] bytes = new byte[12 + 20 + 5];
            Packet(1, 12, 10).CopyTo(bytes, 0);
            Packet(2, 20, 11).CopyTo(bytes, 12);
            byte[] last = Packet(3, 30, 12);
            Array.Copy(last, 0, bytes, 32, 5);
            peer.Send(bytes);
            // The pauses let each piece arrive on its own. Bytes 5 to 14 complete packet 3's
            // 12-byte header plus 3 body bytes, and the last send carries the other 15 body bytes
            // (5 + 10 + 15 = 30).
            Thread.Sleep(100);
            peer.Send(last, 5, 10, SocketFlags.None);
            Thread.Sleep(100);
            peer.Send(last, 15, 15, SocketFlags.None);

            PacketRecv recv = new PacketRecv();
            for (ushort id = 1; id <= 3; id++)
            {
                Assert.True(Until(() => client.Recv(recv)));
                Assert.Equal(id, recv.id);
                // The Seq values 10, 11 and 12 were written with ids 1, 2 and 3, so each Seq is id
                // + 9.
                Assert.Equal(id + 9u, recv.Seq);
                Assert.Equal(new[] { 12, 20, 30 }[id - 1], recv.Length);
            }
            // each header is decrypted once, also when its body comes in a later read
            Assert.Equal(3, descrypt.Calls);
        }
    }

    [Fact]
    public void AFullReceiveQueueIsAnErrorAndDisconnects()
    {
        TcpListener listener = Listen();
        ClientNet client = Connect(Port(listener));
        using (Socket peer = listener.AcceptSocket())
        {
            // nothing is taken out: the fourth packet finds the queue full
            for (int i = 0; i < 4; i++)
                peer.Send(Packet((ushort)i, Constants.MaxpacketSize, 0));

            Assert.True(HasError("Recv Buffer Overflow"));
            Assert.True(disconnected.WaitOne(5000));
        }
    }

    [Fact]
    public void ParseReadsTheBodyInTurnAndFailsWhenItIsTooShort()
    {
        Queue queue = new Queue();
        Assert.True(queue.Initialize(Constants.MaxpacketSize * 3));
        // This is a 20-byte packet: the header, the int 42 at byte 12, then the shorts 7 and 8 at
        // bytes 16 and 18.
        byte[] packet = Packet(4, 12 + 4 + 4, 0);
        BitConverter.GetBytes(42).CopyTo(packet, 12);
        BitConverter.GetBytes((short)7).CopyTo(packet, 16);
        BitConverter.GetBytes((short)8).CopyTo(packet, 18);
        Assert.True(queue.Enqueue(packet, 0, packet.Length));

        PacketRecv recv = new PacketRecv();
        Assert.True(queue.Dequeue(recv));
        int number = 0;
        // Each parse reads on from where the last one stopped. The int takes body bytes 0 to 3 and
        // the two shorts take bytes 4 to 7, so a third parse finds nothing left.
        Assert.True(recv.parse(ref number));
        Assert.Equal(42, number);
        short[] pair = new short[2];
        Assert.True(recv.parse(ref pair, 2));
        Assert.Equal(new short[] { 7, 8 }, pair);
        Assert.False(recv.parse(ref number));
        // The queue held one packet, which is now taken.
        Assert.False(queue.Dequeue(recv));
    }

    [Fact]
    public void AHeaderSizeUnderTheHeaderIsAnErrorAndDisconnects()
    {
        TcpListener listener = Listen();
        ClientNet client = Connect(Port(listener));
        using (Socket peer = listener.AcceptSocket())
        {
            // A size field of 4 is less than the 12-byte header, so the client reports an invalid
            // size.
            peer.Send(Packet(1, 4, 0));

            Assert.True(HasError("invalid packet size"));
            Assert.True(disconnected.WaitOne(5000));
            Assert.False(client.Connected);
        }
    }

    [Fact]
    public void EncryptedHeadersDecryptAgainOnEachConnection()
    {
        // a header at the end of the buffer decrypts
        byte[] header = Packet(7, 12, 0x01020304);
        // This builds by hand the header the encrypting echo server sends. Seq 0x01020304 serves
        // as the key, the hash of the plain id/size word goes to bytes 4 to 7, and the word is
        // XORed with the key. On a first header the earlier key is all zero, so it drops out of
        // the XOR.
        BitConverter.GetBytes(new CDescrypt().get_hash_value(header, 8, 4)).CopyTo(header, 4);
        for (int i = 0; i < 4; i++)
            header[8 + i] ^= header[i];
        int decrypted;
        Assert.True(new CDescrypt().decrypt(header, 0, 12, header, 0, out decrypted));
        // The id/size word is back to its plain value from Packet(7, 12, 0).
        Assert.Equal(BitConverter.ToUInt32(Packet(7, 12, 0), 8), BitConverter.ToUInt32(header, 8));

        int port = EchoServerPort(true);
        ClientNet client = Connect(port, new CDescrypt());
        Assert.True(connected.WaitOne(5000));
        // The decryptor cannot be swapped once the client is connected.
        Assert.False(client.replace_descrypt(new CNotuse_Descrypt()));

        SendAndReceive(client, 1, 2, 3);
        client.Disconnect(true);
        connected.Reset();
        // For the second connection the failed and disconnected handlers are null. The echo
        // server's new thread starts its key chain from zero, so this echo passes only if the
        // client's decrypt state starts over with the connection too.
        client.Initialize("localhost", port, Constants.MaxpacketSize * 4, (s, e) => connected.Set(), null, null);
        client.Connect();
        Assert.True(connected.WaitOne(5000));
        SendAndReceive(client, 4);
    }

    [Fact]
    public void ACrcMismatchReportsDecryptFailAndDisconnects()
    {
        // The server here does not encrypt, so it echoes the header back without a key or hash for
        // CDescrypt to accept.
        ClientNet client = Connect(EchoServerPort(false), new CDescrypt());
        Assert.True(connected.WaitOne(5000));

        Assert.True(client.Send(new PacketSend(1)));
        Assert.True(HasError("decrypt fail"));
        Assert.True(disconnected.WaitOne(5000));
    }

    [Fact]
    public void DisconnectingItselfFiresNoEventAndClearsTheQueue()
    {
        TcpListener listener = Listen();
        ClientNet client = Connect(Port(listener));
        using (Socket peer = listener.AcceptSocket())
        {
            // Two 12-byte packets go out in one send. One is taken, and the other must be gone
            // after Disconnect.
            byte[] two = new byte[24];
            Packet(1, 12, 0).CopyTo(two, 0);
            Packet(2, 12, 0).CopyTo(two, 12);
            peer.Send(two);
            PacketRecv recv = new PacketRecv();
            Assert.True(Until(() => client.Recv(recv)));

            Assert.True(client.Disconnect(true));
            Assert.False(client.Connected);
            Assert.False(client.Recv(recv));
            // A disconnect the client asks for does not fire the disconnected handler.
            Assert.False(disconnected.WaitOne(300));
        }
    }

    [Fact]
    public void TheServerClosingFiresTheDisconnectedHandler()
    {
        TcpListener listener = Listen();
        ClientNet client = Connect(Port(listener));
        // The server side accepts and closes at once. Connected is polled because it may change
        // only after the handler has fired.
        listener.AcceptSocket().Close();

        Assert.True(disconnected.WaitOne(5000));
        Assert.True(Until(() => !client.Connected));
    }

    [Fact]
    public void OptionsOfAConnectedClient()
    {
        // replace_buffer is accepted before connecting and refused afterwards.
        Assert.True(new ClientNet().replace_buffer(new CBuffer(Constants.MaxpacketSize)));
        TcpListener listener = Listen();
        ClientNet client = Connect(Port(listener));
        using (Socket peer = listener.AcceptSocket())
        {
            Assert.True(connected.WaitOne(5000));
            Assert.False(client.replace_buffer(new CBuffer(Constants.MaxpacketSize)));
            client.Nagle = false;
            Assert.False(client.Nagle);
            // SetKeepAliveValues takes the socket as an argument; here it is given the accepted
            // peer socket and returns 0.
            Assert.Equal(0, client.SetKeepAliveValues(peer, true, 1000, 100));
        }
    }
}
