/*
 * Builds a one-frame serial command that sets a push position on a tester device, and checks the
 * device's reply. RawData puts together the command byte, the position byte and a CRC each time it
 * is read. Send writes that frame to the target device. ValidateResponse then checks the reply's
 * CRC, status byte, echoed command and echoed position. Each failed check after the empty-reply
 * check increments ErrorCount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WellaVan.Device.Communication;
using WellaVan.Interface;
using WellaVan.Util;

namespace WellaVan.Device.RS232.C5580_Peltebex_Tester.CMD
{
    public class CMD_Test_SetPushPosition : Command_Base
    {
        const byte _cmd = 0xAB; // 171
        List<Byte> _cmdData;
        /// <summary>
        /// Frame and response lengths are looked up by command code when the instance is created.
        /// </summary>
        byte _len = PeltebexTestCommand.GetLength(_cmd);
        byte _responseLen = PeltebexTestCommand.GetResponseLength(_cmd);
        bool _validationDone = false;
        ePeltebexTesterPush _position = ePeltebexTesterPush.Down;

        public CMD_Test_SetPushPosition(ePeltebexTesterPush Position)
        {
            _position = Position;
        }

        public ePeltebexTesterPush Position
        {
            get { return _position; }
            set { _position = value; }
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
            // Reads RawData, so the frame is rebuilt and its last byte is the newly computed CRC.
            get { return RawData.Last(); }
        }

        public override int ResponseLength
        {
            get { return _responseLen; }
        }

        public override List<byte> RawData
        {
            get
            {
                // Rebuilt on every read so a changed Position is picked up; the CRC is computed
                // over the command and position bytes only.
                _cmdData = new List<Byte>(_len); 
                _cmdData.Add(_cmd);
                _cmdData.Add((byte)_position);
                byte _crc = Util.CRC.GetCRC(_cmdData);
                _cmdData.Add(_crc);
                return _cmdData;
            }
        }

        public override bool Send(WelvonixDevice TargetDevice)
        {
            TargetDevice.Write(RawData);
            // Always returns true; the write's outcome is not checked here.
            return true;
        }

        public override eCommunicationErrors ValidateResponse(byte[] ReceivedData)
        {
            // An empty reply is rejected without counting an error or marking validation done.
            if (ReceivedData.Length < 1)
                return eCommunicationErrors.InvalidFrame;

            // Set before the CRC check, so any non-empty reply marks validation done even if it
            // then fails.
            _validationDone = true;
            if (!Util.CRC.isCRCValid(ReceivedData))
            {
                ErrorCount++;
                return eCommunicationErrors.InvalidCRC;
            }

            // NAK is checked before the length check, so a short NAK frame is still reported as
            // CommandNAK.
            if (ReceivedData[0] == (byte)PeltebexTestCommand.eCommunicationStatus.RESPONSE_NAK)
            {
                ErrorCount++;
                return eCommunicationErrors.CommandNAK;
            }

            // Expected layout is status, echoed command, then echoed position.
            if (ReceivedData.Length < 3)
            {
                ErrorCount++;
                return eCommunicationErrors.InvalidFrame;
            }

            if (ReceivedData[1] != Command)
            {
                ErrorCount++;
                return eCommunicationErrors.UnexpectedResponse;
            }

            if (ReceivedData[0] == (byte)PeltebexTestCommand.eCommunicationStatus.RESPONSE_ACK) // command ACK
            {
                // The device must echo the requested position; a mismatch counts as an unexpected
                // response.
                if ((byte)Position != ReceivedData[2])
                {
                    ErrorCount++;
                    return eCommunicationErrors.UnexpectedResponse;
                }

                return eCommunicationErrors.None;
            }

            // Reached for any status byte other than ACK or NAK.
            ErrorCount++;
            return eCommunicationErrors.InvalidFrame;
        }


        public override int FrameNumber
        {
            // A single-frame command, so FrameNumber and FrameCount are both 1.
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
            get { return 0x0; }
        }
    }
}
