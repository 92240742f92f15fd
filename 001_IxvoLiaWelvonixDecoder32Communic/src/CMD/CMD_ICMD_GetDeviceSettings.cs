/*
 * Builds the 12-byte "ICMD" request with the ICMD_GetDeviceSettings command code, always as frame
 * 0 of 1, and checks the header of the reply. ValidateResponse parses the reply's first 12 bytes
 * in the same layout the request uses and accepts it only when the tag, the command and the frame
 * position all agree. Any exception during parsing yields false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD
{
    public class CMD_ICMD_GetDeviceSettings: STM32_Command_Base
    {
        private STM32CommandHeader _header;
        private const int _defaultTimeout_ms = 200; // ms

        public override STM32CommandHeader Header
        {
            get {  return _header; }
        }

        public override bool ResponseExpected
        {
            get { return true; }        
        }

        public override int ResponseTimeout_ms
        {
            get { return _defaultTimeout_ms; }
        }

        /// <summary>
        /// Frame number and count are fixed at 0 and 1, so the request is always a single frame,
        /// and neither value has a setter.
        /// </summary>
        private UInt16 _frameNr = 0x0000;
        public UInt16 FrameNr
        {
            get { return _frameNr; }
        }

        private UInt16 _frameCount = 0x0001;
        public UInt16 FrameCount
        {
            get { return _frameCount; }
            
        }

        public CMD_ICMD_GetDeviceSettings()
            : base()
        {
            _header.Header = BitConverter.ToUInt32(Encoding.ASCII.GetBytes("ICMD"), 0);
            _header.Command = (ushort)eSTM32Commands.ICMD_GetDeviceSettings;
            _header.Length = 0x000C; // 12 byte total
        }

		public override byte[] GetBytes()
        {
            List<byte>  UartPayload = new List<byte>(64);
            
            //--------------
            //  HEADER
            //--------------
            UartPayload.Add((byte)(_header.Header & 0x000000FF)); // LSB
            UartPayload.Add((byte)(((_header.Header) & 0x0000FF00) >> 8));
            UartPayload.Add((byte)(((_header.Header) & 0x00FF0000) >> 16));
            UartPayload.Add((byte)(((_header.Header) & 0xFF000000) >> 24)); // MSB

            UartPayload.Add((byte)(_header.Command & 0x00FF)); // LSB
            UartPayload.Add((byte)(((_header.Command) & 0xFF00) >> 8)); // MSB

            UartPayload.Add((byte)(_header.Length & 0x00FF)); // LSB
            UartPayload.Add((byte)(((_header.Length) & 0xFF00) >> 8)); // MSB

            //--------------
            //  PAYLOAD
            //--------------
            UartPayload.Add((byte)(_frameNr & 0x00FF)); // LSB
            UartPayload.Add((byte)(((_frameNr) & 0xFF00) >> 8)); // MSB

            UartPayload.Add((byte)(_frameCount & 0x00FF)); // LSB
            UartPayload.Add((byte)(((_frameCount) & 0xFF00) >> 8)); // MSB

            return UartPayload.ToArray();
        }

        public override bool ValidateResponse(byte[] Data)
        {
            try
            {
                // Anything shorter than the 12-byte header plus frame fields is rejected before
                // any indexing.
                if (Data.Length < _header.Length)
                    return false;

                int u8Offset = 0;

                // Each field is read low byte first while u8Offset advances: tag at 0-3, command
                // at 4-5, length at 6-7, frame number at 8-9 and frame total at 10-11.
                string strHeader = System.Text.Encoding.ASCII.GetString(Data, u8Offset, 4); u8Offset = u8Offset + 4;

                UInt16 u16Command = (UInt16)((Data[u8Offset + 0] << 0) | (Data[u8Offset + 1] << 8)); u8Offset = u8Offset + 2;
                UInt16 u16Len = (UInt16)((Data[u8Offset + 0] << 0) | (Data[u8Offset + 1] << 8)); u8Offset = u8Offset + 2;
                UInt16 u16FrameNumber = (UInt16)((Data[u8Offset + 0] << 0) | (Data[u8Offset + 1] << 8)); u8Offset = u8Offset + 2;
                UInt16 u16FrameNumberTotal = (UInt16)((Data[u8Offset + 0] << 0) | (Data[u8Offset + 1] << 8)); u8Offset = u8Offset + 2;

                // The decoded string has exactly four characters, so Contains succeeds only when
                // the tag is exactly "ICMD".
                if (!strHeader.Contains("ICMD"))
                    return false;

                // Only the low 12 bits of the reply command are compared, so bits set above them
                // do not prevent a match. The frame test accepts only the final frame: 0 of 1 and
                // 4 of 5 pass, while 0 of 2 fails.
                if (((u16Command & 0xFFF) == _header.Command) && (u16FrameNumberTotal == (u16FrameNumber + 1)))
                    return true;

                return false;

            }
            catch (Exception)
            {
            }

            return false;
        }

    }
}
