/*
 * Builds the 12-byte "ICMD" frame that carries an ACK/NAK value for a frame of a command chosen by
 * the caller: the header, then the frame number and the frame count, each 16-bit value sent low
 * byte first. The command code comes from the constructor and is ORed with the ACK/NAK value.
 * FrameNr and FrameCount are read only in GetBytes, so edits made before that call are sent.
 * Replies are accepted without inspection within 200 ms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD
{
    public class CMD_ICMD_ConfirmFrame: STM32_Command_Base
    {
        private STM32CommandHeader _header;
        private const int _defaultTimeout_ms = 200; // ms
        private UInt16 _frameNr = 0x0000;
        private UInt16 _frameCount = 0x0000;

        public UInt16 FrameNr
        {
            get { return _frameNr; }
            set { _frameNr = value; }
        }

        public UInt16 FrameCount
        {
            get { return _frameCount; }
            set { _frameCount = value; }
        }


        public CMD_ICMD_ConfirmFrame(eSTM32Commands Command, UInt16 FrameNumber, UInt16 FrameCount, UInt16 ACK_NAK_Frame) : base()
        {
            _header.Header = BitConverter.ToUInt32(Encoding.ASCII.GetBytes("ICMD"), 0);
            // The sent command is the bitwise OR of the two values; for example, 0x0010 with
            // 0x0100 yields 0x0110, and bits set in both could not be told apart afterwards.
            _header.Command = (ushort)(((ushort)Command) | ACK_NAK_Frame);
            // This matches the 12 bytes GetBytes writes.
            _header.Length = 0x000C; // command length plus the parameter quantity in bytes
            _frameNr = FrameNumber;
            _frameCount = FrameCount;
        }
        #region Abstract Members

        public override STM32CommandHeader Header
        {
            get { return _header;  }
        }

        public override byte[] GetBytes()
        {
            try
            {
                // The offsets are tag at 0-3, command at 4-5, length at 6-7, frame number at 8-9
                // and frame count at 10-11.
                List<byte> UartPayload = new List<byte>(64);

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
                UartPayload.Add((byte)((_frameNr & 0x00FF))); // LSB
                UartPayload.Add((byte)(((_frameNr) & 0xFF00) >> 8)); // MSB


                // A frame count of 0x0102 is sent as 02 01.
                UartPayload.Add((byte)((_frameCount & 0x00FF))); // LSB
                UartPayload.Add((byte)(((_frameCount) & 0xFF00) >> 8)); // MSB

                return UartPayload.ToArray();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public override bool ValidateResponse(byte[] Data)
        {
            return true;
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
    }
    
}
