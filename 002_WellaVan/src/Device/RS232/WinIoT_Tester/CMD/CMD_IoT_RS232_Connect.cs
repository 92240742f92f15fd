/*
 * Builds a single-frame connect request with command byte 0x71 and no payload, sends it, and
 * checks the reply. The constructor fills a 64-byte list with zeros. RawData writes the command,
 * length and checksum bytes into its first three places each time it is read. Send hands that list
 * to the device once the device is connected and no longer busy. ValidateResponse then rejects a
 * reply whose first byte is 0xb9 or whose second byte does not echo the command.
 */
using System.Collections.Generic;
using WellaVan.Device.Communication;
using WellaVan.Interface;

namespace WellaVan.Device.RS232.WinIoT_Tester.CMD
{
    public class CMD_IoT_RS232_Connect : Command_Base
    {
        #region Fields
        const byte _cmd = 0x71;
        private const byte _frameSize = 64;
        private const byte _overhead = 3;
        /// <summary>
        /// Largest payload one 64-byte frame can carry after the three header bytes: 64 - 3 = 61.
        /// </summary>
        private const int _maxDataFramePayload = (_frameSize - _overhead);

        private ushort _frameNr = 0;
        /// <summary>
        /// Frame length here is just the command, length and checksum bytes, 3 in all;
        /// ResponseLength adds one to it.
        /// </summary>
        private byte _len = (0 + _overhead); // excluding payload
        private byte _crc = 0x00;
        private List<byte> _cmdData;
        private int _FrameCount;
        private bool _validationDone;
        #endregion

        public CMD_IoT_RS232_Connect()
        {
            // The capacity argument is only a starting size; the loop grows the list to 64 zero
            // bytes, so RawData can assign indexes 0 to 2 without adding.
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
                // The header is rewritten on every read, and bytes past index 2 are not touched
                // here, so they keep the zeros set in the constructor.
                _cmdData[0] = _cmd;
                _cmdData[1] = _len;
                _cmdData[2] = _crc;
                return _cmdData;
            }
        }
        public override int ResponseLength
        {
            // The expected reply is one byte longer than the request, 3 + 1 = 4 here.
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
            // Nothing in this class sets ValidationDone after construction, so whether a write
            // happens depends on the connection; a disconnected device gives false and nothing is
            // written.
            if (!ValidationDone)
            {
                if (TargetDevice.IsConnected)
                {
                    while (TargetDevice.IsBusy) ;
                    // Reached only after the busy wait above ends; the whole 64-byte list is
                    // passed on, with the 3 frame bytes at its start.
                    TargetDevice.Write(RawData);
                    return true;
                }
            }
            return false;
        }
        public override eCommunicationErrors ValidateResponse(byte[] ReceivedData)
        {
            // The NAK test comes first, so a reply starting with 0xb9 gives CommandNAK whatever
            // its second byte is. Each failure adds one to the ErrorCount inherited from the base
            // class. Any other reply must hold at least two bytes, or the index throws.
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
