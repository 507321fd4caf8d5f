// NetworkExample <host> <port> [--encrypt] <opcode>...
// Connects, sends one packet per opcode and prints each packet that comes back.
using System;
using System.Threading;
using Network;

namespace NetworkExample
{
    class Program
    {
        static int Main(string[] args)
        {
            // --encrypt is recognised only as the third argument, and it moves the first opcode
            // from index 2 to index 3.
            bool encrypt = args.Length > 2 && args[2] == "--encrypt";
            int first = encrypt ? 3 : 2;
            bool connected = false;
            // Both the connected and the failed handler set this event, so the wait ends on either
            // outcome and the flag connected tells the two apart.
            ManualResetEvent answered = new ManualResetEvent(false);

            ClientNet client = new ClientNet();
            // The decryptor is swapped in before connecting, because a connected client refuses
            // replace_descrypt.
            if (encrypt)
                client.replace_descrypt(new CDescrypt());
            client.Initialize(args[0], int.Parse(args[1]), Constants.MaxpacketSize * 4,
                (sender, e) => { Console.WriteLine("connected, socket " + e.Result); connected = true; answered.Set(); },
                (sender, e) => { Console.WriteLine("connect failed"); answered.Set(); },
                (sender, e) => Console.WriteLine("disconnected"));
            client.Connect();
            answered.WaitOne();
            if (!connected)
                return 1;

            for (int i = first; i < args.Length; i++)
            {
                PacketSend packet = new PacketSend(ushort.Parse(args[i]));
                // Seq is the opcode's position among the arguments. For example, "h 9000 5 7"
                // sends opcode 5 with Seq 0 and opcode 7 with Seq 1.
                packet.Seq = (uint)(i - first);
                client.Send(packet);
            }

            PacketRecv recv = new PacketRecv();
            DateTime until = DateTime.Now.AddSeconds(5);
            // count starts at first, so reaching args.Length means one packet was printed per
            // opcode. The loop also ends if the connection drops or after five seconds.
            for (int count = first; count < args.Length && client.Connected && DateTime.Now < until; )
            {
                if (client.Recv(recv))
                {
                    Console.WriteLine("id {0} Length {1} Seq {2}", recv.id, recv.Length, recv.Seq);
                    count++;
                }
                else
                    Thread.Sleep(10);
            }
            // A disconnect the client asks for fires no disconnected handler, so "disconnected" is
            // not printed here.
            client.Disconnect(true);
            return 0;
        }
    }
}
