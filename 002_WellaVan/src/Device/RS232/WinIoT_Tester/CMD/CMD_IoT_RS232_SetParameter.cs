/*
 * Sends a parameter block of up to 61 bytes in one frame with command byte 0x75 and records a
 * status byte from the reply. The constructor checks the block size, sets Length to three plus
 * that size and keeps the list. RawData lays out the command, length, payload and checksum in the
 * 64-byte buffer on each read. Send writes that buffer to a connected, idle device.
 * ValidateResponse rejects a NAK or a reply that does not echo the command, then stores reply byte
 * 3 in NewState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WellaVan.Device.Communication;
using WellaVan.Interface;

namespace WellaVan.Device.RS232.WinIoT_Tester.CMD
{
    public class CMD_IoT_RS232_SetParameter : Command_Base
    {
        #region Fields
        const byte _cmd = 0x75;
        private const byte _frameSize = 64;
        private const byte _overhead = 3;
        /// <summary>
        /// 64 - 3 = 61; refusing any larger payload in the constructor keeps the checksum index in
        /// RawData inside the 64-byte buffer.
        /// </summary>
        private const int _maxDataFramePayload = (_frameSize - _overhead);

        private ushort _frameNr = 0;
        /// <summary>
        /// This starting value of 4 only sizes the list capacity in the constructor; the payload
        /// count then replaces it.
        /// </summary>
        private byte _len = (1 + _overhead);
        private byte _crc = 0x00;
        private List<byte> _cmdData;
        private List<byte> _payloadData;
        private int _FrameCount;
        private bool _validationDone;
        #endregion

        private eWinIoT_UART_TargetStatus _newTargetStatus = eWinIoT_UART_TargetStatus.Unknown;

        public CMD_IoT_RS232_SetParameter(List<byte> ParameterData)
        {
            // One frame holds at most 61 payload bytes; a longer block is refused here, to the caller.
            if (ParameterData.Count > _maxDataFramePayload) throw new ArgumentOutOfRangeException("ParameterData");
            // The capacity comes from the field's starting value, but the loop fills all 64 places
            // either way.
            _cmdData = new List<byte>(_len);
            for (int i = 0; i < _frameSize; i++) _cmdData.Add(0x00);

            // Length counts overhead plus payload, e.g. 5 parameter bytes give 3 + 5 = 8.
            _len = (byte)((0 + _overhead) + ParameterData.Count());
            _frameNr = 0;
            _FrameCount = 1;
            _validationDone = false;
            // The caller's list is kept, not copied, so RawData and Payload read it as it is at
            // that moment, while Length keeps the count taken above.
            _payloadData = ParameterData;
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
        public List<byte> Payload
        {
            get { return _payloadData; }
        }
        public override List<byte> RawData
        {
            get
            {
                _cmdData[0] = _cmd;
                _cmdData[1] = _len;
                int pnt;
                // Payload fills bytes 2 onward, and after the loop pnt equals the payload count,
                // so the checksum lands right behind it. With 5 bytes, the payload sits at 2 to 6
                // and the checksum at 7, for a frame length of 8. With 61 bytes the checksum takes
                // index 63, the last slot. An empty list puts it at 2.
                for (pnt = 0; pnt < _payloadData.Count; pnt++)
                {
                    _cmdData[2 + pnt] = _payloadData[pnt];
                }
                _cmdData[2 + pnt] = _crc;
               return _cmdData;
            }
        }
        public override int ResponseLength
        {
            // One byte more than the request, e.g. 8 + 1 = 9 for five parameter bytes.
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
            get { return _newTargetStatus; }
        }
        public override bool Send(WelvonixDevice TargetDevice)
        {
            // ValidationDone is not set anywhere in this class, so sending depends only on the
            // device being connected.
            if (!ValidationDone)
            {
                if (TargetDevice.IsConnected)
                {
                    while (TargetDevice.IsBusy) ;
                    // Written only after the device stops being busy; the full 64-byte list goes
                    // out, with the frame in its first Length bytes.
                    TargetDevice.Write(RawData);
                    return true;
                }
            }
            return false;
        }
        public override eCommunicationErrors ValidateResponse(byte[] ReceivedData)
        {
            // A first byte of 0xb9 is taken as a NAK before byte 1 is examined; every rejection
            // increments the inherited ErrorCount.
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
			// The stored status comes from the reply, not from the parameters sent; the reply
			// needs at least four bytes, and the cast takes any byte value.
			_newTargetStatus = (eWinIoT_UART_TargetStatus)ReceivedData[3];
            return eCommunicationErrors.None;
        }
    }
}
