/*
 * Relays a call that arrives from the network to the transceiver. RecvFrame and RecvErrorMsg treat
 * 56-byte frames as call headers and 27-byte frames as data. An accepted header resets the call
 * state through FormatSendStatus and sets headeractive; matching data frames are then queued until
 * ten are waiting, or until a frame arrives whose byte 14 has 0x40 in its top three bits, which
 * sets sendactive. The background loop started by Run then sends the header, waits for the
 * transceiver to enter send mode, loads queued frames into a 21-slot ring and sends the first one,
 * and after that each acknowledgement passed to RecvAck sends the next slot. EndSendStatus closes
 * a call on its last frame, on timeouts or when the form goes inactive, and lock_dataqueue keeps
 * the network, acknowledgement and loop threads from interleaving on the queue and the ring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;

namespace DSTARAP
{
    //UDP
    //逆変換 ネットワーク→アクセスレイヤ 
    public class FrameFromNetworkManagement
    {
        /// <summary>
        /// Header of the current call. Each accepted 56-byte frame overwrites it in place, and it
        /// is the first thing sent when relaying starts.
        /// </summary>
        FrameFromNetworkHeader header;
        /// <summary>
        /// Ring of 21 data slots, indexed by the low five bits of byte 14 of each data frame. The
        /// receive methods drop frames whose index is above 20 before they are queued.
        /// </summary>
        FrameFromNetworkData[] data = new FrameFromNetworkData[21];
        //ネットから受信
        //データをキューにためる
        //キューの数がしきい値を超えたかなんかしたら開始する
        //ダイアログはネットからの受信メッセージ元に開く

        //キューをためていく間にヘッダ受信したら黙らす

        //アクセスから要求来たらそれに応じてACKratorを送る
        //0-20
        //for除くとデータ受信は最近分になる

        bool headeractive;
        /// <summary>
        /// headeractive means a header was accepted and data is being collected; sendactive means
        /// frames are being relayed to the transceiver. FormatSendStatus sets headeractive and
        /// clears sendactive, the receive methods set sendactive, and EndSendStatus clears both.
        /// </summary>
        bool sendactive;
        /// <summary>
        /// Set once 100 consecutive empty slots have been sent; the next in-range acknowledgement
        /// then sends a closing frame and ends the call.
        /// </summary>
        bool lastsend;
        /// <summary>
        /// Set through SetReturnErrorLock. While it is true, every new header that fails
        /// header.CheckRandom gets the relay-unavailable reply instead of being accepted.
        /// </summary>
        bool returnerrorlock;
        /// <summary>
        /// Tick of the last real send to the transceiver, also reset when a call begins. It drives
        /// the 5 s relay watchdog in Run and the 1 s idle rule for replacing a collecting header.
        /// </summary>
        long lastsenddata;
        /// <summary>
        /// Tick at which the header was sent; the transceiver must be in send mode within 0.1 s of
        /// it.
        /// </summary>
        long lastsendheader;
        /// <summary>
        /// Tick of the latest frame of any length taken by either receive method; read through
        /// GetLastRecv.
        /// </summary>
        long lastrecv;
        /// <summary>
        /// Sequence number of the frame last sent, kept in 0..255 and wrapped to 0 after 255.
        /// </summary>
        int sequence;
        /// <summary>
        /// Ring slot of the frame last sent, 0..20, wrapping after 20 independently of sequence.
        /// </summary>
        int number;
        /// <summary>
        /// Count of consecutive slots sent with no unread data; any slot that holds data resets it
        /// to 0.
        /// </summary>
        int emptysend;
        /// <summary>
        /// MY field of the header of the last ended call; its end tick is kept in lastsendend.
        /// </summary>
        byte[] lastsendcallsign;
        long lastsendend;
        /// <summary>
        /// Scratch reference to the frame just dequeued; it is written only inside lock_dataqueue.
        /// </summary>
        byte[] tmpdata;
        /// <summary>
        /// Data frames waiting for a ring slot, in arrival order; cleared when a new call begins.
        /// </summary>
        Queue<byte[]> dataqueue = new Queue<byte[]>();
        /// <summary>
        /// Guards dataqueue, the slots, number and sequence, which the network, the transceiver and
        /// the relay loop all reach from their own threads.
        /// </summary>
        object lock_dataqueue = new object();
        /// <summary>
        /// Byte 12–13 pairs of headers already answered as relay-unavailable, so each pair gets one
        /// reply per call. FormatSendStatus empties it.
        /// </summary>
        List<byte[]> returnerrorlist = new List<byte[]>();
        MainForm mainform;

        /// <summary>
        /// Builds the call header and all 21 slots once, each slot given its own index, so the same
        /// objects are reused for every call.
        /// </summary>
        public FrameFromNetworkManagement(MainForm argmainform)
        {
            mainform = argmainform;
            header = new FrameFromNetworkHeader(mainform);
            for (int i1 = 0; i1 < 21; i1++)
            {
                data[i1] = new FrameFromNetworkData(i1);
            }
        }

        /// <summary>
        /// Starts the relay loop on a background task that polls every 10 ms and returns at once.
        /// The loop ends when the form reports inactive.
        /// </summary>
        public void Run()
        {
            //送信はladioが吸う勝手に側のタイミングで動作

            //送るといっても送信条件があったり、なかったり
            //まずはいま送信中であるかを考えていく

            Task.Factory.StartNew
            (
                () =>
                {
                    while (true)
                    {
                        // Both flags are cleared before leaving, so the receive methods stop
                        // feeding a relay that no longer runs.
                        if (mainform.GetActive() == false)
                        {
                            EndSendStatus();
                            break;
                        }

                        if (sendactive == true)
                        {
                            emptysend = 0;
                            lastsend = false;

                            // The header goes out first. Whether the transceiver took it is judged
                            // only by its send mode below, not by the return value.
                            SendToTransceiver(header.GetBuffer());
                            lastsendheader = DateTime.Now.Ticks;
                            while (true)
                            {
                                if (mainform.GetActive() == false)
                                {
                                    EndSendStatus();
                                    break;
                                }

                                if (mainform.GetConnectTransceiver().GetSendMode() == true)
                                {
                                    break;
                                }
                                else
                                {
                                    // 1000000 ticks is 0.1 s. If send mode has not come on by
                                    // then, the call is ended and the wait loop is left.
                                    if (DateTime.Now.Ticks - lastsendheader > 1000000)
                                    {
                                        EndSendStatus();
                                        break;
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

                            // Catches every exit from the wait loop except send mode coming on. In
                            // the inactive case the outer check then ends the task.
                            if (sendactive == false)
                            {
                                EndSendStatus();
                                continue;
                            }

                            try
                            {
                                // Allows 50 ms in send mode before the first data frame; an
                                // interrupted sleep abandons the call.
                                Thread.Sleep(50);
                            }
                            catch (Exception)
                            {
                                EndSendStatus();
                                continue;
                            }

                            mainform.SetStatusLabelText(header.GetInfoString()); 	

                            //奇数20でキュー全部引いて送信させるように
                            //送ることに決定した時点で
                            //ヘッダだけ送る
                            //ackの最初のパケットをつくる

                            //ネット受信でキューにいれていく
                            //キューにあったらackとデータを送る。なければなにも送らない

                            //キューのデータをデータにいれたら、さっきの送ることを決定した時点でのヘッダとしても受信したことにする作業をする

                            // The slots, the ring index and the sequence are shared with
                            // RecvAck, so priming holds lock_dataqueue until the first frame is
                            // out.
                            lock (lock_dataqueue)
                            {
                                // Each call restarts at slot 0 with sequence 0, which matches the
                                // SetSequence(0) below.
                                number = 0;
                                sequence = 0;

                                int n1;

                                // Loads at most 10 queued frames. For example, with 14 queued, 10
                                // go into their slots now and RecvAck moves the other 4, one per
                                // acknowledgement.
                                if (dataqueue.Count >= 10)
                                {
                                    n1 = 10;
                                }
                                else
                                {
                                    n1 = dataqueue.Count;
                                }

                                for (int i1 = 0; i1 < n1; i1++)
                                {
                                    tmpdata = dataqueue.Dequeue();
                                    // A frame lands in the slot its own byte 14 names, not in
                                    // arrival order, so a frame that never arrived leaves its slot
                                    // unread.
                                    data[tmpdata[14] & 31].WriteFrame(tmpdata);
                                }

                                // If slot 0 holds no unread data, it is sent as an empty frame and
                                // the empty run starts at 1.
                                if (data[number].GetUnread() == false)
                                {
                                    data[number].SetEmpty(0x11);
                                    emptysend = 1;
                                }
                                else
                                {
                                    emptysend = 0;
                                }
                                data[number].SetSequence(0);
                                SendToTransceiver(data[number].GetBuffer());
                                // A call whose slot 0 is already the last frame ends here, and
                                // RecvAck then ignores acknowledgements because sendactive is
                                // false.
                                if (data[number].GetIsLast() == true)
                                {
                                    //ラスト送ったら
                                    EndSendStatus();
                                }
                            }

                            // Watchdog while RecvAck does the sending. It ends the call on an
                            // inactive form, when send mode drops, or after 50000000 ticks (5 s)
                            // with no real send; an EndSendStatus from RecvAck also ends this
                            // loop.
                            while (sendactive == true)
                            {
                                if (mainform.GetActive() == false)
                                {
                                    EndSendStatus();
                                }
                                else if (mainform.GetConnectTransceiver().GetSendMode() == false)
                                {
                                    EndSendStatus();
                                }
                                else
                                {
                                    if (DateTime.Now.Ticks - lastsenddata > 50000000)
                                    {
                                        EndSendStatus();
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
                        }

                        try
                        {
                            Thread.Sleep(10);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            );
        }
        /// <summary>
        /// Takes the sequence number being acknowledged. Under lock_dataqueue it moves at most one
        /// queued frame into its slot, then advances the ring one slot and sends that slot. It does
        /// nothing when no relay is active.
        /// </summary>
        public void RecvAck(int argint)
        {
            lock (lock_dataqueue)
            {
                if (sendactive == false)
                {
                    return;
                }

                // Loading one frame per acknowledgement drains the queue at the sending rate. An
                // exception while loading drops this acknowledgement without sending anything.
                if (dataqueue.Count >= 1)
                {
                    try
                    {
                        tmpdata = dataqueue.Dequeue();
                        data[tmpdata[14] & 31].WriteFrame(tmpdata);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }

                // Closing step: with argint 255, sequence wraps to 0 and the next slot is sent
                // flagged last before the call ends. An argint outside 0..255 falls through and,
                // since it never equals sequence, sends nothing.
                if (lastsend == true)
                {
                    if ((argint >= 0) && (argint <= 255))
                    {
                        sequence = argint + 1;
                        if (sequence > 255)
                        {
                            sequence = 0;
                        }

                        number++;

                        if (number > 20)
                        {
                            number = 0;
                        }

                        data[number].SetSequence((byte)sequence);
                        data[number].SetEmpty(0x22);
                        data[number].SetLast(true);
                        SendToTransceiver(data[number].GetBuffer());
                        EndSendStatus();
                        return;
                    }
                }

                // Normal case, where the acknowledged number is the one last sent. For example,
                // sequence 255 and number 20 with argint 255 give sequence 0 and slot 0.
                if (argint == sequence)
                {
                    //続き
                    sequence++;
                    if (sequence > 255)
                    {
                        sequence = 0;
                    }

                    number++;

                    if (number > 20)
                    {
                        number = 0;
                    }

                    if (data[number].GetUnread() == false)
                    {
                        data[number].SetEmpty(0x11);
                        emptysend++;
                    }
                    else
                    {
                        emptysend = 0;
                    }

                    // After 100 consecutive empty slots, this slot is marked with 0x21 and
                    // lastsend is set, so the next in-range acknowledgement closes the call.
                    if (emptysend >= 100)
                    {
                        //送るデータが100回連続からだ

                        data[number].SetEmpty(0x21);
                        lastsend = true;
                    }

                    data[number].SetSequence((byte)sequence);
                    SendToTransceiver(data[number].GetBuffer());
                    if (data[number].GetIsLast() == true)
                    {
                        //ラスト送ったら
                        EndSendStatus();
                        return;
                    }
                }
                else
                {
                    //シーケンス番号がちがうよー
                    //ちがうシーケンスをひっくり返す

                    //inバリッド
                    if ((argint >= 0) && (argint <= 255))
                    {
                        // Resynchronises on the acknowledged number: argint 7 while sequence is 10
                        // makes sequence 8, while number still advances by exactly one slot.
                        sequence = argint + 1;

                        if (sequence > 255)
                        {
                            sequence = 0;
                        }

                        number++;
                        if (number > 20)
                        {
                            number = 0;
                        }

                        if (data[number].GetUnread() == false)
                        {
                            data[number].SetEmpty(0x11);
                            emptysend++;
                        }
                        else
                        {
                            emptysend = 0;
                        }

                        if (emptysend >= 100)
                        {
                            //送るデータが100回連続からだ

                            data[number].SetEmpty(0x21);
                            lastsend = true;
                        }

                        data[number].SetSequence((byte)sequence);
                        SendToTransceiver(data[number].GetBuffer());
                        if (data[number].GetIsLast() == true)
                        {
                            //ラスト送ったら
                            EndSendStatus();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Entry point for frames from the network. argnt is the sender and is used only to check
        /// the gateway table when a header is accepted. Frames whose length is neither 56 nor 27
        /// only update lastrecv.
        /// </summary>
        public void RecvFrame(byte[] argbuf,NetworkTarget argnt)
        {
            //ネットって呼び出すようになる

            //システムを送信のときは5FDBのみ
            //ラスト送信をヘッダにする
            //ヘッダを送信したら受信と同じことやっといて送信に行く
            //パケットが来る→キューにためる+ヘッダ受信しちゃったらやすむ
            //ひとつ貯まったら送る

            lastrecv = DateTime.Now.Ticks;


            if (argbuf.Length == 56)
            {
                // Chosen when the low three bits of byte 15 equal 1. Such a header never replaces
                // the call header: each new byte 12–13 pair gets one
                // FrameFromNetworkManagement_RelayUnavailable_FromNetwork run, and repeats of a
                // pair are dropped.
                if ((argbuf[15] & 0x07) == 0x01)
                {
                    //中継制御

                    byte[] randompair = new byte[2];
                    Array.Copy(argbuf, 12, randompair, 0, 2);

                    //すでに送っているバッファか?
                    for (int i1 = 0; i1 < returnerrorlist.Count; i1++)
                    {
                        if (randompair.SequenceEqual(returnerrorlist.ElementAt(i1)) == true)
                        {
                            return;
                        }
                    }

                    returnerrorlist.Add(randompair);

                    FrameFromNetworkHeader tmpheader = new FrameFromNetworkHeader(mainform);

                    if (tmpheader.WriteFrame(argbuf) == 0)
                    {
                        FrameFromNetworkManagement_RelayUnavailable_FromNetwork relayunavailable = new FrameFromNetworkManagement_RelayUnavailable_FromNetwork(mainform, tmpheader);
                        relayunavailable.Run();
                    }

                    return;
                }

                //ヘッダ受信は送信中でこれを書いている可能性は?
                if (mainform.GetFrameFromTransceiverManagement().GetHeaderActive() == true)
                {
                    // The transceiver side has its own header active, so the network header is not
                    // taken. It is answered once per byte 12–13 pair through
                    // FrameFromNetworkManagement_RelayUnavailable_ToNetwork.
                    byte[] randompair = new byte[2];
                    Array.Copy(argbuf, 12, randompair, 0, 2);

                    //すでに送っているバッファか?
                    for (int i1 = 0; i1 < returnerrorlist.Count; i1++)
                    {
                        if (randompair.SequenceEqual(returnerrorlist.ElementAt(i1)) == true)
                        {
                            return;
                        }
                    }

                    returnerrorlist.Add(randompair);

                    FrameFromNetworkHeader tmpheader = new FrameFromNetworkHeader(mainform);

                    if (tmpheader.WriteFrame(argbuf) == 0)
                    {
                        FrameFromNetworkManagement_RelayUnavailable_ToNetwork relayunavailable = new FrameFromNetworkManagement_RelayUnavailable_ToNetwork(mainform, tmpheader);
                        relayunavailable.Run();
                    }

                    return;
                }
                else
                {
                    //ヘッダ受信は送信中?
                    if (sendactive == true)
                    {
                        // During relaying, a header that passes header.CheckRandom is ignored
                        // silently, and any other header gets the once-per-pair reply.
                        if (header.CheckRandom(argbuf[12], argbuf[13]) == true)
                        {
                            return;
                        }

                        byte[] randompair = new byte[2];
                        Array.Copy(argbuf, 12, randompair, 0, 2);

                        //すでに送っているバッファか?
                        for (int i1 = 0; i1 < returnerrorlist.Count; i1++)
                        {
                            if (randompair.SequenceEqual(returnerrorlist.ElementAt(i1)) == true)
                            {
                                return;
                            }
                        }

                        returnerrorlist.Add(randompair);

                        FrameFromNetworkHeader tmpheader = new FrameFromNetworkHeader(mainform);

                        if (tmpheader.WriteFrame(argbuf) == 0)
                        {
                            FrameFromNetworkManagement_RelayUnavailable_ToNetwork relayunavailable = new FrameFromNetworkManagement_RelayUnavailable_ToNetwork(mainform, tmpheader);
                            relayunavailable.Run();
                        }

                        return;
                    }
                    else
                    {
                        //呼び出し用のヘッダを送出?
                        if (headeractive == true)
                        {
                            // 10000000 ticks is 1 s. A collecting call with no send for longer
                            // than that is ended, and the new header falls through to be accepted;
                            // within that second the header is handled as in the relaying case.
                            if (DateTime.Now.Ticks - lastsenddata > 10000000)
                            {
                                EndSendStatus();
                            }
                            else
                            {
                                if (header.CheckRandom(argbuf[12], argbuf[13]) == true)
                                {
                                    return;
                                }

                                byte[] randompair = new byte[2];
                                Array.Copy(argbuf, 12, randompair, 0, 2);

                                //すでに送っているバッファか?
                                for (int i1 = 0; i1 < returnerrorlist.Count; i1++)
                                {
                                    if (randompair.SequenceEqual(returnerrorlist.ElementAt(i1)) == true)
                                    {
                                        return;
                                    }
                                }

                                returnerrorlist.Add(randompair);

                                FrameFromNetworkHeader tmpheader = new FrameFromNetworkHeader(mainform);

                                if (tmpheader.WriteFrame(argbuf) == 0)
                                {
                                    FrameFromNetworkManagement_RelayUnavailable_ToNetwork relayunavailable = new FrameFromNetworkManagement_RelayUnavailable_ToNetwork(mainform, tmpheader);
                                    relayunavailable.Run();
                                }

                                return;
                            }
                        }
                    }


                    // Reached only when no call is collecting or relaying. The current header's
                    // pair is still ignored, and any other new header is refused with the
                    // once-per-pair reply.
                    if (returnerrorlock == true)
                    {
                        if (header.CheckRandom(argbuf[12], argbuf[13]) == true)
                        {
                            return;
                        }

                        byte[] randompair = new byte[2];
                        Array.Copy(argbuf, 12, randompair, 0, 2);

                        //すでに送っているバッファか?
                        for (int i1 = 0; i1 < returnerrorlist.Count; i1++)
                        {
                            if (randompair.SequenceEqual(returnerrorlist.ElementAt(i1)) == true)
                            {
                                return;
                            }
                        }

                        returnerrorlist.Add(randompair);

                        FrameFromNetworkHeader tmpheader = new FrameFromNetworkHeader(mainform);

                        if (tmpheader.WriteFrame(argbuf) == 0)
                        {
                            FrameFromNetworkManagement_RelayUnavailable_ToNetwork relayunavailable = new FrameFromNetworkManagement_RelayUnavailable_ToNetwork(mainform, tmpheader);
                            relayunavailable.Run();
                        }

                        return;
                    }

                    // WriteFrame returning 0 means the header was accepted and now replaces the
                    // current one. ReceivedCheck then drops gateway entries reached at another
                    // address, and FormatSendStatus starts collecting data.
                    if (header.WriteFrame(argbuf) == 0)
                    {
                        //ヘッダ更新

                        mainform.GetGateWayDataManagement().ReceivedCheck(header,argnt);

                        FormatSendStatus();
                    }

                    return;
                }
            }

            // Data frame, accepted only while a call is collecting and only when bytes 12–13 pass
            // header.CheckRandom against the current header.
            if (argbuf.Length == 27)
            {
                //GATEWAY
                if (headeractive == false)
                {
                    return;
                }
                if (header.CheckRandom(argbuf[12], argbuf[13]) == false)
                {
                    return;
                }

                // The slot index is the low five bits of byte 14 (0..31); values above 20 would
                // fall outside the 21-slot ring.
                int seq = argbuf[14] & 0x1F;
                if (seq < 0)
                {
                    return;
                }
                if (seq > 20)
                {
                    return;
                }

                lock (lock_dataqueue)
                {
                    // Relaying starts once 10 frames are queued, or sooner when the top three bits
                    // of byte 14 equal 0x40.
                    dataqueue.Enqueue(argbuf);

                    if (sendactive == false)
                    {
                        if ((dataqueue.Count >= 10) || ((argbuf[14] & 0xE0) == 0x40))
                        {
                            sendactive = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Works like RecvFrame but without relay-unavailable replies or gateway checks. A header
        /// is ignored while relaying, and also while collecting unless 1 s has passed since the
        /// last send; a data frame is copied before it is queued.
        /// </summary>
        public void RecvErrorMsg(byte[] argbuf)
        {
            lastrecv = DateTime.Now.Ticks;

            if (argbuf.Length == 56)
            {
                if (sendactive == true)
                {
                    return;
                }

                if (headeractive == true)
                {
                    if (DateTime.Now.Ticks - lastsenddata > 10000000)
                    {
                        EndSendStatus();
                    }
                    else
                    {
                        return;
                    }
                }

                if (header.WriteFrame(argbuf) == 0)
                {
                    FormatSendStatus();
                }
                return;
            }

            if (argbuf.Length == 27)
            {
                //GATEWAY
                if (headeractive == false)
                {
                    return;
                }
                if (header.CheckRandom(argbuf[12], argbuf[13]) == false)
                {
                    return;
                }

                int seq = argbuf[14] & 0x1F;
                if (seq < 0)
                {
                    return;
                }
                if (seq > 20)
                {
                    return;
                }
                // Copies the first 27 bytes so the queued frame does not share the caller's array.
                byte[] tmpbyte = new byte[27];
                Array.Copy(argbuf, 0, tmpbyte, 0, 27);
                lock (lock_dataqueue)
                {
                    dataqueue.Enqueue(tmpbyte);

                    if (sendactive == false)
                    {
                        if ((dataqueue.Count >= 10) || ((argbuf[14] & 0xE0) == 0x40))
                        {
                            sendactive = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns false without sending when the form is inactive, the transceiver side is
        /// receiving, or no transceiver is connected. lastsenddata advances only on a real send and
        /// when a call begins, and both timeouts rely on that.
        /// </summary>
        public bool SendToTransceiver(byte[] argwritebytes)
        {
            if (mainform.GetActive() == false)
            {
                return false;
            }

            if (mainform.GetFrameFromTransceiverManagement().GetHeaderActive() == true)
            {
                return false;
            }

            if (mainform.GetConnectTransceiver() == null)
            {
                return false;
            }

            mainform.GetConnectTransceiver().SendMessage(argwritebytes);

            lastsenddata = DateTime.Now.Ticks;

            return true;
        }
        /// <summary>
        /// Can run several times for one call; each run clears both flags and overwrites
        /// lastsendcallsign and lastsendend.
        /// </summary>
        void EndSendStatus()
        {
            headeractive = false;
            sendactive = false;
            lastsendcallsign = header.GetMy();
            lastsendend = DateTime.Now.Ticks;
        }

        /// <summary>
        /// Starts collecting a new call. Queued frames and unread marks from any previous call are
        /// discarded under lock_dataqueue so they cannot be relayed, and the answered-pair list is
        /// emptied.
        /// </summary>
        void FormatSendStatus()
        {
            headeractive = true;
            sendactive = false;
            // The new call's idle time is counted from now, not from the previous call's sends.
            lastsenddata = DateTime.Now.Ticks;
            lock (lock_dataqueue)
            {
                dataqueue.Clear();

                for (int i1 = 0; i1 < 21; i1++)
                {
                    data[i1].ResetUnread();
                }
            }

            returnerrorlist.Clear();

        }
        public long GetLastRecv()
        {
            return lastrecv;
        }
        public byte[] GetLastSendCallSign()
        {
            return lastsendcallsign;
        }
        public long GetLastSendEnd()
        {
            return lastsendend;
        }
        public bool GetHeaderActive()
        {
            return headeractive;
        }
        /// <summary>
        /// Read only when the next header arrives; a call already collecting or relaying continues.
        /// </summary>
        public void SetReturnErrorLock(bool argbool)
        {
            returnerrorlock = argbool;
        }

    }
}
