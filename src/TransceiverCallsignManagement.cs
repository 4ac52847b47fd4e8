/*
 * Keeps a list of 8-byte callsigns, each stamped with the time it was added, answers whether a
 * given callsign is listed, and removes entries a minute after they were added. Add does not look
 * for duplicates, so one callsign can appear several times, and each copy expires on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DSTARAP
{
    /// <summary>
    /// One registered callsign of 8 bytes and the time it was added.
    /// </summary>
    public class TransceiverCallsign
    {
        private byte[] callsign = new byte[8];
        private long time;

        public TransceiverCallsign(byte[] argcallsign)
        {
            // Copying means later changes to the caller's array do not alter the stored entry; the
            // source needs at least 8 bytes.
            Array.Copy(argcallsign, 0, callsign, 0, 8);
            time = DateTime.Now.Ticks;
        }

        public byte[] GetCallSign()
        {
            return callsign;
        }

        public long GetTime()
        {
            return time;
        }
    }

    public class TransceiverCallsignManagement
    {
        private List<TransceiverCallsign> callsignlist = new List<TransceiverCallsign>();

        public bool Add(byte[] argcallsign)
        {
            if (argcallsign.Length != 8)
            {
                return false;
            }

            TransceiverCallsign info = new TransceiverCallsign(argcallsign);
            callsignlist.Add(info);

            return true;
        }

        public void Clear()
        {
            callsignlist.Clear();
        }

        public bool Check(byte[] argcallsign)
        {
            for (int cnt = 0; cnt < callsignlist.Count; cnt++)
            {
                // SequenceEqual also compares lengths, so an argument that is not exactly 8 bytes
                // never matches.
                if (callsignlist[cnt].GetCallSign().SequenceEqual(argcallsign))
                {
                    return true;
                }
            }

            return false;
        }

        public void TimeOutCheck()
        {
            long nowtime = DateTime.Now.Ticks;
            int cnt = 0;

            while (cnt < callsignlist.Count)
            {
                // 60000000 * 10 is 600,000,000 ticks, which is 60 seconds.
                if (nowtime - callsignlist[cnt].GetTime() >= 60000000 * 10)
                {
                    // The index does not advance after RemoveAt, because the next entry shifts
                    // down into position cnt.
                    callsignlist.RemoveAt(cnt);
                }
                else
                {
                    cnt++;
                }
            }
        }
    }
}
