using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace DSTARAP
{
    /// <summary>
    /// One request to the management server, keyed by its command ID (random1, random2).
    /// </summary>
    public class ServerInquiry
    {
        private byte random1;
        private byte random2;
        private byte commandtype;
        private byte[] callsign = new byte[8];
        private int result;
        private long time;

        public ServerInquiry(byte argrandom1, byte argrandom2, byte argcommandtype, byte[] argcallsign)
        {
            random1 = argrandom1;
            random2 = argrandom2;
            commandtype = argcommandtype;
            Array.Copy(argcallsign, 0, callsign, 0, 8);
            time = DateTime.Now.Ticks;
        }

        public bool CheckRandom(byte argrandom1, byte argrandom2)
        {
            return (random1 == argrandom1) && (random2 == argrandom2);
        }

        public byte GetCommandType()
        {
            return commandtype;
        }

        public byte[] GetCallSign()
        {
            return callsign;
        }

        public int GetResult()
        {
            return result;
        }

        public void SetResult(int argresult)
        {
            result = argresult;
        }

        public long GetTime()
        {
            return time;
        }
    }

    /// <summary>
    /// Client of the management server over UDP port 30001. Each request carries its inquiry's
    /// key as command ID, and the reply, which echoes it, is handed on where the callers poll:
    /// the terminal list, the gateway registration flag or the gateway tables. A failed reply sets
    /// the inquiry's result to 2, which the callers read as cancelled.
    /// </summary>
    public class ServerInquiryManagement
    {
        private const int MS_PORT = 30001;

        private const byte COMMAND_MSREGIST = 0x01;
        private const byte COMMAND_CALLSIGNINQUIRY = 0x02;
        private const byte COMMAND_CQINQUIRY = 0x04;
        private const byte COMMAND_GWREGIST = 0x06;

        private const byte RESULT_SUCCESS = 0x00;
        private const byte RESULT_GWREGISTNEED = 0x03;

        private MainForm mainform;

        private UdpClient SocketMS;

        private List<ServerInquiry> inquirylist = new List<ServerInquiry>();

        private object lock_inquirylist = new object();
        private object lock_socketms = new object();

        public ServerInquiryManagement(MainForm argmainform)
        {
            mainform = argmainform;
        }

        public void Run()
        {
            // The socket is opened before the task starts, so a call from the radio right after
            // the start already finds it.
            try
            {
                SocketMS = new UdpClient(0);
                SocketMS.BeginReceive(new AsyncCallback(SocketMSRecvCallBack), SocketMS);
            }
            catch (Exception)
            {
                SocketMS = null;
            }

            Task.Factory.StartNew(() =>
            {
                while (mainform.GetActive())
                {
                    try
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    catch (Exception)
                    {
                    }
                }

                if (SocketMS != null)
                {
                    SocketMS.Close();
                }

                // The gateway has stopped, so the log records still held go to the management
                // server now.
                mainform.GetGateWayDataManagement().ForceSendLog();
            });
        }

        /// <summary>
        /// Registers the radio's MY callsign as a terminal of this gateway.
        /// </summary>
        public bool SendToDSTARMSRegist(byte[] argmy, byte argrandom1, byte argrandom2)
        {
            byte[] send = new byte[32];
            byte[] mycallsign = mainform.GetMyCallSign();

            Array.Copy(argmy, 0, send, 8, 8);
            Array.Copy(mycallsign, 0, send, 16, 6);
            send[22] = 0x20;
            send[23] = 0x20;
            Array.Copy(mycallsign, 0, send, 24, 8);

            return SendToMS(send, COMMAND_MSREGIST, argmy, argrandom1, argrandom2);
        }

        public bool SendToDSTARGWRegist(byte argrandom1, byte argrandom2)
        {
            byte[] send = new byte[16];

            Array.Copy(mainform.GetMyCallSign(), 0, send, 8, 7);
            send[15] = 0x20;

            return SendToMS(send, COMMAND_GWREGIST, mainform.GetMyCallSign(), argrandom1, argrandom2);
        }

        /// <summary>
        /// Asks for the route to a callsign, or with argcq for the gateway of a repeater (area CQ).
        /// </summary>
        public bool SendToDSTARCallSignInquiry(byte[] argcallsign, bool argcq, byte argrandom1, byte argrandom2)
        {
            byte[] send = new byte[16];

            Array.Copy(argcallsign, 0, send, 8, 8);

            if (argcq)
            {
                return SendToMS(send, COMMAND_CQINQUIRY, argcallsign, argrandom1, argrandom2);
            }

            return SendToMS(send, COMMAND_CALLSIGNINQUIRY, argcallsign, argrandom1, argrandom2);
        }

        /// <summary>
        /// Records the inquiry, then sends the request. Returns false when the server address
        /// does not resolve to an IPv4 address or the send fails.
        /// </summary>
        private bool SendToMS(byte[] argbuf, byte argcommandtype, byte[] argcallsign, byte argrandom1, byte argrandom2)
        {
            IPAddress[] ipaddresses;
            IPAddress ipaddress;

            argbuf[0] = argrandom1;
            argbuf[1] = argrandom2;
            argbuf[4] = argcommandtype;

            // The inquiry is recorded before the send, so a quick reply finds it.
            lock (lock_inquirylist)
            {
                inquirylist.RemoveAll(inquiry => inquiry.CheckRandom(argrandom1, argrandom2));
                inquirylist.Add(new ServerInquiry(argrandom1, argrandom2, argcommandtype, argcallsign));
            }

            ipaddresses = mainform.StringToIPAddress(mainform.GetManagementServerAddress());
            if (ipaddresses == null)
            {
                return false;
            }

            ipaddress = ipaddresses.FirstOrDefault(address => address.AddressFamily == AddressFamily.InterNetwork);
            if (ipaddress == null)
            {
                return false;
            }

            try
            {
                lock (lock_socketms)
                {
                    SocketMS.Send(argbuf, argbuf.Length, new IPEndPoint(ipaddress, MS_PORT));
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        private void SocketMSRecvCallBack(IAsyncResult argresult)
        {
            if (!mainform.GetActive())
            {
                return;
            }

            UdpClient SocketRecv = (UdpClient)argresult.AsyncState;
            IPEndPoint ep = null;

            try
            {
                RecvReply(SocketRecv.EndReceive(argresult, ref ep));
            }
            catch (Exception)
            {
                // A failed receive, such as an unreachable server, only loses that reply.
            }

            try
            {
                SocketRecv.BeginReceive(new AsyncCallback(SocketMSRecvCallBack), SocketRecv);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A reply whose command ID matches no inquiry, or whose command type differs from the
        /// request, changes nothing.
        /// </summary>
        private void RecvReply(byte[] argframe)
        {
            ServerInquiry inquiry;

            if (argframe.Length < 8 || argframe[2] != 0x80)
            {
                return;
            }

            lock (lock_inquirylist)
            {
                inquiry = inquirylist.FirstOrDefault(item => item.CheckRandom(argframe[0], argframe[1]));
            }

            if (inquiry == null || inquiry.GetCommandType() != argframe[4])
            {
                return;
            }

            if (argframe[3] == RESULT_SUCCESS)
            {
                if (inquiry.GetCommandType() == COMMAND_MSREGIST)
                {
                    mainform.GetTransceiverCallsignManagement().Add(inquiry.GetCallSign());
                    return;
                }
                if (inquiry.GetCommandType() == COMMAND_GWREGIST)
                {
                    mainform.SetGWRegistNeed(false);
                    return;
                }
                if (argframe.Length >= 36)
                {
                    byte[] zonerpt = new byte[8];
                    byte[] arearpt = new byte[8];
                    byte[] address = new byte[4];

                    Array.Copy(argframe, 16, zonerpt, 0, 8);
                    Array.Copy(argframe, 24, arearpt, 0, 8);
                    Array.Copy(argframe, 32, address, 0, 4);
                    NetworkTarget target = new NetworkTarget(new IPEndPoint(new IPAddress(address), 0));

                    if (inquiry.GetCommandType() == COMMAND_CQINQUIRY)
                    {
                        mainform.GetGateWayDataManagement().AddCQ(zonerpt, zonerpt, inquiry.GetCallSign(), target);
                    }
                    else
                    {
                        mainform.GetGateWayDataManagement().Add(inquiry.GetCallSign(), zonerpt, arearpt, target);
                    }
                    return;
                }
            }
            else if (argframe[3] == RESULT_GWREGISTNEED && inquiry.GetCommandType() == COMMAND_MSREGIST)
            {
                mainform.SetGWRegistNeed(true);
                return;
            }

            inquiry.SetResult(2);
        }

        /// <summary>
        /// Returns 0 while waiting or for an unknown key, 2 when the server refused, and 3 once a
        /// caller has set its timeout.
        /// </summary>
        public int GetResult(byte argrandom1, byte argrandom2)
        {
            lock (lock_inquirylist)
            {
                ServerInquiry inquiry = inquirylist.FirstOrDefault(item => item.CheckRandom(argrandom1, argrandom2));
                if (inquiry == null)
                {
                    return 0;
                }

                return inquiry.GetResult();
            }
        }

        public void SetResult(byte argrandom1, byte argrandom2, int argresult)
        {
            lock (lock_inquirylist)
            {
                ServerInquiry inquiry = inquirylist.FirstOrDefault(item => item.CheckRandom(argrandom1, argrandom2));
                if (inquiry != null)
                {
                    inquiry.SetResult(argresult);
                }
            }
        }

        public void Delete(byte argrandom1, byte argrandom2)
        {
            lock (lock_inquirylist)
            {
                inquirylist.RemoveAll(inquiry => inquiry.CheckRandom(argrandom1, argrandom2));
            }
        }

        /// <summary>
        /// Drops inquiries that no caller deleted. 100,000,000 ticks is 10 s, twice the 5 s every
        /// caller waits for a reply.
        /// </summary>
        public void TimeOutCheck()
        {
            long nowtime = DateTime.Now.Ticks;

            lock (lock_inquirylist)
            {
                inquirylist.RemoveAll(inquiry => nowtime - inquiry.GetTime() >= 100000000);
            }
        }
    }
}
