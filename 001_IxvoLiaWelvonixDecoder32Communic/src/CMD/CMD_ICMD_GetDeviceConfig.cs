/*
 * Builds the request that asks the device for its configuration and checks the device's reply. The
 * request is a fixed 12-byte little-endian frame: a 4-byte ASCII tag, the command code, the frame
 * length, the frame number and the frame count. ValidateResponse decodes the same layout from a
 * reply and accepts it only when the tag, command and frame numbering fit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD
{
    public class CMD_ICMD_GetDeviceConfig : STM32_Command_Base
    {
        private STM32CommandHeader  _header;
        private const int           _defaultTimeout_ms = 200;
        /// <summary>
        /// A fresh request announces frame 0 of 1, since _frameNr starts at 0 and _frameCount at 1.
        /// </summary>
        private ushort              _frameCount = 1;
        private ushort              _frameNr;
        #region Properties
        public ushort FrameNr
        {
            get { return _frameNr; }
        }

        public ushort FrameCount
        {
            get { return _frameCount; }
        }

        public override STM32CommandHeader Header
        {
            get
            {
                return _header;
            }
        }

        public override bool ResponseExpected
        {
            get { return true; }
        }

        public override int ResponseTimeout_ms
        {
            get { return _defaultTimeout_ms; }
        }
        #endregion
        public CMD_ICMD_GetDeviceConfig()
            : base()
        {
            // The four ASCII bytes are read into a UInt32 in host byte order, so on a
            // little-endian host GetBytes writes them back out as 'I','C','M','D'.
            _header.Header  = BitConverter.ToUInt32(Encoding.ASCII.GetBytes("ICMD"), 0);
            _header.Command = (ushort)eSTM32Commands.ICMD_GetDeviceConfig;
            // 12 is the whole frame: 4 tag bytes plus four 2-byte fields. ValidateResponse also
            // uses it as the minimum reply length.
            _header.Length  = 12;
        }
        public override byte[] GetBytes()
        {
            List<byte> buffer = new List<byte>(64);
            buffer.Add((byte)(_header.Header & 0x000000ff));
            buffer.Add((byte)((_header.Header & 0x0000ff00) >> 8));
            buffer.Add((byte)((_header.Header & 0x00ff0000) >> 16));
            buffer.Add((byte)((_header.Header & 0xff000000) >> 24));

            buffer.Add((byte)(_header.Command & 255));
            buffer.Add((byte)((_header.Command >> 8) & 255));
            buffer.Add((byte)(_header.Length & 255));
            buffer.Add((byte)((_header.Length >> 8) & 255));

            buffer.Add((byte)(_frameNr & 255));
            buffer.Add((byte)((_frameNr >> 8) & 255));
            buffer.Add((byte)(_frameCount & 255));
            buffer.Add((byte)((_frameCount >> 8) & 255));

            return buffer.ToArray();
        }

        public override bool ValidateResponse(byte[] Data)
        {
            try
            {
                if (Data.Length < _header.Length)
                    return false;

                int     idx             = 0;
                string  resp_Header     = Encoding.ASCII.GetString(Data, idx, sizeof(int));   idx += sizeof(int);
                ushort  resp_CMD        = (ushort)(Data[idx]+(Data[idx+1]<<8));               idx += sizeof(ushort);
                ushort  resp_Len        = (ushort)(Data[idx]+(Data[idx+1]<<8));               idx += sizeof(ushort);
                ushort  resp_FrameNum   = (ushort)(Data[idx]+(Data[idx+1]<<8));               idx += sizeof(ushort);
                ushort  resp_FrameCount = (ushort)(Data[idx]+(Data[idx+1]<<8));               idx += sizeof(ushort);

                // Exactly 4 ASCII bytes are decoded, so this passes only when the tag is exactly
                // "ICMD".
                if (resp_Header.Contains("ICMD") == false)
                    return false;

                // Only the low 12 bits of the reply's command are compared, so upper bits set in
                // the reply do not matter. The frame number must also be below the frame count, so
                // frame 0 of 1 passes and frame 1 of 1 fails.
                if (((resp_CMD & 0x0FFF) == _header.Command) && (resp_FrameCount > resp_FrameNum))
                    return true;
            }
            catch (Exception ex)
            {
            	
            }
            // Reached for a short or mismatched reply, and for any exception while decoding,
            // including a null Data.
            return false;
        }
    }
}
