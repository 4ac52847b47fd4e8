/*
 * Talks to a transceiver over a serial port in two phases on one background task. It first sends a
 * three-byte 0xff burst every 100 ms until the receive side has counted three lone 0xff bytes. It
 * then polls status about once a second and drops back to the burst phase after three polls
 * without any complete frame. Received bytes arrive on the SerialPort DataReceived thread, are
 * queued, and are cut into length-prefixed frames that end in 0xff. Header, data and
 * acknowledgement frames go to the managers reached through the main form, and sendmode from
 * status frames decides whether polls are sent and acknowledgements passed on.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO.Ports;

namespace DSTARAP
{
    public class ConnectTransceiver
    {
        private MainForm mainform;

        private SerialPort sp = new SerialPort();
        private const int READBUF_SIZE = 3072;
        /// <summary>
        /// Staging buffer for one SerialPort.Read of at most READBUF_SIZE bytes; its bytes are
        /// moved into readqueue before the next read overwrites it.
        /// </summary>
        private byte[] readbuf = new byte[READBUF_SIZE];
        private Queue<byte> readqueue = new Queue<byte>();
        private int mreadsize;
        /// <summary>
        /// Count of bytes of a partly parsed frame held at the front of command; it survives
        /// between calls, so a frame split across several reads is completed later.
        /// </summary>
        private int nowsize;
        /// <summary>
        /// 256 bytes holds the longest accepted frame, a length byte of 0xef plus 0xef more bytes,
        /// 240 in all.
        /// </summary>
        private byte[] command = new byte[256];
        private int announcementsize;

        private long nowtime;
        /// <summary>
        /// These times are DateTime ticks of 100 ns, so 10000000 is one second in the comparisons
        /// below.
        /// </summary>
        private long lastpacketrecv;
        private long laststatusrecv;
        private long lastfailed;
        /// <summary>
        /// Set by RecvSync on the receive thread and cleared by SerialConnect; it is what ends the
        /// SerialSync loop.
        /// </summary>
        private bool connecting;
        private uint recvsync;
        /// <summary>
        /// Polls sent since the last complete frame; AnalyzeRecvFrame resets it to zero on every
        /// complete frame.
        /// </summary>
        private uint connectionfailed;
        private bool sendmode;

        private byte[] syncsendbuf = new byte[3] { 0xff, 0xff, 0xff };
        private byte[] statussendbuf = new byte[3] { 0x02, 0x02, 0xff };

        /// <summary>
        /// Reused for every header and data frame; the frame constructors copy the fields they
        /// keep, so the next frame overwriting these buffers leaves earlier objects unchanged.
        /// </summary>
        private byte[] buf_0x10 = new byte[45];
        private byte[] buf_0x12 = new byte[17];

        /// <summary>
        /// lock_device keeps port reads and writes apart; lock_readque guards readqueue together
        /// with the parser state in command and nowsize.
        /// </summary>
        private object lock_device = new object();
        private object lock_readque = new object();
        private object lock_sendnotice = new object();

        public ConnectTransceiver(MainForm argmainform)
        {
            mainform = argmainform;
        }

        public void Run()
        {
            Task.Factory.StartNew(() =>
            {
                //シリアルポートオープン
                if (!OpenSerialPort())
                {
                    mainform.SetActive(false);
                    MessageBox.Show(Resources.Resources.USB_NOT_CONNECTED + "(101)", "RS-MS3W", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // SerialSync returns false on timeout, send failure or deactivation, which ends
                // everything. SerialConnect returns true only when the form is inactive, so false
                // means the link was lost and the loop resynchronises.
                while (mainform.GetActive())
                {
                    //シリアル通信での同期処理
                    if (!SerialSync())
                    {
                        break;
                    }

                    //シリアル通信接続
                    if (SerialConnect())
                    {
                        break;
                    }
                }

                //シリアルポートクローズ
                CloseSerialPort();
                mainform.SetActive(false);
            });
        }

        private bool SerialSync()
        {
            long starttime = DateTime.Now.Ticks;

            while (mainform.GetActive())
            {
                if (connecting)
                {
                    return true;
                }

                // 10000000 * 30 ticks is 30 seconds, so about 300 bursts at 100 ms are sent before
                // error 202.
                if (DateTime.Now.Ticks - starttime > 10000000 * 30)
                {
                    MessageBox.Show(Resources.Resources.USB_NOT_CONNECTED + "(202)", "RS-MS3W", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                if (!SendMessage(syncsendbuf))
                {
                    MessageBox.Show(Resources.Resources.USB_NOT_CONNECTED + "(201)", "RS-MS3W", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                try
                {
                    System.Threading.Thread.Sleep(100);
                }
                catch (Exception)
                {
                }
            }

            // Reached only when the main form became inactive during the burst phase.
            return false;
        }

        private bool SerialConnect()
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

                nowtime = DateTime.Now.Ticks;

                // A poll is due only when status, any complete frame and the previous poll are
                // each over a second old, so polls come at most once a second. Example: last frame
                // at t=0, polls near t=1, 2 and 3 s raise the count to 3 and the check near t=4 s
                // returns false; any complete frame in between resets the count.
                if (nowtime - laststatusrecv > 10000000 && nowtime - lastpacketrecv > 10000000 && nowtime - lastfailed > 10000000)
                {
                    // Three misses drop back to resync. The count starts again from zero, so
                    // the next connect polls the radio three times before it gives up.
                    if (connectionfailed >= 3)
                    {
                        connecting = false;
                        connectionfailed = 0;
                        return false;
                    }
                    // In send mode no poll goes out, yet the miss is still counted and lastfailed
                    // still moves forward.
                    if (!sendmode)
                    {
                        SendMessage(statussendbuf);
                    }

                    lastfailed = nowtime;
                    connectionfailed++;
                }
            }

            return true;
        }

        /// <summary>
        /// DataReceived handler, raised by SerialPort on a secondary thread. It drains the port in
        /// chunks of at most 3072 bytes until BytesToRead is zero, queueing each chunk and parsing
        /// every complete frame before reading again. Any exception ends this call silently; bytes
        /// left in the port wait for the next event.
        /// </summary>
        private void SerialRecv(object argsender, EventArgs arge)
        {
            try
            {
                while (true)
                {
                    // Sharing lock_device with SendMessage keeps a Write from running in the
                    // middle of this read.
                    lock (lock_device)
                    {
                        if (sp.BytesToRead <= 0)
                        {
                            break;
                        }

                        mreadsize = sp.BytesToRead;
                        if (mreadsize > READBUF_SIZE)
                        {
                            mreadsize = READBUF_SIZE;
                        }

                        sp.Read(readbuf, 0, mreadsize);
                    }

                    lock (lock_readque)
                    {
                        for (uint cnt = 0; cnt < mreadsize; cnt++)
                        {
                            readqueue.Enqueue(readbuf[cnt]);
                        }

                        // Each true means one byte was dropped or one frame consumed; false means
                        // more bytes are needed.
                        while (AnalyzeRecvFrame())
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private bool OpenSerialPort()
        {
            try
            {
                if (sp.IsOpen)
                {
                    // Closing first also unsubscribes SerialRecv, so the += below never leaves two
                    // handlers attached.
                    CloseSerialPort();
                }

                sp.PortName = mainform.GetCOMPort();
                // 38400 baud, 8 data bits, no parity, one stop bit. The 500 ms write timeout makes
                // a blocked Write throw, so SendMessage returns false instead of hanging.
                sp.BaudRate = 38400;
                sp.DataBits = 8;
                sp.Parity = Parity.None;
                sp.StopBits = StopBits.One;
                sp.Handshake = Handshake.None;
                sp.ReadTimeout = 500;
                sp.WriteTimeout = 500;
                sp.Open();
                sp.DataReceived += SerialRecv;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        private void CloseSerialPort()
        {
            try
            {
                if (sp.IsOpen == false)
                {
                    return;
                }

                // Detaching before Close matches the subscription in OpenSerialPort, so each
                // reopen ends with exactly one handler.
                sp.DataReceived -= SerialRecv;
                sp.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Takes one step through readqueue and command, returning true on progress (a byte dropped
        /// or a frame consumed) and false when it needs more bytes. A frame is a length byte L in
        /// 2..0xef followed by L bytes whose last is 0xff, L+1 bytes in all; a lone 0xff is a sync
        /// reply. A bad length or terminator drops only the first byte, so the parser slides
        /// forward one byte at a time to find the next frame start. Callers hold lock_readque.
        /// </summary>
        private bool AnalyzeRecvFrame()
        {
            // A new first byte is dequeued only when nothing is held; after a one-byte shift,
            // command[0] is already the next candidate.
            if (nowsize == 0)
            {
                if (readqueue.Count >= 1)
                {
                    try
                    {
                        command[0] = readqueue.Dequeue();
                        nowsize = 1;
                    }
					catch (Exception)
                    {
                    }
                }
                else
                {
                    return false;
                }
            }

            // A lone 0xff is shifted out and counted by RecvSync; with one byte held, nowsize
            // drops to 0.
            if (command[0] == 0xff)
            {
                Array.Copy(command, 1, command, 0, nowsize - 1);
                nowsize--;
                RecvSync();
                return true;
            }

            announcementsize = command[0];
            if (announcementsize < 2)
            {
                Array.Copy(command, 1, command, 0, nowsize - 1);
                nowsize--;
                return true;
            }
            if (announcementsize > 0xef)
            {
                Array.Copy(command, 1, command, 0, nowsize - 1);
                nowsize--;
                return true;
            }

            // The frame needs L+1 bytes. If the queue is short, false is returned and the held
            // bytes wait for the next event. Example: L=44 with 10 held needs 35 queued; once they
            // arrive, 35 are dequeued and nowsize becomes 45.
            if (nowsize < announcementsize + 1)
            {
                if (readqueue.Count < announcementsize + 1 - nowsize)
                {
                    return false;
                }

                for (uint cnt = (uint)nowsize; cnt < announcementsize + 1; cnt++)
                {
                    command[cnt] = readqueue.Dequeue();
                }

                nowsize = announcementsize + 1;
            }

            // Example: 03 03 01 ff is complete; 03 03 01 00 is rejected, and only its leading 03
            // is dropped.
            if (command[announcementsize] != 0xff)
            {
                Array.Copy(command, 1, command, 0, nowsize - 1);
                nowsize--;
                return true;
            }

            // Any complete frame counts as proof the link is alive, even one that is not
            // dispatched below.
            lastpacketrecv = DateTime.Now.Ticks;
            connectionfailed = 0;

            // Frames are dispatched only after sync. The type is command[1], and the payload
            // starts at command[2].
            if (connecting == true && command[1] != 0x01)
            {
                if (command[1] == 0x03)
                {
                    if (announcementsize == 0x03)
                    {
                        // Example: 03 03 01 ff sets sendmode true; 03 03 00 ff sets it false. Only
                        // a status frame with L=3 updates laststatusrecv.
                        if ((command[2] & 1) == 0)
                        {
                            sendmode = false;
                        }
                        else
                        {
                            sendmode = true;
                        }
                        laststatusrecv = DateTime.Now.Ticks;
                    }
                }
                else if (command[1] == 0x10)
                {
                    if (announcementsize == 44)
                    {
                        Array.Copy(command, 0, buf_0x10, 0, 45);
                        mainform.GetFrameFromTransceiverManagement().RecvHeader(new FrameFromTransceiverHeader(buf_0x10, mainform));
                    }
                }
                else if (command[1] == 0x12)
                {
                    // Data frames are dropped unless a header is currently active.
                    if (announcementsize == 16 && mainform.GetFrameFromTransceiverManagement().GetHeaderActive() == true)
                    {
                        Array.Copy(command, 0, buf_0x12, 0, 17);
                        mainform.GetFrameFromTransceiverManagement().RecvData(new FrameFromTransceiverData(buf_0x12));
                    }
                }
                else if (command[1] == 0x21)
                {
                }
                else if (command[1] == 0x23)
                {
                    if (announcementsize == 4)
                    {
                        // An acknowledgement is passed on only in send mode and only with
                        // command[3] equal to 0; command[2] is the value handed over.
                        if (sendmode == true && command[3] == 0x00)
                        {
                            mainform.GetFrameFromNetworkManagement().RecvAck(command[2]);
                        }
                    }
                }
            }

            // More bytes can be held than this frame uses when a long frame was rejected and
            // shifted. Example: 44 bytes held, new L=3 uses 4, and the other 40 move to the front.
            if (nowsize - (announcementsize + 1) > 0)
            {
                Array.Copy(command, announcementsize + 1, command, 0, nowsize - (announcementsize + 1));
                nowsize -= announcementsize + 1;
            }
            else
            {
                nowsize = 0;
            }

            return true;
        }

        /// <summary>
        /// Returns false when the port is closed or Write throws, including after the 500 ms
        /// timeout; nothing is retried.
        /// </summary>
        public bool SendMessage(byte[] argwritebytes)
        {
            if (sp.IsOpen == false)
            {
                return false;
            }

            lock (lock_device)
            {
                try
                {
                    sp.Write(argwritebytes, 0, argwritebytes.Length);
                }
				catch (Exception)
                {
                    return false;
                }
            }

            return true;
        }

        public bool GetSendMode()
        {
            return sendmode;
        }

        public long GetLastPacketRecv()
        {
            return lastpacketrecv;
        }

        /// <summary>
        /// Lone 0xff bytes are counted only before sync. The third one sets connecting and restarts
        /// the count; any that arrive while connected are ignored.
        /// </summary>
        private void RecvSync()
        {
            if (!connecting)
            {
                recvsync++;
                if (recvsync >= 3)
                {
                    connecting = true;

                    recvsync = 0;
                }
            }
        }

        public object GetLockSendNotice()
        {
            return lock_sendnotice;
        }
    }
}
