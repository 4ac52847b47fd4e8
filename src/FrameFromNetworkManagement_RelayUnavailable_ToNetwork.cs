/*
 * Resolves a route to the network station named in a header's MY field and then sends that station
 * a header frame built for it. The background task first looks in the gateway data. If there is no
 * entry, it sends one callsign inquiry keyed by two random bytes and polls every 50 ms for up to 5
 * s. On success it builds a 56-byte frame from the station's area and zone repeaters and
 * callsigns, and adds a CRC from `MakePFCS`. It then sends the frame five times to the resolved
 * target. Every early exit removes the inquiry entry first.
 */
using System;
using System.Threading.Tasks;

namespace DSTARAP
{
    /// <summary>
    /// Each instance carries one network header. All the work happens inside the task that `Run`
    /// starts.
    /// </summary>
    class FrameFromNetworkManagement_RelayUnavailable_ToNetwork
    {
        #region 変数
        // メインフォーム
        private MainForm mainform;

        // D-STARヘッダデータ
        private FrameFromNetworkHeader header;
        #endregion


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="argmainform">メインフォーム</param>
        /// <param name="argheader">D-STARヘッダデータ</param>
        public FrameFromNetworkManagement_RelayUnavailable_ToNetwork(MainForm argmainform, FrameFromNetworkHeader argheader)
        {
            // 引数格納
            mainform = argmainform;
            header = argheader;
        }


        /// <summary>
        /// 開始
        /// </summary>
        public void Run()
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {

                // 送信終了から5秒経ったら強制終了
                long recvstart;
                // The 5-second limit is measured from when the task starts, not from when the
                // inquiry is sent.
                recvstart = System.DateTime.Now.Ticks;

                // 現在時刻
                long nowtime = 0;

                // ランダム変数作成
                Random r = new Random();

                // 検索用
                byte random1 = (byte)r.Next(255);
                // `Next(255)` yields 0–254. The pair (random1, random2) is the key that the
                // inquiry manager uses for `GetResult`, `SetResult` and `Delete`.
                byte random2 = (byte)r.Next(255);

                // 無線データ格納するための変数
                NetworkTarget ipep;

                // 無限ループ
                while (true)
                {

                    // ルートを取得する
                    ipep = mainform.GetGateWayDataManagement().GetAddress(header.GetMy());

                    // 取得できた場合は終了
                    if (ipep != null)
                    {
                        // The route may already be cached on the first pass. In that case no
                        // inquiry is sent, and `Delete` is still called with the key.
                        mainform.GetServerInquiryManagement().Delete(random1, random2);
                        break;
                    }

                    // 強制解除要求が来ていたら終了
                    if (mainform.GetServerInquiryManagement().GetResult(random1, random2) == 2)
                    {
                        // A result of 2 for this key ends the task without sending a frame.
                        mainform.GetServerInquiryManagement().Delete(random1, random2);
                        return;
                    }

                    // 要求送信
                    if (nowtime == 0)
                    {
                        // `nowtime` is 0 only on the first pass, so the inquiry is sent exactly
                        // once. A failed send aborts immediately.
                        if (mainform.GetServerInquiryManagement().SendToDSTARCallSignInquiry(header.GetMy(), false, random1, random2) == false)
                        {
                            mainform.GetServerInquiryManagement().Delete(random1, random2);
                            return;
                        }
                    }

                    // 検知時間更新
                    nowtime = System.DateTime.Now.Ticks;

                    // 5秒経ってたら終了
                    if ((nowtime - recvstart) >= 50000000)
                    {
                        // 50,000,000 ticks is 5 s. The result 3 is recorded for the key before the
                        // entry is deleted, and no frame is sent.
                        mainform.GetServerInquiryManagement().SetResult(random1, random2, 3);
                        mainform.GetServerInquiryManagement().Delete(random1, random2);
                        return;
                    }

                    // 待機
                    try
                    {
                        // At 50 ms per poll the loop runs about 100 times within 5 s. An
                        // interrupted sleep aborts like a failure.
                        System.Threading.Thread.Sleep(50);
                    }
                    catch (Exception)
                    {
                        mainform.GetServerInquiryManagement().Delete(random1, random2);
                        return;
                    }
                }

                // エラーメッセージフレーム作成
                Byte[] frame = new Byte[56];
                frame[0] = 0x44;
                frame[1] = 0x53;
                frame[2] = 0x56;
                frame[3] = 0x54;
                frame[4] = 0x10;
                frame[5] = 0x00;
                frame[6] = 0x00;
                frame[7] = 0x00;
                frame[8] = 0x20;
                frame[9] = 0x01;
                frame[10] = 0x01;
                frame[11] = 0x00;
                // Bytes 12–13 use two fresh random values. They are not the inquiry key bytes.
                frame[12] = (byte)r.Next(255);
                frame[13] = (byte)r.Next(255);
                frame[14] = 0x80;
                frame[15] = 0x01;

                frame[16] = 0x00;
                frame[17] = 0x00;
                // The area and zone repeater fields come from the gateway data looked up for the
                // same MY callsign that supplied the route.
                Array.Copy(mainform.GetGateWayDataManagement().GetAreaRpt(header.GetMy()), 0, frame, 18, 8);
                Array.Copy(mainform.GetGateWayDataManagement().GetZoneRpt(header.GetMy()), 0, frame, 26, 7);
                frame[33] = 0x47;
                Array.Copy(header.GetMy(), 0, frame, 34, 8);
                Array.Copy(mainform.GetMyCallSign(), 0, frame, 42, 7);
                frame[49] = 0x20;
                frame[50] = 0x20;
                frame[51] = 0x20;
                frame[52] = 0x20;
                frame[53] = 0x20;

                // PFCS作成
                int pfcs = MakePFCS(frame);
                // The CRC is stored low byte first. For example, 0x1234 gives frame[54]=0x34 and
                // frame[55]=0x12.
                frame[54] = (byte)(pfcs & 0xff);
                frame[55] = (byte)((pfcs >> 8) & 0xff);

                // 送信
                for(int loop1 = 0; loop1 < 5; loop1++)
                {
                    // The same frame goes to the same target five times in a row.
                    mainform.GetDSTARNetwork().SendToGW(frame, ipep);
                }
                    

            }, System.Threading.CancellationToken.None);
        }


        /// <summary>
        /// PFCS作成
        /// </summary>
        /// <returns>PFCS</returns>
        private int MakePFCS(byte[] argbytes)
        {
            int i, j, x;
            int crc = 0xFFFF;
            byte mask;

            // This is a bit-reflected CRC-16: polynomial 0x8408 (0x1021 reversed), initial value
            // 0xFFFF, taken over bytes 15–53 with the least significant bit of each byte first.
            for (i = 15; i < 54; i++)
            {
                mask = 0x01;
                for (j = 0; j < 8; j++)
                {
                    x = 0;
                    if ((argbytes[i] & mask) != 0)
                    {
                        x = 1;
                    }
                    // Worked step from crc=0xFFFF: an input bit of 1 gives x=0, and crc shifts to
                    // 0x7FFF. A next input bit of 0 gives x=1, so crc becomes 0x7FFF>>1=0x3FFF,
                    // then 0x3FFF^0x8408=0xBBF7.
                    x = (crc ^ x) & 0x01;
                    crc >>= 1;

                    if (x != 0)
                    {
                        crc ^= 0x8408;
                    }

                    mask <<= 1;
                }
            }
            // The final inversion makes the returned value the complement of the register. Only
            // the low 16 bits matter to the caller.
            crc ^= 0xFFFF;

            return crc;
        }

    }
}
