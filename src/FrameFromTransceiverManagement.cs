/*
 * Relays a transmission received from the transceiver to a gateway over the network. RecvHeader
 * accepts a header and starts a callsign inquiry, and RecvData queues voice frames under
 * lock_dataqueue. The background loop in Run waits until header.GetAddress() is not null and
 * enough frames are buffered, then sends the header packet and paces the queued frames out one per
 * 20 ms. A transmission ends on its last frame, after about 2 s with no frames, or, once the
 * address is known, 20 s after the header if sending has not started; EndSendStatus then resets
 * the shared flags. While idle, the loop runs three timeout sweeps every 10 s.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DSTARAP
{
    public class FrameFromTransceiverManagement
    {
        private MainForm mainform;

        /// <summary>
        /// Filled by RecvData and drained by the Run loop; every access, including Count and Clear,
        /// takes lock_dataqueue.
        /// </summary>
        private Queue<FrameFromTransceiverData> dataqueue = new Queue<FrameFromTransceiverData>();

        private object lock_dataqueue = new object();

        private bool headeractive;

        /// <summary>
        /// trueの場合はヘッダを受信処理しているとき
        /// </summary>
        public bool GetHeaderActive() { return headeractive; }

        /// <summary>
        /// sendactive is set by RecvData once enough frames are queued. lastflag copies the last
        /// mark of each frame sent. sendurerror is chosen once per transmission in Run and decides
        /// whether a NoReply runs alongside it.
        /// </summary>
        private bool sendactive;
        private bool lastflag;
        private bool sendurerror;

        /// <summary>
        /// These are DateTime ticks of 100 ns, so 100,000,000 below means 10 s, 200,000 means 20 ms
        /// and 150,000 means 15 ms. lastrecvheader marks the accepted header, and the other three
        /// mark the last run of each timeout sweep.
        /// </summary>
        private long lastrecvheader = DateTime.Now.Ticks;
        private long lastgwclean = DateTime.Now.Ticks;
        private long lastmsclean = DateTime.Now.Ticks;
        private long lasttransceiverclean = DateTime.Now.Ticks;
        private byte[] cqcqcq = new byte[] { 67, 81, 67, 81, 67, 81, 32, 32 };

        /// <summary>
        /// Used only to turn the current UTC time into Unix seconds for the gateway log record.
        /// </summary>
        private DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public FrameFromTransceiverManagement(MainForm argmainform)
        {
            this.mainform = argmainform;
        }
        /// <summary>
        /// Starts the loop as a task. It runs until mainform.GetActive() turns false and sleeps 10
        /// ms after each pass.
        /// </summary>
        public void Run()
        {
            Task.Factory.StartNew(() =>
            {
                while (mainform.GetActive())
                {
                    if (this.headeractive)
                    {
                        // A header is accepted but has no address yet, so the loop keeps polling;
                        // no timeout applies in this state.
                        if (this.header.GetAddress() == null)
                        {
                            try
                            {
                                Thread.Sleep(10);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        else if (sendactive)
                        {
                            // sendurerror ends up false only when the last callsign sent from the
                            // network side equals this header's UR and that send ended less than
                            // 10 s ago. A null callsign or a different one sets it true.
                            if (mainform.GetFrameFromNetworkManagement().GetLastSendCallSign() == null)
                            {
                                sendurerror = true;
                            }
                            else
                            {
                                if (!mainform.GetFrameFromNetworkManagement().GetLastSendCallSign().SequenceEqual(this.header.GetUr()))
                                {
                                    sendurerror = true;
                                }
                                else
                                {
                                    if (DateTime.Now.Ticks - mainform.GetFrameFromNetworkManagement().GetLastSendEnd() > 100000000)
                                    {
                                        // もし前の通信から10秒以上間が空いて、
                                        // 同じ行き先宛だったらエラー
                                        // （ゲートウェイの動きを推測して）
                                        sendurerror = true;
                                    }
                                    else
                                    {
                                        sendurerror = false;
                                    }
                                }
                            }
                            if (sendurerror)
                            {
                                // A new NoReply is built from this header for each transmission
                                // with an error, and every exit path below calls its SendEnd
                                // before EndSendStatus.
                                noreply = new FrameFromNetworkManagement_NoReply(mainform, this.header);
                                noreply.Run();
                            }
                            // Reads the address again; if it is null now, the transmission is
                            // dropped and nothing is sent.
                            if (this.header.GetAddress() == null)
                            {
                                if (sendurerror)
                                {
                                    noreply.SendEnd();
                                }
                                EndSendStatus();
                                continue;
                            }
                            SendToDSTARGWHeader();
                            // The pacing base starts one 20 ms step in the past, and each wait
                            // ends 15 ms after the current base. For example, the base is T-20 ms
                            // and the first frame goes out; the base moves to T and the wait lasts
                            // until T+15 ms; the next base is T+20 ms with a wait until T+35 ms.
                            // Frames therefore go out 20 ms apart, and time spent sending does not
                            // add drift.
                            lastsenddata = DateTime.Now.Ticks - 200000;
                            while (mainform.GetActive())
                            {
                                if (!sendactive)
                                {
                                    break;
                                }
                                // The lock is held while the frame is sent, so RecvData blocks
                                // until the send returns.
                                lock (lock_dataqueue)
                                {
                                    if (dataqueue.Count >= 1)
                                    {
                                        SendToDSTARGWData(dataqueue.Dequeue());
                                        // SendToDSTARGWData has just set lastflag from the frame's
                                        // own last mark.
                                        if (lastflag)
                                        {
                                            if (sendurerror)
                                            {
                                                noreply.SendEnd();
                                            }
                                            EndSendStatus();
                                            break;
                                        }
                                        emptycount = 0;
                                    }
                                    else
                                    {
                                        // Counts empty 20 ms slots in a row. After 100 of them,
                                        // about 2 s, two filler frames close the transmission, the
                                        // second carrying the last mark. The counter is reset only
                                        // when a frame is sent.
                                        emptycount++;
                                        if (emptycount >= 100)
                                        {
                                            SendToDSTARGWEmptyData1();
                                            SendToDSTARGWEmptyData2();
                                            if (sendurerror)
                                            {
                                                noreply.SendEnd();
                                            }
                                            EndSendStatus();
                                            break;
                                        }
                                    }
                                }

                                lastsenddata += 200000;
                                while (true)
                                {
                                    if (DateTime.Now.Ticks - lastsenddata >= 150000)
                                    {
                                        break;
                                    }
                                    try
                                    {
                                        Thread.Sleep(2);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The header is accepted and the address known, but too few frames
                            // have arrived to start; the loop gives up 20 s after the header.
                            if (DateTime.Now.Ticks - lastrecvheader >= 200000000)
                            {
                                EndSendStatus();
                            }
                            else
                            {
                                try
                                {
                                    Thread.Sleep(10);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                    else
                    {
                        // Idle: each of the three sweeps runs at most once per 10 s, and all three
                        // compare against one timestamp taken per pass.
                        nowtime = DateTime.Now.Ticks;
                        if (nowtime - lastgwclean >= 100000000)
                        {
                            mainform.GetGateWayDataManagement().TimeOutCheck();
                            lastgwclean = nowtime;
                        }
                        if (nowtime - lasttransceiverclean >= 100000000)
                        {
                            mainform.GetTransceiverCallsignManagement().TimeOutCheck();
                            lasttransceiverclean = nowtime;
                        }
                        if (nowtime - lastmsclean >= 100000000)
                        {
                            mainform.GetServerInquiryManagement().TimeOutCheck();
                            lastmsclean = nowtime;
                        }
                    }

                    try
                    {
                        Thread.Sleep(10);
                    }
                    catch (Exception)
                    {
                    }
                }
            });
        }
        /// <summary>
        /// Returns false and keeps the current state when the network side has a header in
        /// progress, the header checksum fails, a send is under way, or the allowlist rejects MY1.
        /// On true it replaces the header, clears the queue and starts a callsign inquiry that is
        /// given this instance.
        /// </summary>
        public bool RecvHeader(FrameFromTransceiverHeader argheader)
        {
            if (mainform.GetFrameFromNetworkManagement().GetHeaderActive())
            {
                return false;
            }
            if (!argheader.CheckCS())
            {
                return false;
            }
            if (sendactive)
            {
                return false;
            }
            if (headeractive)
            {
                /// ２回目のヘッダ受信
                /// 時間が立っていたら受け付ける。
                /// 立ってなかったらヘッダは変化されていない
                // A header repeated within 20 s (200,000,000 ticks) of the accepted one is taken
                // as the same transmission and ignored.
                if (DateTime.Now.Ticks - lastrecvheader <= 200000000)
                {
                    return false;
                }
            }
            if (mainform.GetCheckCallSign())
            {
                int i;
                // Linear search: i equals the count only when no entry matched, so with checking
                // on, an empty list rejects every header.
                for (i = 0; i < mainform.GetAllowedCallSignCount(); i++)
                {
                    if (argheader.GetMy1().SequenceEqual(mainform.GetAllowedCallSign(i)))
                    {
                        break;
                    }
                }
                if (i == mainform.GetAllowedCallSignCount())
                {
                    return false;
                }
            }

            header = argheader;
            lastrecvheader = DateTime.Now.Ticks;
            FormatSendStatus();

            FrameFromTransceiverManagement_CallsignInquiry callsigninquiry = new FrameFromTransceiverManagement_CallsignInquiry(mainform, this, argheader);
            callsigninquiry.Run();

            return true;
        }
        /// <summary>
        /// Frames are accepted only while a header is active. Sending is released once 20 frames
        /// are queued or a frame marked last arrives.
        /// </summary>
        public bool RecvData(FrameFromTransceiverData argdata)
        {
            if (!headeractive)
            {
                return false;
            }
            // The enqueue and the count take lock_dataqueue, as the sender's dequeue does.
            lock (lock_dataqueue)
            {
                dataqueue.Enqueue(argdata);
                if (dataqueue.Count >= 20 || argdata.GetIsLast())
                {
                    sendactive = true;
                }
            }
            return true;
        }
        /// <summary>
        /// Clears the queue and all three flags, so the next RecvHeader can start a new
        /// transmission.
        /// </summary>
        public void EndSendStatus()
        {
            lock (lock_dataqueue)
            {
                this.dataqueue.Clear();
            }
            headeractive = false;
            sendactive = false;
            lastflag = false;
        }
        /// <summary>
        /// Does the same reset as EndSendStatus but sets headeractive, so RecvData starts accepting
        /// frames.
        /// </summary>
        private void FormatSendStatus()
        {
            lock (lock_dataqueue)
            {
                this.dataqueue.Clear();
            }
            headeractive = true;
            sendactive = false;
            lastflag = false;
        }
        /// <summary>
        /// Rewrites the header's routing fields from the gateway data, shows the header on the
        /// status label and may add a log record. It then builds the 56-byte header packet and
        /// sends it five times, and it always returns true.
        /// </summary>
        private bool SendToDSTARGWHeader()
        {
            byte[] send = new byte[56];
            // For area CQ, UR becomes the cqcqcq pattern and RPT2 is looked up from RPT1.
            // Otherwise RPT1 and RPT2 are both looked up from UR.
            if (header.GetAreaCQ())
            {
                header.SetUr(cqcqcq, 0);
                header.SetRpt2(mainform.GetGateWayDataManagement().GetZoneRptCQ(header.GetRpt1()), 0);
            }
            else
            {
                header.SetRpt1(mainform.GetGateWayDataManagement().GetAreaRpt(header.GetUr()), 0);
                header.SetRpt2(mainform.GetGateWayDataManagement().GetZoneRpt(header.GetUr()), 0);
            }
            header.SetRpt2_G();

            mainform.SetStatusLabelText(header.GetInfoString());

            // Gateway type 1 also gets an 80-byte log record holding, in order, the tag, 0 0 0 1,
            // own callsign, seconds, microseconds, MY1, UR, eight zeros, own callsign, RPT2, own
            // callsign and RPT1.
            if (mainform.GetGWType() == 1)
            {
                byte[] log = new byte[80];

                // 時間オフセットを計算する
                double utcSecs = (DateTime.UtcNow - UNIX_EPOCH).TotalSeconds;

                // 秒オフセットは、Epoch Unix 1970 からの秒
                UInt32 offsetSecs = (UInt32)Math.Truncate(utcSecs);

                // 秒オフセットは、マイクロ秒
                UInt32 offsetUSecs = (UInt32)((utcSecs - offsetSecs) * 1e6);

                {
                    // DSTARログ ヘッダを作成する
                    log[0] = (byte)'D';
                    log[1] = (byte)'S';
                    log[2] = (byte)'L';
                    log[3] = (byte)'G';

                    log[4] = 0;
                    log[5] = 0;
                    log[6] = 0;
                    log[7] = 1;

                    // コール サイン (8 バイト、埋め草付き)
                    Array.Copy(mainform.GetMyCallSign(), 0, log, 8, 7);
                    // Only seven bytes of the own callsign are copied, so the eighth is set to a
                    // space; the second copy below does the same.
                    log[15] = 0x20;

                    // 最初のタイムスタンプ (8 バイト)
                    // ビッグエンディアン
                    log[16] = (byte)((offsetSecs & 0xFF000000) >> 24);
                    log[17] = (byte)((offsetSecs & 0x00FF0000) >> 16);
                    log[18] = (byte)((offsetSecs & 0x0000FF00) >> 8);
                    log[19] = (byte)(offsetSecs & 0x000000FF);

                    // Both counters are written big-endian. For example, utcSecs 1.25 gives 1
                    // second and 250,000 microseconds, and 250,000 (0x0003D090) becomes the bytes
                    // 00 03 D0 90.
                    log[20] = (byte)((offsetUSecs & 0xFF000000) >> 24);
                    log[21] = (byte)((offsetUSecs & 0x00FF0000) >> 16);
                    log[22] = (byte)((offsetUSecs & 0x0000FF00) >> 8);
                    log[23] = (byte)(offsetUSecs & 0x000000FF);

                    Array.Copy(header.GetMy1(), 0, log, 24, 8);

                    Array.Copy(header.GetUr(), 0, log, 32, 8);

                    log[40] = 0;
                    log[41] = 0;
                    log[42] = 0;
                    log[43] = 0;
                    log[44] = 0;
                    log[45] = 0;
                    log[46] = 0;
                    log[47] = 0;

                    // 自局 (8 バイト)
                    Array.Copy(mainform.GetMyCallSign(), 0, log, 48, 7);
                    log[55] = 0x20;

                    // RPT2 (8 バイト)
                    Array.Copy(header.GetRpt2(), 0, log, 56, 8);

                    // 自局
                    Array.Copy(mainform.GetMyCallSign(), 0, log, 64, 8);

                    // RPT1 (8 バイト)
                    Array.Copy(header.GetRpt1(), 0, log, 72, 8);
                }

                // For area CQ the record is filed under RPT1; otherwise it is filed under UR.
                if (header.GetAreaCQ())
                {
                    mainform.GetGateWayDataManagement().AddLogCQ(header.GetRpt1(), log);
                }
                else
                {
                    mainform.GetGateWayDataManagement().AddLog(header.GetUr(), log);
                }
            }

            // Byte 8 is 0x20 and byte 14 is 0x80, the values FrameFromNetworkHeader.WriteFrame
            // accepts; bytes 12-13 carry the header's two random bytes.
            send[0] = (byte)'D';
            send[1] = (byte)'S';
            send[2] = (byte)'V';
            send[3] = (byte)'T';
            send[4] = 0x10;
            send[5] = 0x00;
            send[6] = 0x00;
            send[7] = 0x00;
            send[8] = 0x20;
            send[9] = 0x01;
            send[10] = 0x01;
            send[11] = 0x00;
            send[12] = header.GetRandom1();
            send[13] = header.GetRandom2();
            send[14] = 0x80;
            // Bit 0x40 of the first flag byte is cleared before sending.
            send[15] = (byte)(header.GetFlag1() & ~0x40);
            send[16] = header.GetFlag2();
            send[17] = header.GetFlag3();

            Array.Copy(header.GetRpt1(), 0, send, 18, 8);
            Array.Copy(header.GetRpt2(), 0, send, 26, 8);
            Array.Copy(header.GetUr(), 0, send, 34, 8);
            Array.Copy(header.GetMy1(), 0, send, 42, 8);
            Array.Copy(header.GetMy2(), 0, send, 50, 4);

            // The checksum covers bytes 15-53, the flags and callsigns, and is stored low byte
            // first in bytes 54-55.
            int pfcs = MakePFCS(send);

            send[54] = (byte)(pfcs & 0x00FF);
            send[55] = (byte)((pfcs & 0xFF00) >> 8);

            // The packet is sent five times in a row, and the results of SendToGW are ignored.
            for (int i = 0; i < 5; i++)
            {
                mainform.GetDSTARNetwork().SendToGW(send, header.GetAddress());
            }
            return true;
        }
        /// <summary>
        /// Builds a 27-byte data packet: byte 4 is 0x20 where the header packet has 0x10, byte 14
        /// is the frame number plus 0x40 when last, 9 voice bytes go at 15 and 3 data bytes at 24.
        /// It records the number and last mark for the Run loop and the fillers. With no address it
        /// returns false and leaves both unchanged.
        /// </summary>
        private bool SendToDSTARGWData(FrameFromTransceiverData argdata)
        {
            byte[] send = new byte[27];
            if (header.GetAddress() == null)
            {
                return false;
            }
            lastsendnumber = argdata.GetNumber();
            lastflag = argdata.GetIsLast();
            send[0] = (byte)'D';
            send[1] = (byte)'S';
            send[2] = (byte)'V';
            send[3] = (byte)'T';
            send[4] = 0x20;
            send[5] = 0x00;
            send[6] = 0x00;
            send[7] = 0x00;
            send[8] = 0x20;
            send[9] = 0x01;
            send[10] = 0x01;
            send[11] = 0x00;
            send[12] = header.GetRandom1();
            send[13] = header.GetRandom2();
            if (lastflag)
            {
                send[14] = (byte)(argdata.GetNumber() | 0x40);
            }
            else
            {
                send[14] = (byte)argdata.GetNumber();
            }
            Array.Copy(argdata.GetVoice(), 0, send, 15, 9);
            Array.Copy(argdata.GetData(), 0, send, 24, 3);
            return mainform.GetDSTARNetwork().SendToGW(send, header.GetAddress());
        }
        /// <summary>
        /// First closing filler: it takes the next sequence number, which wraps from past 20 back
        /// to 0, and fixed voice and data bytes. For example, if the last number sent was 19, this
        /// frame uses 20; EmptyData2 then steps to 21, wraps to 0 and sends 0x40.
        /// </summary>
        private bool SendToDSTARGWEmptyData1()
        {
            byte[] send = new byte[27];
            if (header.GetAddress() == null)
            {
                return false;
            }
            {
                lastsendnumber++;
                if (lastsendnumber > 20)
                {
                    lastsendnumber = 0;
                }
            }
            send[0] = (byte)'D';
            send[1] = (byte)'S';
            send[2] = (byte)'V';
            send[3] = (byte)'T';
            send[4] = 0x20;
            send[5] = 0x00;
            send[6] = 0x00;
            send[7] = 0x00;
            send[8] = 0x20;
            send[9] = 0x01;
            send[10] = 0x01;
            send[11] = 0x00;
            send[12] = header.GetRandom1();
            send[13] = header.GetRandom2();
            send[14] = (byte)lastsendnumber;
            send[15] = 0x9e;
            send[16] = 0x8d;
            send[17] = 0x32;
            send[18] = 0x88;
            send[19] = 0x26;
            send[20] = 0x1a;
            send[21] = 0x3f;
            send[22] = 0x61;
            send[23] = 0xe8;
            send[24] = 0x55;
            send[25] = 0x55;
            send[26] = 0x55;
            return mainform.GetDSTARNetwork().SendToGW(send, header.GetAddress());
        }
        /// <summary>
        /// Second closing filler: the next number carrying the last mark, then a fixed 12-byte
        /// payload.
        /// </summary>
        private bool SendToDSTARGWEmptyData2()
        {
            byte[] send = new byte[27];
            if (header.GetAddress() == null)
            {
                return false;
            }
            {
                lastsendnumber++;
                if (lastsendnumber > 20)
                {
                    lastsendnumber = 0;
                }
            }
            send[0] = (byte)'D';
            send[1] = (byte)'S';
            send[2] = (byte)'V';
            send[3] = (byte)'T';
            send[4] = 0x20;
            send[5] = 0x00;
            send[6] = 0x00;
            send[7] = 0x00;
            send[8] = 0x20;
            send[9] = 0x01;
            send[10] = 0x01;
            send[11] = 0x00;
            send[12] = header.GetRandom1();
            send[13] = header.GetRandom2();
            send[14] = (byte)(lastsendnumber | 0x40);
            send[15] = 0x55;
            send[16] = 0xC8;
            send[17] = 0x7A;
            send[18] = 0x00;
            send[19] = 0x00;
            send[20] = 0x00;
            send[21] = 0x00;
            send[22] = 0x00;
            send[23] = 0x00;
            send[24] = 0x00;
            send[25] = 0x00;
            send[26] = 0x00;
            return mainform.GetDSTARNetwork().SendToGW(send, header.GetAddress());
        }
        /// <summary>
        /// CRC-16 over bytes 15-53, read bit by bit from the least significant bit. It uses the
        /// reflected CCITT polynomial 0x8408, starts at 0xFFFF, inverts the result at the end and
        /// returns it in the low 16 bits.
        /// </summary>
        private int MakePFCS(byte[] argbytes)
        {
            byte mask;
            int crc = 0xffff;
            {
                int j;
                for (byte i = 15; i < 54; i++)
                {
                    mask = 0x01;
                    for (byte m = 0; m < 8; m++)
                    {
                        j = 0;
                        if ((argbytes[i] & mask) != 0)
                        {
                            j = 1;
                        }
                        j = (crc ^ j) & 0x0001;
                        crc >>= 1;
                        if (j != 0x00)
                        {
                            crc ^= 0x8408;
                        }
                        mask <<= 1;
                    }
                }
            }
            crc ^= 0xffff;
            return crc;
        }
        /// <summary>
        /// The current header; each accepted RecvHeader replaces it, and the Run loop reads it.
        /// </summary>
        private FrameFromTransceiverHeader header;
        /// <summary>
        /// NoReply of the current transmission; it is created and used only when sendurerror is
        /// set.
        /// </summary>
        private FrameFromNetworkManagement_NoReply noreply;
        private long lastsenddata;
        private long nowtime;
        /// <summary>
        /// Number of the last frame sent; the filler builders advance it and wrap it from past 20
        /// back to 0.
        /// </summary>
        private int lastsendnumber;
        private int emptycount;
    }
}
