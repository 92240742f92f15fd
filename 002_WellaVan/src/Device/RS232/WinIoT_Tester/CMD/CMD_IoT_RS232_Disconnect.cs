/*
 * Builds the tester's disconnect request as one fixed 64-byte frame, with command, length and
 * checksum in the first three bytes and zeros after. Send writes the frame only while
 * ValidationDone is false and the device is connected. ValidateResponse reads the status byte and
 * the echoed command.
 */
using System.Collections.Generic;
using WellaVan.Device.Communication;
using WellaVan.Interface;

namespace WellaVan.Device.RS232.WinIoT_Tester.CMD
{
    /// <summary>
    /// Single-frame command 0x70 with no payload, sent by AbortTest to end the test session that
    /// Connect started; the device must answer with an echo of the command code.
    /// </summary>
    public class CMD_IoT_RS232_Disconnect : Command_Base
    {
        #region Fields
        const byte _cmd = 0x70;
        /// <summary>
        /// Every frame is padded to this size, whatever its length byte says.
        /// </summary>
        private const byte _frameSize = 64;
        private const byte _overhead = 3;

        private ushort _frameNr = 0;
        /// <summary>
        /// The length byte counts only the command, length and checksum bytes, which gives 3 with
        /// no payload.
        /// </summary>
        private byte _len = (0 + _overhead); // excluding payload
        private byte _crc = 0x00;
        private List<byte> _cmdData;
        private int _FrameCount;
        private bool _validationDone;
        #endregion

        public CMD_IoT_RS232_Disconnect()
        {
            _cmdData = new List<byte>(_len);
            for (int i = 0; i < _frameSize; i++) _cmdData.Add(0x00);

            _len = (0 + _overhead);
            _frameNr = 0;
            _FrameCount = 1;
            _validationDone = false;
        }
        public override byte Command
        {
            get { return _cmd; }
        }
        public override byte Length
        {
            get { return _len; }
        }
        public override byte CRC
        {
            get { return 0x00; }
        }
        public override List<byte> RawData
        {
            get
            {
                // Rewrites the three header bytes into the same list on each read and returns that
                // list itself, so any change a caller makes persists in the command.
                _cmdData[0] = _cmd;
                _cmdData[1] = _len;
                _cmdData[2] = _crc;
                return _cmdData;
            }
        }
        public override int ResponseLength
        {
            // The expected reply is 4 bytes, one more than the 3-byte request header.
            get { return _len + 1; }
        }
        public override int FrameNumber
        {
            get { return _frameNr; }
        }
        public override int FrameCount
        {
            get { return _FrameCount; }
        }
        public override bool ResponseExpected
        {
            get { return true; }
        }
        public override bool ValidationDone
        {
            get { return _validationDone; }
        }
        public override byte TargetAddr
        {
            get { return 0x00; }
        }
        public override bool Send(WelvonixDevice TargetDevice)
        {
            if (!ValidationDone)
            {
                // Once connected, spins without sleeping until IsBusy is false, then writes.
                if (TargetDevice.IsConnected)
                {
                    while (TargetDevice.IsBusy) ;
                    TargetDevice.Write(RawData);
                    return true;
                }
            }
            return false;
        }
        public override eCommunicationErrors ValidateResponse(byte[] ReceivedData)
        {
            // 0xB9 in the first byte means NAK; otherwise the second byte must echo 0x70, so the
            // reply needs at least two bytes.
            if (ReceivedData[0] == 0xb9)
            {
                ErrorCount++;
                return eCommunicationErrors.CommandNAK;
            }
            if (ReceivedData[1] != this.Command)
            {
                ErrorCount++;
                return eCommunicationErrors.InvalidFrame;
            }
            return eCommunicationErrors.None;
        }
    }
}
