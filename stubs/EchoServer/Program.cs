// Stand-in for the game server, which is not part of this project. It listens on 127.0.0.1
// only, reads each packet by the size in its header and sends it back as it came. With
// --encrypt each header goes back the way CDescrypt.decrypt reads it: a fresh key in the
// sequence field, the hash of the plain id/size word, and that word XORed with the key and the
// key sent before it on the connection.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Network;

namespace EchoServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("listening on " + listener.LocalEndpoint);
            Serve(listener, args.Length > 1 && args[1] == "--encrypt");
        }

        public static void Serve(TcpListener listener, bool encrypt)
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Echo(client, encrypt)) { IsBackground = true }.Start();
            }
        }

        static unsafe void Echo(TcpClient client, bool encrypt)
        {
            Random random = new Random();
            CDescrypt descrypt = new CDescrypt();
            byte[] last_key = new byte[CDescrypt.KEY_SIZE];
            byte[] packet = new byte[Constants.MaxpacketSize];
            int word = CDescrypt.ENCRYPT_INFO_SIZE;
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                    while (ReadFull(stream, packet, 0, Constants.PacketheaderSize))
                    {
                        int size;
                        fixed (byte* ptr = &packet[0])
                        {
                            size = ((Packet_HEADER*)ptr)->_Header.size;
                        }
                        if (size < Constants.PacketheaderSize || !ReadFull(stream, packet, Constants.PacketheaderSize, size - Constants.PacketheaderSize))
                            return;

                        if (encrypt)
                        {
                            byte[] key = new byte[CDescrypt.KEY_SIZE];
                            random.NextBytes(key);
                            Buffer.BlockCopy(BitConverter.GetBytes(descrypt.get_hash_value(packet, word, CDescrypt.KEY_SIZE)), 0, packet, CDescrypt.KEY_SIZE, CDescrypt.CRC_SIZE);
                            for (int i = 0; i < CDescrypt.KEY_SIZE; i++)
                            {
                                packet[i] = key[i];
                                packet[word + i] ^= (byte)(key[i] ^ last_key[i]);
                            }
                            last_key = key;
                        }
                        stream.Write(packet, 0, size);
                    }
            }
            catch (System.IO.IOException)
            {
                // the client went away
            }
        }

        static bool ReadFull(NetworkStream stream, byte[] buffer, int offset, int size)
        {
            while (size > 0)
            {
                int read = stream.Read(buffer, offset, size);
                if (read == 0)
                    return false;
                offset += read;
                size -= read;
            }
            return true;
        }
    }
}
