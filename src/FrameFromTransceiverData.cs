/*
 * Splits a 17-byte transceiver data frame into fields: byte 2 is the sequence, byte 3 holds the
 * frame type in its top two bits and the number in its low five bits, bytes 4-12 are voice and
 * bytes 13-15 are data. Any other length leaves every field zero.
 */
using System;

namespace DSTARAP
{
    public class FrameFromTransceiverData
    {
        private int sequence;
        private int number;
        private int frametype;
        private byte[] voice = new byte[9];
        private byte[] data = new byte[3];

        public FrameFromTransceiverData(byte[] argframe)
        {
            if (argframe.Length != 17)
            {
                return;
            }

            sequence = argframe[2] & 0xff;
            frametype = argframe[3] & 0xc0;
            number = argframe[3] & 0x1f;
            Array.Copy(argframe, 4, voice, 0, 9);
            Array.Copy(argframe, 13, data, 0, 3);
        }

        public int GetSequence()
        {
            return sequence;
        }

        public int GetFrameType()
        {
            return frametype;
        }

        public int GetNumber()
        {
            return number;
        }

        /// <summary>
        /// Only a type of exactly 0x40 counts. Example: byte 3 of 0x45 gives type 0x40, number 5,
        /// last; 0xc5 gives type 0xc0, which is not last.
        /// </summary>
        public bool GetIsLast()
        {
            if (frametype == 0x40)
            {
                return true;
            }

            return false;
        }

        public byte[] GetVoice()
        {
            return voice;
        }

        public byte[] GetData()
        {
            return data;
        }
    }
}
