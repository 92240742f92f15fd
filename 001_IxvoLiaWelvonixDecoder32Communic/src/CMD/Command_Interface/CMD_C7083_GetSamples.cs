/*
 * Builds the 12-byte request for the stored samples and decides whether a reply belongs to it. The
 * request is a bare header: the ICMD identifier, the command code, length 12 and frame 0 of 1.
 * ValidateResponse accepts any reply of at least 12 bytes starting with ICMD whose command matches
 * in its low 12 bits. The reply's length and frame fields are read but take no part in the
 * decision.
 */
using System;
using System.Collections.Generic;

using System.Text;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    public class CMD_C7083_GetSamples : STM32_Command_Base
    {
        STM32CommandHeader _header; //command header

        private const int _defaultTimeout_ms = 200; // determines default timeout while sending command

        /// <summary>
        /// Remains 0, so each request is frame 0 of 1.
        /// </summary>
        ushort _frameNr; //used to send commands in sequence
        ushort _frameCount = 1; //total number of sequences

        public CMD_C7083_GetSamples()
            : base()
        {
            // GetBytes writes this low byte first, so on a little-endian host the identifier bytes
            // keep the text's order.
            _header.Header = BitConverter.ToUInt32(Encoding.ASCII.GetBytes("ICMD"), 0);
            _header.Command = (ushort)eSTM32Commands.ICMD_GetSamples;
            _header.Length = 12;
        }

        public override STM32CommandHeader Header
        {
            get { return _header; }
        }

        public override bool ResponseExpected
        {
            get { return true; }
        }

        public override int ResponseTimeout_ms
        {
            get { return _defaultTimeout_ms; }
        }

        public ushort FrameNr
        {
            get { return _frameNr; }
        }

        public ushort FrameCount
        {
            get { return _frameCount; }
        }

        /// <summary>
        /// Each field is written low byte first: 4 identifier bytes, then command, length, frame
        /// number and frame count at 2 bytes each.
        /// </summary>
        public override byte[] GetBytes()
        {
            List<byte> ret = new List<byte>(64);
            ret.Add((byte)((_header.Header >> 0) & 255));
            ret.Add((byte)((_header.Header >> 8) & 255));
            ret.Add((byte)((_header.Header >> 16) & 255));
            ret.Add((byte)((_header.Header >> 24) & 255));

            ret.Add((byte)((_header.Command >> 0) & 255));
            ret.Add((byte)((_header.Command >> 8) & 255));

            ret.Add((byte)((_header.Length >> 0) & 255));
            ret.Add((byte)((_header.Length >> 8) & 255));

            ret.Add((byte)((_frameNr >> 0) & 255));
            ret.Add((byte)((_frameNr >> 8) & 255));

            ret.Add((byte)((_frameCount >> 0) & 255));
            ret.Add((byte)((_frameCount >> 8) & 255));

            return ret.ToArray();
        }

        public override bool ValidateResponse(byte[] Data)
        {
            try
            {
                // A null array throws inside the try, which returns false.
                if (Data.Length < _header.Length) return false;

                int c = 0;

                string HeaderId = Encoding.ASCII.GetString(Data, c, 4); c += 4;
                // Little-endian: the bytes 05 10 give 0x1005.
                ushort command = (ushort)(Data[c] | (Data[c + 1] << 8)); c += 2;
                ushort length = (ushort)(Data[c] | (Data[c + 1] << 8)); c += 2; //always zero in response
                ushort frameNr = (ushort)(Data[c] | (Data[c + 1] << 8)); c += 2;
                ushort frameCount = (ushort)(Data[c] | (Data[c + 1] << 8)); c += 2;

                // For a four-character string Contains is an exact comparison with ICMD.
                if (!HeaderId.Contains("ICMD")) return false;
                // Only the low 12 bits count: 0x1005 matches a code of 0x005 whatever the top four
                // bits hold.
                if (((command & 0xFFF) == _header.Command))
                {
                    return true;
                }

            }
            catch (Exception ) { }

            return false;
        }
    }
}
