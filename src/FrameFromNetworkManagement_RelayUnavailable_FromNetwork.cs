/*
 * Detects a stream that came from the network and then went quiet at the transceiver side, and
 * answers it with an error sequence. `Run` polls the transceiver's last-packet time every 10 ms.
 * After 0.1 s of silence it waits another 500 ms, and it sends the error only if the transceiver
 * has not begun a transmission by then. `ReturnError` replays the original network header via
 * `GetRaw` and follows it with nine fixed data frames under the send lock. At most one error
 * sequence is sent per `Run`.
 */
using System;
using System.Threading.Tasks;

namespace DSTARAP
{
    class FrameFromNetworkManagement_RelayUnavailable_FromNetwork
    {

        #region 変数
        // メインフォーム
        private MainForm mainform;

        // D-STARヘッダデータ
        private FrameFromNetworkHeader header;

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
        public FrameFromNetworkManagement_RelayUnavailable_FromNetwork(MainForm argmainform, FrameFromNetworkHeader argheader)
        {
            // 引数格納
            mainform = argmainform;
            // Keeps the network header whose random bytes and raw bytes identify the stream in the
            // error frames.
            header = argheader;
        }


        /// <summary>
        /// 開始
        /// </summary>
        public void Run()
        {
            // The task ends in one of three ways: the application goes inactive, the transceiver
            // starts sending, or one error sequence has been sent.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {

                // 無限ループ
                while (mainform.GetActive())
                {

                    // 受信後0.1秒無音声又はデータだったら応答なしと判断
                    if ((System.DateTime.Now.Ticks - mainform.GetConnectTransceiver().GetLastPacketRecv()) >= 1000000)
                    {
                        // 相手が送信確定でないか確認する
                        try
                        {
                            // Example: the last packet arrived at T, the check fires at about
                            // T+0.1 s, and the decision is made at about T+0.6 s. An interrupted
                            // sleep is ignored, so the decision can come earlier.
                            System.Threading.Thread.Sleep(500);
                        }
                        catch (Exception)
                        {
                        }

                        // 送信中だったら終了
                        if (mainform.GetFrameFromTransceiverManagement().GetHeaderActive())
                        {
                            // If the transceiver management reports an active header, the silence
                            // is treated as a handover to sending. The task ends without an error.
                            return;
                        }

                        // エラー表示
                        ReturnError();

                        // `break` rather than looping again stops the sequence from being sent
                        // more than once.
                        break;

                    }


                    // 待機
                    try
                    {
                        // An interrupted sleep is swallowed, and polling continues.
                        System.Threading.Thread.Sleep(10);
                    }
                    catch (Exception)
                    {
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

                // エラーフレーム作成(ビットレート要求応答)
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

                // Unlike the transceiver-side classes, the header handed on is the network
                // header's raw bytes, not a rebuilt frame. The data frames still take bytes 12–13
                // from that same header.
                mainform.GetFrameFromNetworkManagement().RecvErrorMsg(header.GetRaw());
                for (int loops = 0; loops < 7; loops++)
                {
                    // Index 14 runs 0 through 6 on the same reused buffer, and each value is
                    // passed before the next overwrite.
                    frame_data[14] = (byte)loops;
                    mainform.GetFrameFromNetworkManagement().RecvErrorMsg(frame_data);
                }

                // エラーフレーム作成(ビットレート要求応答)
                // FRAME7
                frame_data[14] = 0x07;
                // The eighth frame repeats bytes 15–23 and differs from the first seven only at 14
                // and 24–26.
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

                // エラーフレーム作成(ビットレート要求応答)
                // FRAME72
                frame_data[14] = 0x48;
                // The final frame is marked by index value 0x48 and carries its own payload.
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

                // Ten calls in total reach `RecvErrorMsg` while the lock is held.
                mainform.GetFrameFromNetworkManagement().RecvErrorMsg(frame_data);
            }
        }
    }
}
