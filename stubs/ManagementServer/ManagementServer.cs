// Stand-in for the management (trust) server, which cannot be had here. It answers the exchange
// in ../../../shared/trust-protocol.md on loopback (UDP 30001, TCP 30000 for log uploads), each
// reply computed from the request and a plain table file (table.txt). Not the real server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ManagementServerStandIn
{
    public class ManagementServer
    {
        public const int UDP_PORT = 30001;
        public const int TCP_PORT = 30000;

        private List<string> gateways = new List<string>();
        private List<string[]> routes = new List<string[]>();
        private List<string> registered = new List<string>();
        private List<string> logrecords = new List<string>();
        private UdpClient udp;
        private TcpListener tcp;

        /// <summary>
        /// Reads the table: "gateway,CALLSIGN" lines, with a third field "registered" for a gateway
        /// registered beforehand, and "route,CALLSIGN,ZONE,AREA,ADDRESS" lines.
        /// </summary>
        public ManagementServer(string argtablepath)
        {
            foreach (string line in File.ReadAllLines(argtablepath))
            {
                string[] fields = line.Split(',');
                if (fields[0] == "gateway" && (fields.Length == 2 || (fields.Length == 3 && fields[2] == "registered")))
                {
                    string gateway = Pad(fields[1]).Substring(0, 7);
                    gateways.Add(gateway);
                    if (fields.Length == 3)
                    {
                        registered.Add(gateway);
                    }
                }
                else if (fields[0] == "route" && fields.Length == 5)
                {
                    routes.Add(new string[] { Pad(fields[1]), Pad(fields[2]), Pad(fields[3]), fields[4].Trim() });
                }
            }
        }

        public static void Main(string[] args)
        {
            string table = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "table.txt");
            new ManagementServer(table).Start();
            Console.WriteLine("management server stand-in on 127.0.0.1, UDP " + UDP_PORT + ", TCP " + TCP_PORT);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, UDP_PORT));
            tcp = new TcpListener(IPAddress.Loopback, TCP_PORT);
            tcp.Start();
            new Thread(ServeUdp) { IsBackground = true }.Start();
            new Thread(ServeTcp) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            udp.Close();
            tcp.Stop();
        }

        /// <summary>
        /// "MY/UR" of each log record received so far.
        /// </summary>
        public string[] GetLogRecords()
        {
            lock (logrecords)
            {
                return logrecords.ToArray();
            }
        }

        private static string Pad(string argcallsign)
        {
            return argcallsign.PadRight(8).Substring(0, 8);
        }

        private void ServeUdp()
        {
            IPEndPoint sender = null;
            while (true)
            {
                byte[] request;
                try
                {
                    request = udp.Receive(ref sender);
                }
                catch (Exception)
                {
                    return;
                }
                if (request.Length < 16 || request[2] != 0x00)
                {
                    continue;
                }
                byte[] reply = Answer(request, sender.Address);
                udp.Send(reply, reply.Length, sender);
            }
        }

        /// <summary>
        /// The reply echoes the command ID and type, with 0x80 and the result code in bytes 2 and 3.
        /// </summary>
        private byte[] Answer(byte[] argrequest, IPAddress argsender)
        {
            string asked = Encoding.ASCII.GetString(argrequest, 8, 8);
            byte code = 1;
            byte[] reply = new byte[argrequest.Length];
            Array.Copy(argrequest, reply, argrequest.Length);

            switch (argrequest[4])
            {
                case 0x01:
                    // A terminal is registered only through a registered gateway.
                    string gateway = Encoding.ASCII.GetString(argrequest, 24, 8).Substring(0, 7);
                    code = (byte)(registered.Contains(gateway) ? 0 : 3);
                    reply = Append(reply, argsender.GetAddressBytes());
                    break;
                case 0x06:
                    string callsign = asked.Substring(0, 7);
                    code = 4;
                    if (gateways.Contains(callsign))
                    {
                        registered.Add(callsign);
                        code = 0;
                    }
                    reply = Append(reply, argsender.GetAddressBytes());
                    break;
                case 0x02:
                case 0x04:
                    // 0x02 looks a callsign up, 0x04 a repeater (the area of a route).
                    string[] route = routes.FirstOrDefault(item => item[argrequest[4] == 0x02 ? 0 : 2] == asked);
                    if (route != null)
                    {
                        code = 0;
                        reply = Append(reply, Encoding.ASCII.GetBytes(route[1] + route[2]));
                        reply = Append(reply, IPAddress.Parse(route[3]).GetAddressBytes());
                        reply = Append(reply, new byte[4]);
                    }
                    break;
            }
            reply[2] = 0x80;
            reply[3] = code;
            return reply;
        }

        private static byte[] Append(byte[] arga, byte[] argb)
        {
            return arga.Concat(argb).ToArray();
        }

        /// <summary>
        /// Each upload is "DSLG", a count, the gateway callsign and 64-byte records, in which MY
        /// and UR stand at bytes 8 and 16.
        /// </summary>
        private void ServeTcp()
        {
            while (true)
            {
                MemoryStream received = new MemoryStream();
                try
                {
                    using (TcpClient client = tcp.AcceptTcpClient())
                    {
                        client.GetStream().CopyTo(received);
                    }
                }
                catch (Exception)
                {
                    return;
                }
                byte[] bytes = received.ToArray();
                for (int offset = 0; offset + 80 <= bytes.Length; offset += 80)
                {
                    if (Encoding.ASCII.GetString(bytes, offset, 4) != "DSLG")
                    {
                        break;
                    }
                    string record = Encoding.ASCII.GetString(bytes, offset + 24, 8) + "/" + Encoding.ASCII.GetString(bytes, offset + 32, 8);
                    Console.WriteLine("log " + Encoding.ASCII.GetString(bytes, offset + 8, 8) + " MY/UR " + record);
                    lock (logrecords)
                    {
                        logrecords.Add(record);
                    }
                }
            }
        }
    }
}
