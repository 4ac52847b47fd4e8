using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ManagementServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DSTARAP.Tests
{
    /// <summary>
    /// The program as a test drives it: MainForm with its settings in a temporary folder, its
    /// parts joined as StartThreads joins them but without ConnectTransceiver.Run (no radio can
    /// reach Mono's SerialPort), the management server stand-in on loopback, and UDP sockets at
    /// 127.0.0.x:40000 that play remote gateways. Message boxes are closed and their texts kept.
    /// </summary>
    public sealed class Gateway : IDisposable
    {
        const BindingFlags ANY = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        public MainForm Form;
        public ManagementServer Server;
        public List<string> Boxes = new List<string>();
        readonly string folder = Path.Combine(Path.GetTempPath(), "dstarap-" + Guid.NewGuid());
        readonly System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 50 };
        readonly List<UdpClient> remotes = new List<UdpClient>();

        public Gateway()
        {
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            Form = new MainForm();
            // The window's handle, as a shown window has: the workers' setters Invoke onto it.
            Assert.NotEqual(IntPtr.Zero, Form.Handle);
            closer.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
                {
                    Boxes.Add((string)Get(box, "msgbox_text"));
                    box.Close();
                }
            };
            closer.Start();
        }

        public static object Get(object target, string field)
        {
            return target.GetType().GetField(field, ANY).GetValue(target);
        }

        public static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, ANY).Invoke(target, args);
        }

        public T Control<T>(string field)
        {
            return (T)Get(Form, field);
        }

        public void Click(string handler)
        {
            Call(Form, handler, null, EventArgs.Empty);
        }

        /// <summary>
        /// Fills in the settings and presses Apply.
        /// </summary>
        public void Apply(string server, string callsign, int type = 1)
        {
            Control<RadioButton>(type == 1 ? "rb_gw_jp" : "rb_gw_global").Checked = true;
            Control<TextBox>("tb_managementserveraddress").Text = server;
            Control<TextBox>("tb_gwcallsign").Text = callsign;
            Click("btn_apply_Click");
        }

        /// <summary>
        /// Starts the stand-in and the gateway's workers, then syncs the radio link.
        /// </summary>
        public void Start(bool sync = true)
        {
            Server = new ManagementServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "table.txt"));
            Server.Start();
            typeof(MainForm).GetField("sendlog", ANY).SetValue(Form, true);
            Form.SetActive(true);
            foreach (object part in new object[] { new ConnectTransceiver(Form), new FrameFromTransceiverManagement(Form), new DSTARNetwork(Form),
                new FrameFromNetworkManagement(Form), new GateWayDataManagement(Form), new ServerInquiryManagement(Form), new TransceiverCallsignManagement() })
            {
                typeof(MainForm).GetField(part.GetType().Name.ToLower(), ANY).SetValue(Form, part);
            }
            Form.GetFrameFromTransceiverManagement().Run();
            Form.GetDSTARNetwork().Run();
            Form.GetFrameFromNetworkManagement().Run();
            Form.GetServerInquiryManagement().Run();
            Assert.True(Until(() => Get(Form.GetDSTARNetwork(), "SocketGWSend") != null));
            if (sync)
            {
                Radio(0xff, 0xff, 0xff);
            }
        }

        /// <summary>
        /// Hands bytes from the radio to ConnectTransceiver's frame parsing, as SerialRecv does.
        /// </summary>
        public void Radio(params byte[] bytes)
        {
            ConnectTransceiver ct = Form.GetConnectTransceiver();
            lock (Get(ct, "lock_readque"))
            {
                Queue<byte> queue = (Queue<byte>)Get(ct, "readqueue");
                foreach (byte b in bytes)
                {
                    queue.Enqueue(b);
                }
                while ((bool)Call(ct, "AnalyzeRecvFrame"))
                {
                }
            }
        }

        public static byte[] Bytes(string callsign)
        {
            return Encoding.ASCII.GetBytes(callsign.PadRight(8));
        }

        /// <summary>
        /// A 0x10 header frame of 45 bytes from the radio.
        /// </summary>
        public static byte[] Header(string ur, string my, string rpt1 = "JQ1ZYC A", string rpt2 = "JQ1ZYC A")
        {
            byte[] frame = new byte[45];
            frame[0] = 44;
            frame[1] = 0x10;
            Bytes(rpt1).CopyTo(frame, 5);
            Bytes(rpt2).CopyTo(frame, 13);
            Bytes(ur).CopyTo(frame, 21);
            Bytes(my).CopyTo(frame, 29);
            Bytes("    ").Take(4).ToArray().CopyTo(frame, 37);
            frame[44] = 0xff;
            return frame;
        }

        /// <summary>
        /// A 0x12 voice frame of 17 bytes; the last one is flagged 0x40.
        /// </summary>
        public static byte[] Voice(int number, bool last = false)
        {
            byte[] frame = new byte[17];
            frame[0] = 16;
            frame[1] = 0x12;
            frame[2] = (byte)number;
            frame[3] = (byte)(number | (last ? 0x40 : 0));
            for (int i = 4; i < 16; i++)
            {
                frame[i] = (byte)(0x10 + number);
            }
            frame[16] = 0xff;
            return frame;
        }

        /// <summary>
        /// A call from the radio: header, then voice frames 0 to 4, the last flagged.
        /// </summary>
        public void RadioCall(string ur, string my)
        {
            Radio(Header(ur, my));
            for (int i = 0; i < 5; i++)
            {
                Radio(Voice(i, i == 4));
            }
        }

        /// <summary>
        /// A DSVT header of 56 bytes from a remote gateway, stream ID (random1, random2).
        /// </summary>
        public static byte[] NetHeader(byte random1, byte random2, string ur, string my, byte flag1 = 0)
        {
            byte[] frame = NetFrame(56, random1, random2, 0x80);
            frame[4] = 0x10;
            frame[15] = flag1;
            Bytes("JQ1ZYC GJQ1ZYC A").CopyTo(frame, 18);
            Bytes(ur).CopyTo(frame, 34);
            Bytes(my).CopyTo(frame, 42);
            return frame;
        }

        /// <summary>
        /// A DSVT voice frame of 27 bytes; the last one is flagged 0x40.
        /// </summary>
        public static byte[] NetVoice(byte random1, byte random2, int number, bool last = false)
        {
            return NetFrame(27, random1, random2, (byte)(number | (last ? 0x40 : 0)));
        }

        static byte[] NetFrame(int length, byte random1, byte random2, byte byte14)
        {
            byte[] frame = new byte[length];
            Encoding.ASCII.GetBytes("DSVT").CopyTo(frame, 0);
            frame[4] = 0x20;
            frame[8] = 0x20;
            frame[9] = 1;
            frame[10] = 1;
            frame[12] = random1;
            frame[13] = random2;
            frame[14] = byte14;
            return frame;
        }

        /// <summary>
        /// Sends frames from a remote gateway to the program's UDP 40000.
        /// </summary>
        public static void Send(UdpClient remote, params byte[][] frames)
        {
            foreach (byte[] frame in frames)
            {
                remote.Send(frame, frame.Length, "127.0.0.1", 40000);
            }
        }

        /// <summary>
        /// A remote gateway listening on UDP 40000 at a loopback address.
        /// </summary>
        public UdpClient Remote(string address)
        {
            UdpClient remote = new UdpClient(AddressFamily.InterNetwork);
            remote.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            remote.Client.Bind(new IPEndPoint(IPAddress.Parse(address), 40000));
            remotes.Add(remote);
            return remote;
        }

        /// <summary>
        /// Collects what a remote gateway receives until the condition holds or the time is up,
        /// keeping the UI thread pumping.
        /// </summary>
        public List<byte[]> Receive(UdpClient remote, Func<List<byte[]>, bool> until, int ms = 10000)
        {
            List<byte[]> frames = new List<byte[]>();
            Until(() =>
            {
                while (remote.Available > 0)
                {
                    IPEndPoint ep = null;
                    frames.Add(remote.Receive(ref ep));
                }
                return until(frames);
            }, ms);
            return frames;
        }

        public bool Until(Func<bool> condition, int ms = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Application.DoEvents();
                Thread.Sleep(5);
            }
            return true;
        }

        /// <summary>
        /// The header that FrameFromNetworkManagement holds for the radio, as received.
        /// </summary>
        public byte[] RadioHeader()
        {
            return ((FrameFromNetworkHeader)Get(Form.GetFrameFromNetworkManagement(), "header")).GetRaw();
        }

        public static string Text(byte[] frame, int offset)
        {
            return Encoding.ASCII.GetString(frame, offset, 8);
        }

        /// <summary>
        /// CRC-16 of a DSVT header's bytes 15 to 53: reflected 0x8408, start 0xffff, inverted.
        /// </summary>
        public static int Pfcs(byte[] frame)
        {
            int crc = 0xffff;
            for (int i = 15; i < 54; i++)
            {
                crc ^= frame[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1;
                }
            }
            return crc ^ 0xffff;
        }

        public void Dispose()
        {
            Form.SetActive(false);
            Until(() => false, 400);
            if (Server != null)
            {
                Server.Stop();
            }
            remotes.ForEach(remote => remote.Close());
            closer.Stop();
            Form.Dispose();
            Directory.Delete(folder, true);
        }
    }
}
