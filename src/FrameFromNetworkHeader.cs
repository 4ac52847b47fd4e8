/*
 * Turns a received network header packet into a 42-byte header frame for the transceiver and
 * exposes its fields. WriteFrame keeps a raw copy of the packet, checks it, stores bytes 12 and 13
 * for CheckRandom and rebuilds buf. The getters read fixed offsets in buf, so their results mean
 * something only after a successful WriteFrame.
 */
using System;

namespace DSTARAP
{
    public class FrameFromNetworkHeader
    {
        private MainForm mainform;

        private byte random1;
        private byte random2;
        private int packettype;
        private int type;
        /// <summary>
        /// raw holds the first 56 input bytes. buf holds 0x29 and 0x20, then 39 header bytes, then
        /// the trailer 0xFF.
        /// </summary>
        private byte[] raw = new byte[56];
        private byte[] buf = new byte[42];
        private byte[] direct = new byte[]
        {
            0x44,0x49,0x52,0x45,0x43,0x54,0x20,0x20
        };

        public FrameFromNetworkHeader(MainForm argmainform)
        {
            this.mainform = argmainform;
        }
        /// <summary>
        /// Uses the same return codes as the data frame parser, except that code 3 means the top
        /// bits of byte 14 are not 0x80. raw is filled before any check, so it also holds rejected
        /// packets. The input must be at least 56 bytes long.
        /// </summary>
        public int WriteFrame(byte[] arginput)
        {
            Array.Copy(arginput, 0, raw, 0, 56);
            // ヘッダーのフォーマットチェック
            if (arginput[0] != 0x44)
            {
                return 1;
            }
            if (arginput[1] != 0x53)
            {
                return 1;
            }
            if (arginput[2] != 0x56)
            {
                return 1;
            }
            if (arginput[3] != 0x54)
            {
                return 1;
            }

            // パケットフォーマットチェック
            packettype = arginput[8] & 0xE0;
            if (packettype != 0x20)
            {
                return 2;
            }

            type = arginput[14] & 0xE0;
            if (type != 0x80)
            {
                return 3;
            }

            random1 = arginput[12];
            random2 = arginput[13];
            buf[0] = 0x29;
            buf[1] = 0x20;

            // Input bytes 15-53 land at buf bytes 2-40.
            Array.Copy(arginput, 15, buf, 2, 39);

            // Any byte from 5 to 40 outside printable ASCII 0x20-0x7E becomes a space, so
            // Convert.ToChar in GetInfoString always gives a printable character. Bytes 2-4 are
            // copied unchanged.
            for (int i = 0; i < 36; i++)
            {
                if (buf[5 + i] < 0x20 || buf[5 + i] > 0x7E)
                {
                    buf[5 + i] = 0x20;
                }
            }
            buf[41] = 0xff;

            return 0;
        }
        /// <summary>
        /// Overwrites both 8-byte fields at offsets 5 and 13 with the direct pattern. It must
        /// follow WriteFrame, because WriteFrame rebuilds those bytes.
        /// </summary>
        public void WriteDirect()
        {
            Array.Copy(direct, 0, buf, 5, 8);
            Array.Copy(direct, 0, buf, 13, 8);
        }
        public byte[] GetBuffer()
        {
            return buf;
        }
        public byte[] GetRaw()
        {
            return raw;
        }
        public byte GetRandom1()
        {
            return random1;
        }
        public byte GetRandom2()
        {
            return random2;
        }
        /// <summary>
        /// Returns a fresh copy, so the caller can change it without touching buf; GetRpt2 and
        /// GetMy behave the same way.
        /// </summary>
        public byte[] GetRpt1()
        {
            byte[] tmp = new byte[8];
            Array.Copy(buf, 5, tmp, 0, 8);
            return tmp;
        }
        public byte[] GetRpt2()
        {
            byte[] tmp = new byte[8];
            Array.Copy(buf, 13, tmp, 0, 8);
            return tmp;
        }
        public byte[] GetMy()
        {
            byte[] tmp = new byte[8];
            Array.Copy(buf, 29, tmp, 0, 8);
            return tmp;
        }
        /// <summary>
        /// True only when both stored bytes equal the pair passed in.
        /// </summary>
        public bool CheckRandom(byte argrandom1, byte argrandom2)
        {
            if (random1 != argrandom1)
            {
                return false;
            }
            if (random2 != argrandom2)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Prints the 8-byte fields at offsets 5, 13, 21 and 29 and the 4-byte suffix at 37, under
        /// the labels given in the format string.
        /// </summary>
        public string GetInfoString()
        {
            return string.Format("Network -> Transceiver\n({0})\nRPT2 : {1}{2}{3}{4}{5}{6}{7}{8}\nRPT1 : {9}{10}{11}{12}{13}{14}{15}{16}\nUR   : {17}{18}{19}{20}{21}{22}{23}{24}\nMY   : {25}{26}{27}{28}{29}{30}{31}{32}/{33}{34}{35}{36}",
                this.mainform.GetNow(),
                Convert.ToChar(buf[5]), Convert.ToChar(buf[6]), Convert.ToChar(buf[7]), Convert.ToChar(buf[8]), Convert.ToChar(buf[9]), Convert.ToChar(buf[10]), Convert.ToChar(buf[11]), Convert.ToChar(buf[12]),
                Convert.ToChar(buf[13]), Convert.ToChar(buf[14]), Convert.ToChar(buf[15]), Convert.ToChar(buf[16]), Convert.ToChar(buf[17]), Convert.ToChar(buf[18]), Convert.ToChar(buf[19]), Convert.ToChar(buf[20]),
                Convert.ToChar(buf[21]), Convert.ToChar(buf[22]), Convert.ToChar(buf[23]), Convert.ToChar(buf[24]), Convert.ToChar(buf[25]), Convert.ToChar(buf[26]), Convert.ToChar(buf[27]), Convert.ToChar(buf[28]),
                Convert.ToChar(buf[29]), Convert.ToChar(buf[30]), Convert.ToChar(buf[31]), Convert.ToChar(buf[32]), Convert.ToChar(buf[33]), Convert.ToChar(buf[34]), Convert.ToChar(buf[35]), Convert.ToChar(buf[36]), Convert.ToChar(buf[37]), Convert.ToChar(buf[38]), Convert.ToChar(buf[39]), Convert.ToChar(buf[40]));
        }
    }
}
