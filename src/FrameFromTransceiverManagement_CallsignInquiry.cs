/*
 * Checks and resolves the destination of a transmission that started at the transceiver before it
 * is allowed to reach the network. If any step fails, the code reports an error back toward the
 * transceiver. The background task registers the MY1 callsign with the server and, for the
 * gateway-type adapter, registers the gateway when required. It then resolves the target address,
 * either by repeater for area CQ or by UR callsign. The three waiting methods share one pattern: a
 * key of two random bytes, one request on the first pass, a 10 ms poll, a 5 s limit, and deletion
 * of the key on every exit. `header.GetHeaderActive` is rechecked between steps.
 */
using System;
using System.Threading.Tasks;

namespace DSTARAP
{
    /// <summary>
    /// The `management` object supplies the "still transmitting" state and ends the send status on
    /// errors. `mainform` holds the shared gateway-registration flag that both registration methods
    /// read.
    /// </summary>
    class FrameFromTransceiverManagement_CallsignInquiry
    {

        #region 変数
        // メインフォーム
        private MainForm mainform;

        // 無線送信管理クラス
        private FrameFromTransceiverManagement management;

        // D-STARヘッダデータクラス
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
        /// <param name="argmanagement">無線送信管理クラス</param>
        /// <param name="argheader">D-STARヘッダデータ</param>
        public FrameFromTransceiverManagement_CallsignInquiry(MainForm argmainform, FrameFromTransceiverManagement argmanagement, FrameFromTransceiverHeader argheader)
        {
            // 引数格納
            mainform = argmainform;
            // The management object is what `GetHeaderActive` and `EndSendStatus` are called on
            // throughout.
            management = argmanagement;
            // The header provides MY1, UR, RPT1, the area-CQ flag and the random and check bytes.
            // On success it also receives the resolved address.
            header = argheader;
        }


        /// <summary>
        /// 開始
        /// </summary>
        public void Run()
        {
            // Order of steps: invalid callsign check, clear the gateway flag, register the
            // terminal, check that the header is still active, register the gateway and
            // re-register the terminal if the flag was set meanwhile, check again, then resolve
            // the address. Success produces no further action here beyond `header.SetAddress`.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {

                // 不正なコールサインだったら即エラー
                if (header.GetInvalidCS())
                {
                    // ステータス表示
                    mainform.SetStatusLabelText(header.GetInfoString());

                    // エラーデータ送信(ロック)
                    mainform.GetFrameFromNetworkManagement().SetReturnErrorLock(true);

                    // 送信状態解除
                    management.EndSendStatus();

                    // エラーデータ送信
                    ReturnError();

                    // エラーデータ送信(ロック解除)
                    mainform.GetFrameFromNetworkManagement().SetReturnErrorLock(false);

                    // 終了
                    return;
                }

                // ゲートウェイ接続確認要求解除
                mainform.SetGWRegistNeed(false);

                // 無線端末登録
                if (RegistTerminal() == false)
                {
                    // ゲートウェイ型DVアダプタの場合
                    if (mainform.GetGWType() == 1)
                    {
                        // ゲートウェイを再登録する必要がないなら
                        if (mainform.GetGWRegistNeed() == false)
                        {
                            // ステータス表示
                            mainform.SetStatusLabelText(header.GetInfoString());
                            // The gateway-type adapter (type 1) reaches this error path only if
                            // the registration failed while the flag stayed false. If
                            // `RegistTerminal` failed because the flag became true, the code falls
                            // through to `RegistGW` instead.
                            mainform.GetFrameFromNetworkManagement().SetReturnErrorLock(true);

                            // 送信状態解除
                            management.EndSendStatus();

                            // エラーデータ送信
                            ReturnError();

                            // エラーデータ送信(ロック解除)
                            mainform.GetFrameFromNetworkManagement().SetReturnErrorLock(false);

                            // 終了
                            return;
                        }
                    }
                    else
                    {
                        // ステータス表示
                        mainform.SetStatusLabelText(header.GetInfoString());
                        // For any adapter type other than 1, every failed terminal registration
                        // ends here. In each error path, the error lock is set before
                        // `EndSendStatus` and `ReturnError` and is cleared after them.
                        mainform.GetFrameFromNetworkManagement().SetReturnErrorLock(true);

                        // 送信状態解除
                        management.EndSendStatus();

                        // エラーデータ送信
                        ReturnError();

                        // エラーデータ送信(ロック解除)
                        mainform.GetFrameFromNetworkManagement().SetReturnErrorLock(false);

                        // 終了
                        return;
                    }
                }

                // 再開できるか確認
                if (management.GetHeaderActive() == false)
                {
                    // エラーデータ送信(ロック)
                    mainform.GetFrameFromNetworkManagement().SetReturnErrorLock(true);

                    // エラーデータ送信
                    ReturnError();

                    // エラーデータ送信(ロック解除)
                    mainform.GetFrameFromNetworkManagement().SetReturnErrorLock(false);

                    // 終了
                    return;
                }

                // ゲートウェイ登録が必要なら実行する
                if (mainform.GetGWRegistNeed() == true)
                {

                    // ゲートウェイ登録確認
                    if (RegistGW() == false)
                    {

                        // ステータス表示
                        mainform.SetStatusLabelText(header.GetInfoString());
                        // Reaching this branch requires the flag to have been set while
                        // `RegistTerminal` was waiting. If `RegistGW` fails, the full error path
                        // runs, including the status update and `EndSendStatus`.
                        mainform.GetFrameFromNetworkManagement().SetReturnErrorLock(true);

                        // 送信状態解除
                        management.EndSendStatus();

                        // エラーデータ送信
                        ReturnError();

                        // エラーデータ送信(ロック解除)
                        mainform.GetFrameFromNetworkManagement().SetReturnErrorLock(false);

                        // 終了
                        return;
                    }

                    // ゲートウェイ接続確認要求解除
                    mainform.SetGWRegistNeed(false);

                    // 無線端末登録
                    if (RegistTerminal() == false)
                    {
                        // ステータス表示
                        mainform.SetStatusLabelText(header.GetInfoString());
                        // The terminal is registered a second time after the gateway registration.
                        // A failure now is final, because the flag was just cleared and is not
                        // rechecked.
                        mainform.GetFrameFromNetworkManagement().SetReturnErrorLock(true);

                        // 送信状態解除
                        management.EndSendStatus();

                        // エラーデータ送信
                        ReturnError();

                        // エラーデータ送信(ロック解除)
                        mainform.GetFrameFromNetworkManagement().SetReturnErrorLock(false);

                        // 終了
                        return;
                    }
                }

                // 再開できるか確認
                if (management.GetHeaderActive() == false)
                {
                    // エラーデータ送信(ロック)
                    mainform.GetFrameFromNetworkManagement().SetReturnErrorLock(true);

                    // エラーデータ送信
                    ReturnError();

                    // エラーデータ送信(ロック解除)
                    mainform.GetFrameFromNetworkManagement().SetReturnErrorLock(false);

                    // 終了
                    return;
                }

                // ゲートウェイ地址問い合わせ
                if (InquiryGWData() == false)
                {
                    // ステータス表示
                    mainform.SetStatusLabelText(header.GetInfoString());
                    // Address resolution is the last step. Its failure produces the same full
                    // error path as the registration failures.
                    mainform.GetFrameFromNetworkManagement().SetReturnErrorLock(true);

                    // 送信状態解除
                    management.EndSendStatus();

                    // エラーデータ送信
                    ReturnError();

                    // エラーデータ送信(ロック解除)
                    mainform.GetFrameFromNetworkManagement().SetReturnErrorLock(false);

                    // 終了
                    return;
                }

            }, System.Threading.CancellationToken.None);
        }


        /// <summary>
        /// 無線端末登録
        /// </summary>
        /// <returns>登録：True、未登録：False</returns>
        private Boolean RegistTerminal()
        {
            // ステータス表示
            mainform.SetStatusLabelText(header.GetInfoString());

            // 現在時刻を取得
            long recvstart;
            // Each waiting method measures its own 5-second window from its own start. Run's steps
            // can therefore together take more than 5 s.
            recvstart = System.DateTime.Now.Ticks;

            // 現在時刻
            long nowtime = 0;

            // ランダム変数作成
            Random r = new Random();

            // 検索用
            byte random1 = (byte)r.Next(255);
            // `Next(255)` gives keys 0–254. A new Random per call produces a separate key pair for
            // each step's inquiry.
            byte random2 = (byte)r.Next(255);

            // 無限ループ
            while (true)
            {

                // 再開できるか確認
                if (management.GetHeaderActive() == false)
                {
                    // If the header is no longer active, registration fails before anything else
                    // is checked. This is also how the loop ends when transmission stops.
                    mainform.GetServerInquiryManagement().Delete(random1, random2);
                    return false;
                }

                // 登録されていたら終了
                if (mainform.GetTransceiverCallsignManagement().Check(header.GetMy1()) == true)
                {
                    // Success is detected through the transceiver callsign list, not through the
                    // inquiry result. A callsign that is already registered returns true on the
                    // first pass without sending a request.
                    mainform.GetServerInquiryManagement().Delete(random1, random2);
                    return true;
                }

                // ゲートウェイ接続待ちをしていたら終了
                if (mainform.GetGWRegistNeed() == true)
                {
                    // Returning false here is not an error for the gateway-type adapter: `Run`
                    // sees the flag set and goes on to `RegistGW`.
                    mainform.GetServerInquiryManagement().Delete(random1, random2);
                    return false;
                }

                // 強制解除要求が来ていたら終了
                if (mainform.GetServerInquiryManagement().GetResult(random1, random2) == 2)
                {
                    // A result of 2 for this key ends the wait as a failure.
                    mainform.GetServerInquiryManagement().Delete(random1, random2);
                    return false;
                }

                // 要求送信
                if (nowtime == 0)
                {
                    // `nowtime` is still 0 only on the first pass, so exactly one registration
                    // request goes out. A failed send returns false immediately.
                    if (mainform.GetServerInquiryManagement().SendToDSTARMSRegist(header.GetMy1(), random1, random2) == false)
                    {
                        mainform.GetServerInquiryManagement().Delete(random1, random2);
                        return false;
                    }
                }

                // 検知時間更新
                nowtime = System.DateTime.Now.Ticks;

                // 5秒経ってたら終了
                if ((nowtime - recvstart) >= 50000000)
                {
                    // 50,000,000 ticks is 5 s. Result 3 is written for the key, then the entry is
                    // deleted.
                    mainform.GetServerInquiryManagement().SetResult(random1, random2, 3);
                    mainform.GetServerInquiryManagement().Delete(random1, random2);
                    return false;
                }

                // 待機
                try
                {
                    // A 10 ms poll gives about 500 checks within the 5 s window. An interrupted
                    // sleep counts as failure.
                    System.Threading.Thread.Sleep(10);
                }
                catch (Exception)
                {
                    // The key is deleted on this exit too, so no path leaves an inquiry entry
                    // behind.
                    mainform.GetServerInquiryManagement().Delete(random1, random2);
                    return false;
                }

            }
        }



        /// <summary>
        /// ゲートウェイ端末登録
        /// </summary>
        /// <returns>登録：True、未登録：False</returns>
        private Boolean RegistGW()
        {
            // ステータス表示
            mainform.SetStatusLabelText(header.GetInfoString());

            // 現在時刻を取得
            long recvstart;
            // The window is measured from the start of `RegistGW`, independently of
            // `RegistTerminal`.
            recvstart = System.DateTime.Now.Ticks;

            // 現在時刻
            long nowtime = 0;

            // ランダム変数作成
            Random r = new Random();

            // 検索用
            byte random1 = (byte)r.Next(255);
            // A separate key pair is used, distinct from the one used for terminal registration.
            byte random2 = (byte)r.Next(255);

            // 無限ループ
            while (true)
            {

                // 再開できるか確認
                if (management.GetHeaderActive() == false)
                {
                    // Loss of the active header takes priority over every other exit.
                    mainform.GetServerInquiryManagement().Delete(random1, random2);
                    return false;
                }

                // ゲートウェイ接続確認要求が消えていたら終了
                if (mainform.GetGWRegistNeed() == false)
                {
                    // Success means the shared flag has been cleared elsewhere. This method never
                    // clears the flag itself; `Run` clears it after a true result.
                    mainform.GetServerInquiryManagement().Delete(random1, random2);
                    return true;
                }

                // 強制解除要求が来ていたら終了
                if (mainform.GetServerInquiryManagement().GetResult(random1, random2) == 2)
                {
                    // A result of 2 for this key means failure.
                    mainform.GetServerInquiryManagement().Delete(random1, random2);
                    return false;
                }

                // 要求送信
                if (nowtime == 0)
                {
                    // The gateway registration request carries only the key, and it is sent once
                    // on the first pass.
                    if (mainform.GetServerInquiryManagement().SendToDSTARGWRegist(random1, random2) == false)
                    {
                        mainform.GetServerInquiryManagement().Delete(random1, random2);
                        return false;
                    }
                }

                // 検知時間更新
                nowtime = System.DateTime.Now.Ticks;

                // 5秒経ってたら終了
                if ((nowtime - recvstart) >= 50000000)
                {
                    // After 5 s, the result is set to 3 and the entry is deleted.
                    mainform.GetServerInquiryManagement().SetResult(random1, random2, 3);
                    mainform.GetServerInquiryManagement().Delete(random1, random2);
                    return false;
                }

                // 待機
                try
                {
                    // An interrupted sleep is treated as failure.
                    System.Threading.Thread.Sleep(10);
                }
                catch (Exception)
                {
                    mainform.GetServerInquiryManagement().Delete(random1, random2);
                    return false;
                }

            }
        }


        /// <summary>
        /// ゲートウェイ機の地址を調べる
        /// </summary>
        /// <returns>取得できた場合はTrue、取得できなかった場合はFalse</returns>
        private Boolean InquiryGWData()
        {

            // 現在時刻を取得
            long recvstart;
            // The 5-second window starts when the lookup starts.
            recvstart = System.DateTime.Now.Ticks;

            // 現在時刻
            long nowtime = 0;

            // ランダム変数作成
            Random r = new Random();

            // 検索用
            byte random1 = (byte)r.Next(255);
            // A fresh key pair is used, which the manager uses to match the reply to this lookup.
            byte random2 = (byte)r.Next(255);

            // 無線データ格納するための変数
            NetworkTarget ipep;

            // 無限ループ
            while (true)
            {

                // 再開できるか確認
                if (management.GetHeaderActive() == false)
                {
                    // Checked before the lookup on every pass, so a stopped transmission ends
                    // resolution even if an address is already cached.
                    mainform.GetServerInquiryManagement().Delete(random1, random2);
                    return false;
                }

                // ルートを取得する
                if (header.GetAreaCQ() == true)
                {
                    // For area CQ, the address is looked up by RPT1 through the CQ variant of the
                    // lookup.
                    ipep = mainform.GetGateWayDataManagement().GetAddressCQ(header.GetRpt1());
                }
                else
                {
                    // Otherwise the address is looked up by the UR callsign.
                    ipep = mainform.GetGateWayDataManagement().GetAddress(header.GetUr());
                }
                // 取得できた場合は終了
                if (ipep != null)
                {
                    // The resolved target is stored on the header, and this is the only output of
                    // a successful run.
                    header.SetAddress(ipep);
                    mainform.GetServerInquiryManagement().Delete(random1, random2);
                    return true;
                }

                // 強制解除要求が来ていたら終了
                if (mainform.GetServerInquiryManagement().GetResult(random1, random2) == 2)
                {
                    // A result of 2 ends the lookup as a failure.
                    mainform.GetServerInquiryManagement().Delete(random1, random2);
                    return false;
                }

                // 要求送信
                if (nowtime == 0)
                {
                    // Only one inquiry is sent: RPT1 with the CQ flag set to true, or UR with it
                    // set to false, matching the lookup key used above.
                    if (header.GetAreaCQ() == true)
                    {
                        // CQだったら
                        if (mainform.GetServerInquiryManagement().SendToDSTARCallSignInquiry(header.GetRpt1(), true, random1, random2) == false)
                        {
                            mainform.GetServerInquiryManagement().Delete(random1, random2);
                            return false;
                        }
                    }
                    else
                    {
                        // CQじゃなかったら
                        if (mainform.GetServerInquiryManagement().SendToDSTARCallSignInquiry(header.GetUr(), false, random1, random2) == false)
                        {
                            mainform.GetServerInquiryManagement().Delete(random1, random2);
                            return false;
                        }
                    }
                }

                // 検知時間更新
                nowtime = System.DateTime.Now.Ticks;

                // 5秒経ってたら終了
                if ((nowtime - recvstart) >= 50000000)
                {
                    // 50,000,000 ticks is 5 s. Result 3 is recorded before the key is deleted.
                    mainform.GetServerInquiryManagement().SetResult(random1, random2, 3);
                    mainform.GetServerInquiryManagement().Delete(random1, random2);
                    return false;
                }


                // 待機
                try
                {
                    // The cache is rechecked every 10 ms until the reply fills it or the window
                    // ends.
                    System.Threading.Thread.Sleep(10);
                }
                catch (Exception)
                {
                    mainform.GetServerInquiryManagement().Delete(random1, random2);
                    return false;
                }
            }
        }


        /// <summary>
        /// エラーを返す
        /// </summary>
        private void ReturnError()
        {

            // The caller holds the error lock for this whole wait. If the transceiver keeps
            // sending packets within 0.1 s of each other, the loop keeps polling until the
            // application becomes inactive, and then nothing is sent.
            while (mainform.GetActive())
            {

                // 受信後0.1秒無音声又はデータだったら応答なしと判断
                if ((System.DateTime.Now.Ticks - mainform.GetConnectTransceiver().GetLastPacketRecv()) >= 1000000)
                {
                    // 相手が送信確定でないか確認する
                    try
                    {
                        // After 0.1 s of silence (1,000,000 ticks) it waits a further 500 ms.
                        // Unlike the network-side check, it does not look at the header state
                        // before sending.
                        System.Threading.Thread.Sleep(500);
                    }
                    catch (Exception)
                    {
                    }

                    // 送信用ロック
                    lock (mainform.GetConnectTransceiver().GetLockSendNotice())
                    {
                        // エラーフレーム作成(ヘッダ)
                        frame_header[0] = 0x44;
                        // The prefix bytes are shared with the data frames except at index 4.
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
                        // The two random bytes from the transceiver header go into 12–13 of every
                        // frame in the sequence.
                        frame_header[12] = header.GetRandom1();
                        frame_header[13] = header.GetRandom2();
                        frame_header[14] = 0x80;
                        frame_header[15] = 0x01;
                        frame_header[16] = 0x00;
                        frame_header[17] = 0x00;
                        // The repeater fields take 8 and 7 bytes of the station's own callsign.
                        // The destination field at 34 takes MY1.
                        Array.Copy(mainform.GetMyCallSign(), 0, frame_header, 18, 8);
                        Array.Copy(mainform.GetMyCallSign(), 0, frame_header, 26, 7);
                        frame_header[33] = 0x47;
                        Array.Copy(header.GetMy1(), 0, frame_header, 34, 8);
                        // Seven bytes are copied here (42–48), leaving 49 for the next line. The
                        // no-reply class copies eight bytes at this point instead.
                        Array.Copy(mainform.GetMyCallSign(), 0, frame_header, 42, 7);
                        frame_header[49] = 0x47;
                        frame_header[50] = 0x20;
                        frame_header[51] = 0x20;
                        frame_header[52] = 0x20;
                        frame_header[53] = 0x20;
                        // The check bytes come unchanged from the transceiver header.
                        Array.Copy(header.GetPfcs(), 0, frame_header, 54, 2);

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

                        // The header goes first, then the counted frames. All ten calls happen
                        // inside the send-notice lock.
                        mainform.GetFrameFromNetworkManagement().RecvErrorMsg(frame_header);
                        for (int loop1 = 0; loop1 < 7; loop1++)
                        {
                            // Index 14 counts 0 through 6 in the reused buffer.
                            frame_data[14] = (byte)loop1;
                            mainform.GetFrameFromNetworkManagement().RecvErrorMsg(frame_data);
                        }

                        // FRAME7
                        frame_data[14] = 0x07;
                        // The eighth frame differs only at 14 and 24–26, and bytes 15–23 are
                        // rewritten with the same values.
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

                        // FRAME72
                        frame_data[14] = 0x48;
                        // The closing frame uses index value 0x48 and its own payload.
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

                        // This is the last of the ten frames, and the lock is released after this
                        // call.
                        mainform.GetFrameFromNetworkManagement().RecvErrorMsg(frame_data);
                    }

                    // The sequence is sent at most once per call.
                    break;

                }


                // 待機
                try
                {
                    // While the transceiver is still active, this 10 ms poll continues, and an
                    // interrupted sleep is ignored.
                    System.Threading.Thread.Sleep(10);
                }
                catch (Exception)
                {

                }
            }
        }

    }
}
