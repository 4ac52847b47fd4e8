/*
 * Builds 17-byte voice frames for the transceiver side, either from a received network data packet
 * or from fixed filler patterns. WriteFrame checks a packet and copies its 12 voice and data bytes
 * into one reusable buffer, and SetEmpty fills the same buffer with filler instead. SetSequence
 * and SetLast then patch single bytes. The unread flag records whether the contents from the last
 * successful WriteFrame have been fetched through GetBuffer.
 */
using System;

namespace DSTARAP
{
    public class FrameFromNetworkData
    {
        /// <summary>
        /// Layout: bytes 0-1 fixed sync, byte 2 the sequence, byte 3 this instance's number with
        /// bit 0x40 as the last-frame mark, bytes 4-15 voice and data, byte 16 the trailer 0xFF.
        /// Byte 2 is written only by SetSequence, so it keeps its old value until that is called.
        /// </summary>
        private byte[] buf = new byte[17];

        private const int SYNC_OFFSET = 0;

        private int mynumber;
        private int packettype;
        private int type;
        /// <summary>
        /// Set by a successful WriteFrame and cleared by GetBuffer or ResetUnread; SetEmpty leaves
        /// it as it is.
        /// </summary>
        private bool unread;
        private bool islast;
        public FrameFromNetworkData(int argnum)
        {
            mynumber = argnum;
        }
        /// <summary>
        /// Returns 0 on success, 1 on a bad signature, 2 when the top three bits of byte 8 are not
        /// 0x20, and 3 when those of byte 14 are neither 0x00 nor 0x40. The input must hold at
        /// least 27 bytes. islast is cleared first, so a rejected packet also reports not-last.
        /// </summary>
        public int WriteFrame(byte[] arginput)
        {
            islast = false;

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
                // 受信データなし
                return 2;
            }

            type = arginput[14] & 0xE0;
            if (type != 0x00)
            {
                if (type != 0x40)
                {
                    // データ以外
                    return 3;
                }
            }

            // SYNC-0000
            buf[0] = 0x10;
            buf[1] = 0x22;

            if (type == 0x40)
            {
                // SYNC-000□の□部分
                islast = true;
                // Byte 3 takes this instance's own number, not one from the packet; for example,
                // number 5 on a last frame gives 0x45.
                buf[3] = (byte)(mynumber | 0x40);
            }
            else
            {
                // SYNC-000□の□部分
                buf[3] = (byte)mynumber;
            }

            // AMBE
            Array.Copy(arginput, 15, buf, 4, 12);

            // ECC
            buf[16] = 0xff;

            unread = true;
            return 0;
        }
        /// <summary>
        /// Codes 0x11, 0x21 and 0x31 write the 9 filler voice bytes plus a 3-byte tail chosen by
        /// the code, and for 0x11 also by whether this number is 0. Code 0x22 writes a 12-byte
        /// pattern, and any other code keeps bytes 4-15 from the previous frame. Byte 3 is reset to
        /// the plain number, so SetLast must add the last mark.
        /// </summary>
        public void SetEmpty(int argint)
        {
            islast = false;
            // SYNC-0000
            buf[0] = 0x10;
            buf[1] = 0x22;
            // SYNC-MyNumber
            buf[3] = (byte)mynumber;

            if (argint == 0x11)
            {
                // AMBE VOICE
                Array.Copy(emptyvoice, 0, buf, 4, 9);
                // AMBE DATA
                if (mynumber == 0)
                {
                    Array.Copy(emptydata_sync, 0, buf, 13, 3);
                }
                else
                {
                    Array.Copy(emptydata, 0, buf, 13, 3);
                }
            }
            else if (argint == 0x21)
            {
                // AMBE VOICE
                Array.Copy(emptyvoice, 0, buf, 4, 9);
                Array.Copy(lastframe1, 0, buf, 13, 3);
            }
            else if (argint == 0x22)
            {
                Array.Copy(lastframe2, 0, buf, 4, 12);
            }
            else if (argint == 0x31)
            {
                // AMBE VOICE
                Array.Copy(emptyvoice, 0, buf, 4, 9);
                // AMBE DATA
                Array.Copy(emptydata_unknown, 0, buf, 13, 3);
            }
            buf[16] = 0xff;
        }
        public void SetSequence(byte argsequence)
        {
            buf[2] = argsequence;
        }
        public void SetLast(bool argbool)
        {
            if (argbool)
            {
                islast = true;
                // Only bit 0x40 changes; 0x05 becomes 0x45, and SetLast(false) turns it back to
                // 0x05.
                buf[3] = (byte)(buf[3] | 0x40);
            }
            else
            {
                islast = false;
                buf[3] = (byte)(buf[3] & (~0x40));
            }
        }
        /// <summary>
        /// Hands out the internal array itself, so the next WriteFrame or SetEmpty changes what the
        /// caller holds.
        /// </summary>
        public byte[] GetBuffer()
        {
            unread = false;
            return buf;
        }

        public bool GetUnread()
        {
            return unread;
        }
        public void ResetUnread()
        {
            unread = false;
        }
        public bool GetIsLast()
        {
            return islast;
        }
        private byte[] emptyvoice = new byte[]
        {
            0x9e, 0x8d, 0x32, 0x88, 0x26, 0x1a, 0x3f, 0x61, 0xe8
        };
        private byte[] emptydata_sync = new byte[]
        {
            0x55, 0x2d, 0x16
        };
        private byte[] emptydata = new byte[]
        {
            0x97, 0xcb, 0xe5
        };
        private byte[] emptydata_unknown = new byte[]
        {
            0x16, 0x29, 0xf5
        };
        private byte[] lastframe1 = new byte[]
        {
            0x55, 0x55, 0x55
        };
        private byte[] lastframe2 = new byte[]
        {
            0x55, 0xc8, 0x7a, 0x55, 0x55, 0x55, 0x55, 0x55, 0x55, 0x55, 0x55, 0x55
        };
    }
}
