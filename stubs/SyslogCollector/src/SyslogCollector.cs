// Stands in for a syslog collector: the server the log sender (LogSender.exe) forwards to.
// Receives on 127.0.0.1 at one port over UDP (one message per datagram) and over TCP (one message
// per line) and writes each message it gets, one per line, to a file or to stdout.
// Usage: SyslogCollector.exe <port> [output file]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SyslogCollector
{
    public static class Program
    {
        private static readonly object mobjLock = new object();
        private static TextWriter mobjOut;

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: SyslogCollector.exe <port> [output file]");
                return 2;
            }
            int intPort = int.Parse(args[0]);
            mobjOut = args.Length > 1 ? new StreamWriter(args[1], true) : Console.Out;
            UdpClient udoUdp = new UdpClient(new IPEndPoint(IPAddress.Loopback, intPort));
            TcpListener udoTcp = new TcpListener(IPAddress.Loopback, intPort);
            udoTcp.Start();
            new Thread(() => AcceptTcp(udoTcp)) { IsBackground = true }.Start();
            Console.Error.WriteLine("SyslogCollector: listening on 127.0.0.1:" + intPort + " (UDP and TCP)");
            IPEndPoint udoFrom = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                byte[] arrDatagram = udoUdp.Receive(ref udoFrom);
                Write(Encoding.UTF8.GetString(arrDatagram));
            }
        }

        private static void AcceptTcp(TcpListener pudoListener)
        {
            while (true)
            {
                TcpClient udoClient = pudoListener.AcceptTcpClient();
                new Thread(() => ReadTcp(udoClient)) { IsBackground = true }.Start();
            }
        }

        private static void ReadTcp(TcpClient pudoClient)
        {
            using (StreamReader udoReader = new StreamReader(pudoClient.GetStream(), Encoding.UTF8))
            {
                string strLine;
                while ((strLine = udoReader.ReadLine()) != null)
                {
                    Write(strLine);
                }
            }
        }

        private static void Write(string pstrMessage)
        {
            lock (mobjLock)
            {
                mobjOut.WriteLine(pstrMessage.Replace("\r", " ").Replace("\n", " "));
                mobjOut.Flush();
            }
        }
    }
}
