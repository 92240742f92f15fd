/*
 * Asks the target to take a new status, sent as one payload byte in a single frame with command
 * byte 0x73. The constructor keeps the requested status and fixes Length at four. RawData writes
 * the command, length, status and checksum into bytes 0 to 3 of a 64-byte list. Send writes that
 * list to a connected, idle device. ValidateResponse checks the reply and then replaces the stored
 * status with reply byte 3, so NewState shows the requested value before a reply and the replied
 * value after one.
 */
using System.Collections.Generic;
using WellaVan.Device.Communication;
using WellaVan.Interface;

namespace WellaVan.Device.RS232.WinIoT_Tester.CMD
{
    public class CMD_IoT_RS232_SetStatus : Command_Base
    {
        #region Fields
        const byte _cmd = 0x73;
        private const byte _frameSize = 64;
        private const byte _overhead = 3;
        private const int _maxDataFramePayload = (_frameSize - _overhead);

        private ushort _frameNr = 0;
        /// <summary>
        /// Three header bytes plus one status byte gives 4; the constructor assigns the same value
        /// again.
        /// </summary>
        private byte _len = (0 + _overhead + 1);
        private byte _crc = 0x00;
        private List<byte> _cmdData;
        private int _FrameCount;
        private bool _validationDone;
        #endregion

        private eWinIoT_UART_TargetStatus _newtargetState = eWinIoT_UART_TargetStatus.Unknown;

        public CMD_IoT_RS232_SetStatus(eWinIoT_UART_TargetStatus NewTargetState)
        {
            // The list is first sized for 4 bytes, then the loop grows it to 64 zeros so indexes 0
            // to 3 exist.
            _cmdData = new List<byte>(_len);
            for (int i = 0; i < _frameSize; i++) _cmdData.Add(0x00);

            _len = (0 + _overhead + 1);
            _frameNr = 0;
            _FrameCount = 1;
            // This is the value RawData sends, at least until ValidateResponse overwrites it.
            _newtargetState = NewTargetState;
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
                _cmdData[0] = _cmd;
                _cmdData[1] = _len;
                // The status byte sits between length and checksum, so bytes 0 to 3 read command,
                // 4, status, checksum.
                _cmdData[2] = (byte)_newtargetState;
                _cmdData[3] = _crc;
                return _cmdData;
            }
        }
        public override int ResponseLength
        {
            // 4 + 1 = 5 bytes expected back.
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
        public eWinIoT_UART_TargetStatus NewState
        {
            get { return _newtargetState; }
        }
        public override bool Send(WelvonixDevice TargetDevice)
        {
            // ValidationDone never turns true in this class, so a connected device gets the frame
            // each time Send is called.
            if (!ValidationDone)
            {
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
            // The NAK check runs first, and both failure paths raise the ErrorCount from the base
            // class by one without touching the stored status.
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
			// From here on, NewState reports reply byte 3 rather than the status passed to the
			// constructor; the reply must be at least four bytes long, and the cast accepts any
			// byte.
			_newtargetState = (eWinIoT_UART_TargetStatus)ReceivedData[3];
            return eCommunicationErrors.None;
        }
    }
}
