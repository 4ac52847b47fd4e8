/*
 * Keeps a table of gateway entries learned from the network, together with the logs collected for
 * them. Each GateWayData holds copies of three 8-byte values (term, zonerpt, arearpt), the
 * sender's NetworkTarget, its creation tick and a list of log entries. GateWayDataManagement keeps
 * one list searched by term and a CQ list searched by arearpt, scanning in insertion order and
 * returning the first match, or null or eight spaces on a miss. TimeOutCheck drops entries five
 * minutes after creation, ForceSendLog drops all of them, and ReceivedCheck drops those a header
 * names from another address; the first two may upload logs over TCP before dropping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;


namespace DSTARAP
{
    /// <summary>
    /// The three values are copied into the entry's own arrays, so later changes to the caller's
    /// arrays do not reach it. time is set once in the constructor and never refreshed, so an
    /// entry's age counts from when it was added.
    /// </summary>
    public class GateWayData
    {
        byte[] term = new byte[8];
        byte[] zonerpt = new byte[8];
        byte[] arearpt = new byte[8];

        NetworkTarget address;

        long time;

        /// <summary>
        /// Log entries kept by reference in the order they were added; SendLog uploads and empties
        /// the list.
        /// </summary>
        List<byte[]> loglist = new List<byte[]>();

        public GateWayData(byte[] argterm, byte[] argzonerpt, byte[] argarearpt,NetworkTarget argaddress)
        {
            Array.Copy(argterm, 0, term, 0, 8);
            Array.Copy(argzonerpt, 0, zonerpt, 0, 8);
            Array.Copy(argarearpt, 0, arearpt, 0, 8);
            address = argaddress;
            time = DateTime.Now.Ticks;
        }

        public byte[] GetTerm()
        {
            return term;
        }

        public byte[] GetZoneRpt()
        {
            return zonerpt;
        }

        public byte[] GetAreaRpt()
        {
            return arearpt;
        }

        public NetworkTarget GetAddress()
        {
            return address;
        }

        public long GetTime()
        {
            return time;
        }

        public void AddLog(byte[] argbytes)
        {
            loglist.Add(argbytes);
        }

        /// <summary>
        /// Connects to argaddress on TCP port 30000 only when there is something to send. It writes
        /// every entry back to back in order, with 10 s read and write timeouts, then closes. The
        /// list is cleared whether or not the upload succeeded, so failed entries are not sent
        /// again.
        /// </summary>
        public void SendLog(string argaddress)
        {
            if (loglist.Count == 0)
            {
                return;
            }

            TcpClient tcpclient = null;
            try
            {
                tcpclient = new TcpClient(argaddress, 30000);

                NetworkStream networkstream = tcpclient.GetStream();
                networkstream.ReadTimeout = 10000;
                networkstream.WriteTimeout = 10000;

                for (int i1 = 0; i1 < loglist.Count; i1++)
                {
                    networkstream.Write(loglist[i1], 0, loglist[i1].Length);
                }

                networkstream.Close();
                tcpclient.Close();
            }
            catch (Exception)
            {
                // A failed write still releases the connection.
                if (tcpclient != null)
                {
                    tcpclient.Close();
                }
            }

            loglist.Clear();
        }

    }

    public class GateWayDataManagement
    {
        MainForm mainform;
        List<GateWayData> termgwdlist = new List<GateWayData>();
        List<GateWayData> cqgwdlist = new List<GateWayData>();

        /// <summary>
        /// Eight spaces, returned by the byte-array lookups on a miss; every miss returns this same
        /// array.
        /// </summary>
        byte[] rpterror = new byte[8] { 0x20,0x20,0x20,0x20,0x20,0x20,0x20,0x20};

        public GateWayDataManagement(MainForm argmainform)
        {
            mainform = argmainform;
        }

        /// <summary>
        /// Rejects any value that is not exactly 8 bytes, because GateWayData copies 8 bytes from
        /// each. There is no duplicate check, so a second entry for the same term sits behind the
        /// first, and lookups keep finding the first until it is removed.
        /// </summary>
        public bool Add(byte[] argterm, byte[] argzonerpt, byte[] argarearpt, NetworkTarget argaddress)
        {
            if (argterm.Length != 8)
            {
                return false;
            }
            if (argzonerpt.Length != 8)
            {
                return false;
            }
            if (argarearpt.Length != 8)
            {
                return false;
            }

            GateWayData gwd = new GateWayData(argterm, argzonerpt, argarearpt, argaddress);

            termgwdlist.Add(gwd);

            return true;
        }

        /// <summary>
        /// Same as Add, but into cqgwdlist, whose entries are searched by arearpt instead of term.
        /// </summary>
        public bool AddCQ(byte[] argterm, byte[] argzonerpt, byte[] argarearpt, NetworkTarget argaddress)
        {
            if (argterm.Length != 8)
            {
                return false;
            }
            if (argzonerpt.Length != 8)
            {
                return false;
            }
            if (argarearpt.Length != 8)
            {
                return false;
            }

            GateWayData gwd = new GateWayData(argterm, argzonerpt, argarearpt, argaddress);

            cqgwdlist.Add(gwd);

            return true;
        }

        /// <summary>
        /// Returns the address of the first entry whose term matches byte for byte, or null. An
        /// argterm of any other length never matches.
        /// </summary>
        public NetworkTarget GetAddress(byte[] argterm)
        {
            //STN対策
            for (int i1 = 0; i1 < termgwdlist.Count; i1++)
            {
                if (argterm.SequenceEqual(termgwdlist.ElementAt(i1).GetTerm()) == true)
                {
                    return termgwdlist.ElementAt(i1).GetAddress();
                }
            }

            return null;
        }

        public NetworkTarget GetAddressCQ(byte[] argarearpt)
        {
            for (int i1 = 0; i1 < cqgwdlist.Count; i1++)
            {
                if (argarearpt.SequenceEqual(cqgwdlist.ElementAt(i1).GetAreaRpt()) == true)
                {
                    return cqgwdlist.ElementAt(i1).GetAddress();
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike GetAddress, a miss returns rpterror rather than null, so callers always get an
        /// 8-byte value.
        /// </summary>
        public byte[] GetZoneRpt(byte[] argterm)
        {
            for (int i1 = 0; i1 < termgwdlist.Count; i1++)
            {
                if (argterm.SequenceEqual(termgwdlist.ElementAt(i1).GetTerm()) == true)
                {
                    return termgwdlist.ElementAt(i1).GetZoneRpt();
                }
            }

            //STN除けはできないので案がない
            return rpterror;
        }
        public byte[] GetZoneRptCQ(byte[] argarearpt)
        {
            for (int i1 = 0; i1 < cqgwdlist.Count; i1++)
            {
                if (argarearpt.SequenceEqual(cqgwdlist.ElementAt(i1).GetAreaRpt()) == true)
                {
                    return cqgwdlist.ElementAt(i1).GetZoneRpt();
                }
            }

            return rpterror;
        }

        public byte[] GetAreaRpt(byte[] argterm)
        {
            for (int i1 = 0; i1 < termgwdlist.Count; i1++)
            {
                if (argterm.SequenceEqual(termgwdlist.ElementAt(i1).GetTerm()) == true)
                {
                    return termgwdlist.ElementAt(i1).GetAreaRpt();
                }
            }

            return rpterror;
        }
        public byte[] GetTermCQ(byte[] argarearpt)
        {
            for (int i1 = 0; i1 < cqgwdlist.Count; i1++)
            {
                if (argarearpt.SequenceEqual(cqgwdlist.ElementAt(i1).GetAreaRpt()) == true)
                {
                    return cqgwdlist.ElementAt(i1).GetTerm();
                }
            }

            return rpterror;
        }

        /// <summary>
        /// Adds the log to the first matching entry only. When no entry matches, it returns false
        /// and keeps nothing.
        /// </summary>
        public bool AddLog(byte[] argterm,byte[] arglog)
        {
            for (int i1 = 0; i1 < termgwdlist.Count; i1++)
            {
                if (argterm.SequenceEqual(termgwdlist.ElementAt(i1).GetTerm()) == true)
                {
                    termgwdlist.ElementAt(i1).AddLog(arglog);
                    return true;
                }
            }

            return false;
        }

        public bool AddLogCQ(byte[] argarearpt, byte[] arglog)
        {
            for (int i1 = 0; i1 < cqgwdlist.Count; i1++)
            {
                if (argarearpt.SequenceEqual(cqgwdlist.ElementAt(i1).GetAreaRpt()) == true)
                {
                    cqgwdlist.ElementAt(i1).AddLog(arglog);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Expires both lists using the same clock reading, so entries in both lists are judged at
        /// one instant.
        /// </summary>
        public void TimeOutCheck()
        {
            //GWなら

            long nowtime = DateTime.Now.Ticks;

            // The index advances only when nothing is removed, because RemoveAt shifts the next
            // entry into the same position.
            int i1 = 0;
            while (i1 < termgwdlist.Count)
            {
                // 3000000000 ticks is 300 s. An entry five minutes past creation uploads its logs
                // first, if GWType is 1 and log sending is on, and is then removed.
                if (nowtime - termgwdlist.ElementAt(i1).GetTime() >= 3000000000)
                {
                    if (mainform.GetGWType() == 1)
                    {
                        if (mainform.GetSendLog() == true)
                        {
                            termgwdlist.ElementAt(i1).SendLog(mainform.GetManagementServerAddress());
                        }
                    }

                    termgwdlist.RemoveAt(i1);
                }
                else
                {
                    i1++;
                }
            }

            i1 = 0;
            while (i1 < cqgwdlist.Count)
            {
                if (nowtime - cqgwdlist.ElementAt(i1).GetTime() >= 3000000000)
                {
                    if (mainform.GetGWType() == 1)
                    {
                        if (mainform.GetSendLog() == true)
                        {
                            cqgwdlist.ElementAt(i1).SendLog(mainform.GetManagementServerAddress());
                        }
                    }
                    cqgwdlist.RemoveAt(i1);
                }
                else
                {
                    i1++;
                }
            }
        }

        /// <summary>
        /// Uploads the logs of every entry in both lists under the same GWType and log-sending
        /// conditions, then empties both lists whether or not anything was sent.
        /// </summary>
        public void ForceSendLog()
        {
            for (int i1 = 0; i1 < termgwdlist.Count; i1++)
            {
                if (mainform.GetGWType() == 1)
                {
                    if (mainform.GetSendLog() == true)
                    {
                        termgwdlist.ElementAt(i1).SendLog(mainform.GetManagementServerAddress());
                    }
                }
            }


            termgwdlist.Clear();

            for (int i1 = 0; i1 < cqgwdlist.Count; i1++)
            {
                if (mainform.GetGWType() == 1)
                {
                    if (mainform.GetSendLog() == true)
                    {
                        cqgwdlist.ElementAt(i1).SendLog(mainform.GetManagementServerAddress());
                    }
                }
            }

            cqgwdlist.Clear();
        }

        /// <summary>
        /// RecvFrame calls this with each accepted header and its sender. A term entry whose term
        /// equals the header's GetMy, GetRpt1 or GetRpt2 value, or a CQ entry whose arearpt does,
        /// is removed when it was learned from a different address. For example, an entry for X
        /// learned from A is dropped when a header naming X arrives from B, so GetAddress(X) then
        /// returns null or a later entry.
        /// </summary>
        public void ReceivedCheck(FrameFromNetworkHeader argheader, NetworkTarget argaddress)
        {
            //アクセスから受けた時の処理
            //GWリストはAタイプ窓口局だったり
            //Cタイプちゃんねだったり

            //呼び出し局コールサイン
            //中継局1
            //中継局2
            //検索

            //GW一致かつ違うアドレスの場合リストから削除

            int i1 = 0;
            // Same shifting-index removal as TimeOutCheck, but removed entries get no log upload.
            while (i1 < termgwdlist.Count)
            {
                if (argheader.GetMy().SequenceEqual(termgwdlist.ElementAt(i1).GetTerm()) == true)
                {
                    if (argaddress.IsSame(termgwdlist.ElementAt(i1).GetAddress()) == false)
                    {
                        termgwdlist.RemoveAt(i1);
                    }
                    else
                    {
                        i1++;
                    }
                }
                else if (argheader.GetRpt1().SequenceEqual(termgwdlist.ElementAt(i1).GetTerm()) == true)
                {
                    if (argaddress.IsSame(termgwdlist.ElementAt(i1).GetAddress()) == false)
                    {
                        termgwdlist.RemoveAt(i1);
                    }
                    else
                    {
                        i1++;
                    }
                }
                else if (argheader.GetRpt2().SequenceEqual(termgwdlist.ElementAt(i1).GetTerm()) == true)
                {
                    if (argaddress.IsSame(termgwdlist.ElementAt(i1).GetAddress()) == false)
                    {
                        termgwdlist.RemoveAt(i1);
                    }
                    else
                    {
                        i1++;
                    }
                }
                else
                {
                    i1++;
                }
            }

            i1 = 0;
            while (i1 < cqgwdlist.Count)
            {
                if (argheader.GetMy().SequenceEqual(cqgwdlist.ElementAt(i1).GetAreaRpt()) == true)
                {
                    if (argaddress.IsSame(cqgwdlist.ElementAt(i1).GetAddress()) == false)
                    {
                        cqgwdlist.RemoveAt(i1);
                    }
                    else
                    {
                        i1++;
                    }
                }
                else if (argheader.GetRpt1().SequenceEqual(cqgwdlist.ElementAt(i1).GetAreaRpt()) == true)
                {
                    if (argaddress.IsSame(cqgwdlist.ElementAt(i1).GetAddress()) == false)
                    {
                        cqgwdlist.RemoveAt(i1);
                    }
                    else
                    {
                        i1++;
                    }
                }
                else if (argheader.GetRpt2().SequenceEqual(cqgwdlist.ElementAt(i1).GetAreaRpt()) == true)
                {
                    if (argaddress.IsSame(cqgwdlist.ElementAt(i1).GetAddress()) == false)
                    {
                        cqgwdlist.RemoveAt(i1);
                    }
                    else
                    {
                        i1++;
                    }
                }
                else
                {
                    i1++;
                }
            }
        }
    }
}
