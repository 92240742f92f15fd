/*
 * Asks the target for its status with command byte 0x72 in a single frame without payload and
 * stores the status byte from the reply. The constructor zero-fills a 64-byte list, and RawData
 * writes the command, length and checksum into its first three bytes on each read. Send passes the
 * list to a connected device after waiting for it to stop being busy. Status holds Unknown until
 * ValidateResponse accepts a reply, and it then holds reply byte 3.
 */
using System.Collections.Generic;
using WellaVan.Device.Communication;
using WellaVan.Interface;

namespace WellaVan.Device.RS232.WinIoT_Tester.CMD
{
    public class CMD_IoT_RS232_GetStatus : Command_Base
    {
        #region Fields
        const byte _cmd = 0x72;
        private const byte _frameSize = 64;
        private const byte _overhead = 3;
        private const int _maxDataFramePayload = (_frameSize - _overhead);

        private ushort _frameNr = 0;
        private byte _len = (0 + _overhead); // excluding payload
        private byte _crc = 0x00;
        private List<byte> _cmdData;
        private int _FrameCount;
        private bool _validationDone;
        #endregion

        /// <summary>
        /// Only a reply with a matching command echo updates this; a NAK or a mismatch keeps
        /// whatever value it had.
        /// </summary>
        private eWinIoT_UART_TargetStatus _targetStatus = eWinIoT_UART_TargetStatus.Unknown;

        public CMD_IoT_RS232_GetStatus()
        {
            // The capacity given is 3, but the loop adds all 64 zero bytes, so the list is full
            // before RawData indexes it.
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
                // Each read stamps the three header bytes again; Length 3 means only bytes 0 to 2
                // form the frame.
                _cmdData[0] = _cmd;
                _cmdData[1] = _len;
                _cmdData[2] = _crc;
                return _cmdData;
            }
        }
        public override int ResponseLength
        {
            // Expected reply size is 3 + 1 = 4 bytes, up to the status byte at index 3.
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
        public eWinIoT_UART_TargetStatus Status
        {
            get { return _targetStatus; }
        }
        public override bool Send(WelvonixDevice TargetDevice)
        {
            // ValidationDone stays false here, so a connected device always gets the write and
            // true is returned; a disconnected one gets nothing and false.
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
            // The NAK test comes before the echo test, so a reply starting with 0xb9 is CommandNAK
            // even if byte 1 also differs. Both failures add one to the ErrorCount from the base
            // class.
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
            // At this point byte 1 equals 0x72, and the reply needs at least four bytes; the enum
            // cast does not check that the byte names a defined status.
            _targetStatus = (eWinIoT_UART_TargetStatus)ReceivedData[3];
            return eCommunicationErrors.None;
        }
    }
}
