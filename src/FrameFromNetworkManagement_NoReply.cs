/*
 * Watches one transmission from the transceiver for a reply arriving over the network and, when
 * the reply does not come in time, hands a fixed error sequence to the network-management object.
 * Construction records a start tick, `SendEnd` records when the transceiver stopped sending, and
 * `Run` polls on a background task until one of its exit conditions holds. The polling loop reads
 * `sendend`, which `SendEnd` writes from outside, and picks between two phases. `ReturnError`
 * builds a header frame and nine data frames under the transceiver send lock and passes them one
 * by one to `RecvErrorMsg`.
 */
using System;
using System.Threading.Tasks;

namespace DSTARAP
{
    /// <summary>
    /// Each instance serves a single transmission, because `classstart` is fixed at construction
    /// and `sendend` only moves from zero to one end time.
    /// </summary>
    class FrameFromNetworkManagement_NoReply
    {

        #region 変数
        // メインフォーム
        private MainForm mainform;

        // クラス起動時間
        private long classstart;

        // 転送終了時間
        private long sendend;

        // D-STARヘッダデータ
        private FrameFromTransceiverHeader header;

        // 転送用フレーム保存(ヘッダ)
        private Byte[] frame_header = new Byte[56];

        // 転送用フレーム保存(データ)
        private Byte[] frame_data = new Byte[27];

        #endregion


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="argmainform">メインフォーム</param>
        /// <param name="argheader">D-STARヘッダデータ</param>
        public FrameFromNetworkManagement_NoReply(MainForm argmainform, FrameFromTransceiverHeader argheader)
        {
            // 引数格納
            mainform = argmainform;
            // `classstart` is set here rather than in `Run`, so the first-phase window counts from
            // construction. `sendend` is zero until `SendEnd` is called, and the loop treats zero
            // as "still sending".
            header = argheader;

            // クラス起動時間を記録
            classstart = System.DateTime.Now.Ticks;

            // 転送終了時間を初期化
            sendend = 0;
        }

        /// <summary>
        /// 音声送信終了時刻を保存する
        /// </summary>
        public void SendEnd()
        {
            // 終了時刻を記録
            sendend = System.DateTime.Now.Ticks;
        }

        /// <summary>
        /// 開始
        /// </summary>
        public void Run()
        {
            // `Run` returns at once, and the loop runs on a task. The loop also ends when
            // `mainform.GetActive()` turns false, and then no error is sent.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {

                // 無限ループ
                while (mainform.GetActive())
                {
                    // In the first phase (`sendend` still 0) a reply or the elapsed-time limit
                    // ends the task quietly. In the second phase, silence ends it with an error.
                    if (sendend == 0)
                    {

                        // 相手からの返答がない状態で6.6秒経っていたら終了
                        if ((System.DateTime.Now.Ticks - classstart) >= 6600000000)
                        {
                            // Reaching the first-phase time limit ends the task without calling
                            // `ReturnError`.
                            return;
                        }

                        // 相手からの返答があれば終了
                        if (mainform.GetFrameFromNetworkManagement().GetLastRecv() >= classstart)
                        {
                            // `GetLastRecv` is compared directly with `DateTime.Now.Ticks` values,
                            // so it must use the same unit. Any reception stamped at or after
                            // construction counts as a reply.
                            return;
                        }

                    }
                    else
                    {

                        // 相手からの返答があれば終了
                        if (mainform.GetFrameFromNetworkManagement().GetLastRecv() >= sendend)
                        {
                            // The reply check comes before the 3-second check. A reply that lands
                            // just as the limit is reached therefore still prevents the error
                            // frames.
                            return;
                        }

                        // D-STAR無線機からの送信終了から3秒経っていたら終了
                        if ((System.DateTime.Now.Ticks - sendend) >= 30000000)
                        {
                            // 30,000,000 ticks at 10,000,000 ticks per second is 3 s. For example,
                            // if `SendEnd` ran at tick T and nothing was received by T+30,000,000,
                            // the error sequence is sent once and the task ends.
                            ReturnError();
                            return;
                        }

                    }


                    // 待機
                    try
                    {
                        // With a 100 ms poll, the reply and timeout checks can fire up to about
                        // 0.1 s late. If the sleep throws, the loop ends without sending an error.
                        System.Threading.Thread.Sleep(100);
                    }
                    catch (Exception)
                    {
                        break;
                    }

                }
            }, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// エラーを返す
        /// </summary>
        private void ReturnError()
        {

            // 送信用ロック
            lock (mainform.GetConnectTransceiver().GetLockSendNotice())
            {
                // ビットレート要求保存(ヘッダ)
                frame_header[0] = 0x44;
                // Bytes 0–11 are a fixed prefix that is shared with the data frames below except
                // at index 4. Bytes 12–13 copy the two random values from the transceiver header,
                // and every data frame repeats them, so all ten frames carry the same pair.
                frame_header[1] = 0x53;
                frame_header[2] = 0x56;
                frame_header[3] = 0x54;
                frame_header[4] = 0x10;
                frame_header[5] = 0x00;
                frame_header[6] = 0x00;
                frame_header[7] = 0x00;
                frame_header[8] = 0x20;
                frame_header[9] = 0x01;
                frame_header[10] = 0x01;
                frame_header[11] = 0x00;
                frame_header[12] = header.GetRandom1();
                frame_header[13] = header.GetRandom2();
                frame_header[14] = 0x80;
                frame_header[15] = 0x02;
                frame_header[16] = 0x00;
                frame_header[17] = 0x00;
                // Bytes 18–25 and 26–32 take the first 8 and 7 bytes of the station's own
                // callsign. Byte 34 onward takes the header's first MY field.
                Array.Copy(mainform.GetMyCallSign(), 0, frame_header, 18, 8);
                Array.Copy(mainform.GetMyCallSign(), 0, frame_header, 26, 7);
                frame_header[33] = 0x47;
                Array.Copy(header.GetMy1(), 0, frame_header, 34, 8);
                // This copy fills 42–49, and the next line overwrites 49. Reordering the two would
                // change byte 49.
                Array.Copy(mainform.GetMyCallSign(), 0, frame_header, 42, 8);
                frame_header[49] = 0x47;
                frame_header[50] = 0x20;
                frame_header[51] = 0x20;
                frame_header[52] = 0x20;
                frame_header[53] = 0x20;
                // The two check bytes are copied unchanged from the original header and are not
                // recomputed from the fields written above.
                Array.Copy(header.GetPfcs(), 0, frame_header, 54, 2);

                // ビットレート要求保存
                // FRAME0からFRAME7
                frame_data[0] = 0x44;
                frame_data[1] = 0x53;
                frame_data[2] = 0x56;
                frame_data[3] = 0x54;
                frame_data[4] = 0x20;
                frame_data[5] = 0x00;
                frame_data[6] = 0x00;
                frame_data[7] = 0x00;
                frame_data[8] = 0x20;
                frame_data[9] = 0x01;
                frame_data[10] = 0x01;
                frame_data[11] = 0x00;
                frame_data[12] = header.GetRandom1();
                frame_data[13] = header.GetRandom2();
                frame_data[14] = 0x00;
                frame_data[15] = 0x9e;
                frame_data[16] = 0x8d;
                frame_data[17] = 0x32;
                frame_data[18] = 0x88;
                frame_data[19] = 0x26;
                frame_data[20] = 0x1a;
                frame_data[21] = 0x3f;
                frame_data[22] = 0x61;
                frame_data[23] = 0xe8;
                frame_data[24] = 0x16;
                frame_data[25] = 0x29;
                frame_data[26] = 0xf5;

                // Holding the send-notice lock keeps these ten calls (one header, seven counted
                // frames, then two more) from interleaving with other senders that use the same
                // lock.
                mainform.GetFrameFromNetworkManagement().RecvErrorMsg(frame_header);
                for (int loop1 = 0; loop1 < 7; loop1++)
                {
                    // Only index 14 changes inside the loop, taking 0 through 6. The same
                    // `frame_data` array is rewritten between calls, so anything keeping it after
                    // `RecvErrorMsg` returns would see later contents.
                    frame_data[14] = (byte)loop1;
                    mainform.GetFrameFromNetworkManagement().RecvErrorMsg(frame_data);
                }

                // ビットレート要求保存
                // FRAME7
                frame_data[14] = 0x07;
                // Indexes 15–23 are rewritten with the values they already hold. Only 14 and 24–26
                // actually differ in this eighth frame.
                frame_data[15] = 0x9e;
                frame_data[16] = 0x8d;
                frame_data[17] = 0x32;
                frame_data[18] = 0x88;
                frame_data[19] = 0x26;
                frame_data[20] = 0x1a;
                frame_data[21] = 0x3f;
                frame_data[22] = 0x61;
                frame_data[23] = 0xe8;
                frame_data[24] = 0x55;
                frame_data[25] = 0x55;
                frame_data[26] = 0x55;

                mainform.GetFrameFromNetworkManagement().RecvErrorMsg(frame_data);

                // ビットレート要求保存
                // FRAME72
                frame_data[14] = 0x48;
                // The last frame uses index value 0x48 and its own payload. Its contents differ
                // only from 15 onward.
                frame_data[15] = 0x55;
                frame_data[16] = 0xc8;
                frame_data[17] = 0x7a;
                frame_data[18] = 0x55;
                frame_data[19] = 0x55;
                frame_data[20] = 0x55;
                frame_data[21] = 0x55;
                frame_data[22] = 0x55;
                frame_data[23] = 0x55;
                frame_data[24] = 0x55;
                frame_data[25] = 0x55;
                frame_data[26] = 0x55;

                // The lock is released after the final call, so the whole sequence reaches
                // `RecvErrorMsg` as one block.
                mainform.GetFrameFromNetworkManagement().RecvErrorMsg(frame_data);
            }
        }

    }
}
