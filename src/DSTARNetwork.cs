/*
 * Carries UDP traffic with a gateway over two sockets. One, bound to port 40000, receives
 * datagrams through a self-rearming asynchronous callback and passes each, with its sender, to the
 * network-frame manager. The other, bound to 40002, sends frames to a given target. Run opens both
 * on a background task, keeps that task waiting while the main form stays active, then closes
 * them; a setup failure deactivates the form and shows an error code.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace DSTARAP
{
    public class DSTARNetwork
    {
        private const int GW_PORT_RECV = 40000;
        private const int GW_PORT_SEND = 40002;
        private const int RECVBUF_LEN = 1024;

        private MainForm mainform;

        private UdpClient SocketGWRecv;
        private UdpClient SocketGWSend;
        private byte[] recvbufgw = new byte[RECVBUF_LEN];

        private object lock_socketgwsend = new object();

        public DSTARNetwork(MainForm argmainform)
        {
            mainform = argmainform;
        }

        public void Run()
        {
            Task.Factory.StartNew(() =>
            {
                // StartNetwork returns 0 on success, 1 if the receive socket fails or 2 if the
                // send socket fails, shown as 101 or 102.
                byte returncode = StartNetwork();
                if (returncode != 0)
                {
                    mainform.SetActive(false);
                    MessageBox.Show(Resources.Resources.NETWORK_START_FAILED + "(" + (100 + returncode) + ")", "RS-MS3W", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // This loop only keeps the sockets open; all receiving happens in
                // SocketGWRecvCallBack.
                while (mainform.GetActive())
                {
                    try
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    catch(Exception)
                    {
                    }
                }

                SocketGWRecv.Close();
                SocketGWSend.Close();
            });
        }

        /// <summary>
        /// The receive socket is created and armed first. If the send socket then fails, the
        /// receive socket is closed so nothing stays bound after the error.
        /// </summary>
        private byte StartNetwork()
        {
            try
            {
                SocketGWRecv = new UdpClient(GW_PORT_RECV);
                SocketGWRecv.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                SocketGWRecv.BeginReceive(new AsyncCallback(SocketGWRecvCallBack), SocketGWRecv);
            }
            catch (Exception)
            {
                return 1;
            }

            try
            {
                SocketGWSend = new UdpClient(GW_PORT_SEND);
                SocketGWSend.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            }
            catch (Exception)
            {
                SocketGWRecv.Close();
                return 2;
            }

            return 0;
        }

        /// <summary>
        /// Returns false when the form is inactive or Send throws. The lock serialises callers on
        /// different threads onto the one send socket.
        /// </summary>
        public bool SendToGW(byte[] argbuf, NetworkTarget argnt)
        {
            if (!mainform.GetActive())
            {
                return false;
            }

            try
            {
                lock (lock_socketgwsend)
                {
                    SocketGWSend.Send(argbuf, argbuf.Length, argnt.GetIPEndPoint());
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The active check comes first, so once Run has closed the sockets, a pending callback
        /// returns without calling EndReceive or re-arming. Receiving is re-armed only after
        /// RecvFrame returns, so datagrams are handled one at a time and in order.
        /// </summary>
        private void SocketGWRecvCallBack(IAsyncResult argresult)
        {
            if (!mainform.GetActive())
            {
                return;
            }

            UdpClient SocketRecv = (UdpClient)argresult.AsyncState;
            IPEndPoint ep = null;
            byte[] frame;

            try
            {
                frame = SocketRecv.EndReceive(argresult, ref ep);
            }
            catch(Exception)
            {
                mainform.SetActive(false);
                MessageBox.Show(Resources.Resources.NETWORK_ERROR + "(101)", "RS-MS3W", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            mainform.GetFrameFromNetworkManagement().RecvFrame(frame, new NetworkTarget(ep));

            SocketRecv.BeginReceive(new AsyncCallback(SocketGWRecvCallBack), SocketRecv);
        }
    }
}
