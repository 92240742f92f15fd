/*
 * Builds the 12-byte "CONF" frame that carries an ACK/NAK value for a data frame: the header, then
 * the frame number and the frame count. Each 16-bit value is written least significant byte first.
 * The constructor fixes the header, while FrameNr and FrameCount stay settable and are read only
 * when GetBytes serializes, so any change made before that call reaches the wire. Replies are
 * accepted without inspection after waiting up to 3500 ms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD
{
    public class CMD_Config_ConfirmDataFrame: STM32_Command_Base
    {
        private STM32CommandHeader _header;
        private const int _defaultTimeout_ms = 3500; // ms
        /// <summary>
        /// Any 16-bit value is sent as given, and nothing compares it with the frame count.
        /// </summary>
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


        public CMD_Config_ConfirmDataFrame(UInt16 FrameNumber, UInt16 FrameCount, UInt16 ACK_NAK_Frame) : base()
        {
            // BitConverter uses host byte order, so on a little-endian host the LSB-first writes
            // in GetBytes put "C", "O", "N", "F" on the wire in that order.
            _header.Header = BitConverter.ToUInt32(Encoding.ASCII.GetBytes("CONF"), 0);
            // The ACK/NAK value is ORed into the command code. Its bits must not overlap the bits
            // of CMD_DataFrame, or the command becomes ambiguous.
            _header.Command = (ushort)(((ushort)eSTM32Commands.CMD_DataFrame) | ACK_NAK_Frame);
            // This matches the 12 bytes GetBytes emits: 8 header bytes plus two 16-bit fields.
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
                // The layout is tag at 0-3, command at 4-5, length at 6-7, frame number at 8-9 and
                // frame count at 10-11; for example, frame 3 of 10 ends with 03 00 0A 00.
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
