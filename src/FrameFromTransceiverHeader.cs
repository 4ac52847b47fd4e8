/*
 * Builds a header record from a 45-byte transceiver frame: three flag bytes, four 8-byte callsign
 * fields, a 4-byte suffix, a 2-byte check value, a status byte and two random bytes. Callsign
 * bytes are made printable on the way in, and a destination field that begins with '/' rewrites
 * rpt1 and sets areacq. Callers can then overwrite the route fields, attach a network target, and
 * use CheckCS and GetInfoString. The getters hand out the internal arrays, so changes made through
 * them alter this header.
 */
using System;

namespace DSTARAP
{
    public class FrameFromTransceiverHeader
    {
        private byte flag1;
        private byte flag2;
        private byte flag3;
        private byte[] rpt1 = new byte[8];
        private byte[] rpt2 = new byte[8];
        private byte[] ur = new byte[8];
        private byte[] my1 = new byte[8];
        private byte[] my2 = new byte[4];
        private byte[] pfcs = new byte[2];
        private byte rxstatus;

        private bool areacq;

        private byte random1;
        private byte random2;

        /// <summary>
        /// Set only by the constructor's filtering; the Set methods never raise it.
        /// </summary>
        private bool invalidcs;

        private NetworkTarget address;

        private MainForm mainform;

        public FrameFromTransceiverHeader(byte[] argframe, MainForm argmainform)
        {
            Random rnd = new Random();
            mainform = argmainform;

            // On a wrong length every field stays zero, and areacq and invalidcs stay false.
            if (argframe.Length != 45)
            {
                return;
            }

            // Byte 0 is the length and byte 1 the type; byte 44, the 0xff terminator, is not kept.
            flag1 = argframe[2];
            flag2 = argframe[3];
            flag3 = argframe[4];
            Array.Copy(argframe, 5, rpt1, 0, 8);
            Array.Copy(argframe, 13, rpt2, 0, 8);
            Array.Copy(argframe, 21, ur, 0, 8);
            Array.Copy(argframe, 29, my1, 0, 8);
            Array.Copy(argframe, 37, my2, 0, 4);
            Array.Copy(argframe, 41, pfcs, 0, 2);
            rxstatus = argframe[43];

            // Next(0xff) returns 0..254, so neither random byte can be 0xff.
            random1 = (byte)rnd.Next(0xff);
            random2 = (byte)rnd.Next(0xff);

            // Bytes outside printable ASCII 0x20-0x7e become spaces and set invalidcs, so every
            // string built from these fields is printable.
            for (int cnt = 0; cnt < 8; cnt++)
            {
                if (rpt1[cnt] < 0x20 || rpt1[cnt] > 0x7e)
                {
                    rpt1[cnt] = 0x20;
                    invalidcs = true;
                }
                if (rpt2[cnt] < 0x20 || rpt2[cnt] > 0x7e)
                {
                    rpt2[cnt] = 0x20;
                    invalidcs = true;
                }
                if (ur[cnt] < 0x20 || ur[cnt] > 0x7e)
                {
                    ur[cnt] = 0x20;
                    invalidcs = true;
                }
                if (my1[cnt] < 0x20 || my1[cnt] > 0x7e)
                {
                    my1[cnt] = 0x20;
                    invalidcs = true;
                }
            }
            for (int cnt = 0; cnt < 4; cnt++)
            {
                if (my2[cnt] < 0x20 || my2[cnt] > 0x7e)
                {
                    my2[cnt] = 0x20;
                    invalidcs = true;
                }
            }

            // Example: ur of "/ABCDEF " gives rpt1 "ABCDEF A": six bytes from ur[1], then a space,
            // then ur[7], with a space there replaced by 'A'.
            if (ur[0] == 0x2f)
            {
                areacq = true;

                Array.Copy(ur, 1, rpt1, 0, 6);

                rpt1[6] = 0x20;
                rpt1[7] = ur[7];
                if (rpt1[7] == 0x20)
                {
                    rpt1[7] = (byte)'A';
                }
            }
            else
            {
                areacq = false;
            }
        }

        public byte GetFlag1()
        {
            return flag1;
        }

        public byte GetFlag2()
        {
            return flag2;
        }

        public byte GetFlag3()
        {
            return flag3;
        }

        public byte[] GetRpt1()
        {
            return rpt1;
        }

        /// <summary>
        /// Copies 8 bytes from argstart, which must leave 8 bytes in argrpt1 or Array.Copy throws.
        /// Unprintable bytes become spaces, but invalidcs is not set.
        /// </summary>
        public void SetRpt1(byte[] argrpt1, int argstart)
        {
            Array.Copy(argrpt1, argstart, rpt1, 0, 8);
            for (uint cnt = 0; cnt < 8; cnt++)
            {
                if (rpt1[cnt] < 0x20 || rpt1[cnt] > 0x7e)
                {
                    rpt1[cnt] = 0x20;
                }
            }
        }

        public byte[] GetRpt2()
        {
            return rpt2;
        }

        /// <summary>
        /// Same bounds and filtering as SetRpt1.
        /// </summary>
        public void SetRpt2(byte[] argrpt2, int argstart)
        {
            Array.Copy(argrpt2, argstart, rpt2, 0, 8);
            for (uint cnt = 0; cnt < 8; cnt++)
            {
                if (rpt2[cnt] < 0x20 || rpt2[cnt] > 0x7e)
                {
                    rpt2[cnt] = 0x20;
                }
            }
        }

        /// <summary>
        /// After this call, CheckCS returns false.
        /// </summary>
        public void SetRpt2_G()
        {
            rpt2[7] = (byte)'G';
        }

        public byte[] GetUr()
        {
            return ur;
        }

        /// <summary>
        /// Setting ur does not recompute areacq or rebuild rpt1; those stay as the constructor left
        /// them.
        /// </summary>
        public void SetUr(byte[] argur, int argstart)
        {
            Array.Copy(argur, argstart, ur, 0, 8);
            for (int cnt = 0; cnt < 8; cnt++)
            {
                if (ur[cnt] < 0x20 || ur[cnt] > 0x7e)
                {
                    ur[cnt] = 0x20;
                }
            }
        }

        public byte[] GetMy1()
        {
            return my1;
        }

        public byte[] GetMy2()
        {
            return my2;
        }

        public byte[] GetPfcs()
        {
            return pfcs;
        }

        public byte GetRxStatus()
        {
            return rxstatus;
        }

        public byte GetRandom1()
        {
            return random1;
        }

        public byte GetRandom2()
        {
            return random2;
        }

        public bool GetAreaCQ()
        {
            return areacq;
        }

        public NetworkTarget GetAddress()
        {
            return address;
        }

        public void SetAddress(NetworkTarget argaddress)
        {
            address = argaddress;
        }

        /// <summary>
        /// Starts with the direction and the time from mainform.GetNow(), then one line per field
        /// joined by \n; the last line has no trailing newline. With no address set, both route
        /// lines read as a connection failure.
        /// </summary>
        public string GetInfoString()
        {
            string infostr = string.Format("Transceiver -> Network\n({0})\n", mainform.GetNow());

            if (address == null)
            {
                infostr = string.Format("{0}RPT2 : Failed to Connect Network.\n", infostr);
                infostr = string.Format("{0}RPT1 : Failed to Connect Network.\n", infostr);
            }
            else
            {
                infostr = string.Format("{0}RPT2 : {1}{2}{3}{4}{5}{6}{7}{8}\n",
                                         infostr, Convert.ToChar(rpt1[0]), Convert.ToChar(rpt1[1]), Convert.ToChar(rpt1[2]), Convert.ToChar(rpt1[3]), Convert.ToChar(rpt1[4]), Convert.ToChar(rpt1[5]), Convert.ToChar(rpt1[6]), Convert.ToChar(rpt1[7]));
                infostr = string.Format("{0}RPT1 : {1}{2}{3}{4}{5}{6}{7}{8}\n",
                                         infostr, Convert.ToChar(rpt2[0]), Convert.ToChar(rpt2[1]), Convert.ToChar(rpt2[2]), Convert.ToChar(rpt2[3]), Convert.ToChar(rpt2[4]), Convert.ToChar(rpt2[5]), Convert.ToChar(rpt2[6]), Convert.ToChar(rpt2[7]));
            }
            infostr = string.Format("{0}UR   : {1}{2}{3}{4}{5}{6}{7}{8}\n",
                                     infostr, Convert.ToChar(ur[0]), Convert.ToChar(ur[1]), Convert.ToChar(ur[2]), Convert.ToChar(ur[3]), Convert.ToChar(ur[4]), Convert.ToChar(ur[5]), Convert.ToChar(ur[6]), Convert.ToChar(ur[7]));
            infostr = string.Format("{0}MY   : {1}{2}{3}{4}{5}{6}{7}{8}/{9}{10}{11}{12}",
                                     infostr, Convert.ToChar(my1[0]), Convert.ToChar(my1[1]), Convert.ToChar(my1[2]), Convert.ToChar(my1[3]), Convert.ToChar(my1[4]), Convert.ToChar(my1[5]), Convert.ToChar(my1[6]), Convert.ToChar(my1[7]),
                                                               Convert.ToChar(my2[0]), Convert.ToChar(my2[1]), Convert.ToChar(my2[2]), Convert.ToChar(my2[3]));

            return infostr;
        }

        public bool GetInvalidCS()
        {
            return invalidcs;
        }

        /// <summary>
        /// Returns false when either rpt2 or my1 ends in 'G', for instance after SetRpt2_G, and
        /// true otherwise.
        /// </summary>
        public bool CheckCS()
        {
            if (rpt2[7] == (byte)'G')
            {
                return false;
            }
            if (my1[7] == (byte)'G')
            {
                return false;
            }

            return true;
        }
    }
}
