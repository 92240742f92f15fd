/*
 * Sends command byte 0x42 to the touch controller and checks the acknowledgement. RawData gives
 * the three-byte request 0x02, 0x42, 0x03, Send writes it, and the caller passes the reply to
 * ValidateResponse. ValidateResponse succeeds only on 0x02, 0x42, 0x06, 0x03. Apart from the
 * validation flag, no state is kept.
 */
using WellaVan.Device.Communication;
using WellaVan.Interface;
using System;
using System.Collections.Generic;

namespace WellaVan.Device.RS232.KT18600_Medical_Touchcontroller.CMD
{
    public class CMD_SetCalibrationMinMin : Command_Base
    {
        private const byte _cmd = 0x42;
        private const byte _len = 0x03;
        /// <summary>
        /// The reply must be at least four bytes: 0x02, the command echo, 0x06 and 0x03. Later
        /// bytes are not read.
        /// </summary>
        private const int _responseLen = 4;
        private bool _validationDone = false;
        public override byte Command
        {
            get
            {
                return _cmd;
            }
        }
        public override byte Length
        {
            get
            {
                return _len;
            }
        }
        public override byte CRC
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public override int ResponseLength
        {
            get { return _responseLen; }
        }

        public override List<byte> RawData
        {
            get
            {
                List<byte> ret = new List<byte>(Length);

                ret.Add(0x02);
                ret.Add(_cmd);
                ret.Add(0x03);

                return ret;
            }
        }

        public override bool Send(WelvonixDevice TargetDevice)
        {
            // Always true; only ValidateResponse judges the exchange.
            TargetDevice.Write(RawData);
            return true;
        }

        public override eCommunicationErrors ValidateResponse(byte[] ReceivedData)
        {
            // Set first, so validation counts as done even when the reply is too short.
            _validationDone = true;

            // Bytes are checked in order and the first mismatch wins: the echo at byte 1 yields
            // CommandNAK, and any other mismatch yields InvalidFrame.
            if (ReceivedData.Length < _responseLen)
                return eCommunicationErrors.InvalidFrameLength;
            else if (ReceivedData[0] != 0x02)
                return eCommunicationErrors.InvalidFrame;
            else if (ReceivedData[1] != _cmd)
                return eCommunicationErrors.CommandNAK;
            else if (ReceivedData[2] != 0x06)
                return eCommunicationErrors.InvalidFrame;
            else if (ReceivedData[3] != 0x03)
                return eCommunicationErrors.InvalidFrame;
            else
                return eCommunicationErrors.None;
        }

        /// <summary>
        /// One frame, a reply is expected, and the target address is 0.
        /// </summary>
        public override int FrameNumber
        {
            get { return 1; }
        }

        public override int FrameCount
        {
            get { return 1; }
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
            get { return 0; }
        }
    }
}
