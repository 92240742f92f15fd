/*
 * Sends command code 0xAD with only a checksum after it, and takes a signed angle from the reply.
 * RawData never includes the Angle field, so Angle serves only to hold the value read back,
 * starting at 0. ValidateResponse returns InvalidCRC, CommandNAK, None or InvalidFrame. It accepts
 * a status only together with an echo of 0xAD in byte 1.
 */
using System.Collections.Generic;
using System.Linq;
using WellaVan.Util;
using WellaVan.Device.Communication;


namespace WellaVan.Device.RS232.C5580_Peltebex_Tester.CMD
{
    public class CMD_Test_SetRotationMinAngle : Command_Base
    {
        private const byte _cmd = 0xAD;
        private byte _len = PeltebexTestCommand.GetLength(_cmd);
        private byte _responseLen = PeltebexTestCommand.GetResponseLength(_cmd);
        private bool _validationDone = false;
        /// <summary>
        /// Zero until an ACK for 0xAD supplies a value in byte 2.
        /// </summary>
        private sbyte _angle = 0;
        private List<byte> _cmdData;

        public override byte Command
        {
            get { return _cmd; }
        }

        public sbyte Angle
        {
            get
            { return _angle; }
            set
            { _angle = value; }
        }

        public override byte Length
        {
            get { return _len; }
        }

        /// <summary>
        /// Builds the frame again and returns its second and last byte, the checksum.
        /// </summary>
        public override byte CRC
        {
            get { return RawData.Last(); }
        }

        public override int ResponseLength
        {
            get { return _responseLen; }
        }

        /// <summary>
        /// The frame is always [0xAD, checksum of 0xAD], whatever Angle holds.
        /// </summary>
        public override List<byte> RawData
        {
            get
            {
                _cmdData = new List<byte>();
                _cmdData.Add(_cmd);
                byte c = WellaVan.Util.CRC.GetCRC(_cmdData);
                _cmdData.Add(c);
                return _cmdData;
            }
        }

        public override bool Send(Interface.WelvonixDevice TargetDevice)
        {
            TargetDevice.Write(RawData);
            return true;
        }

        public override eCommunicationErrors ValidateResponse(byte[] ReceivedData)
        {
            // Returning here leaves ErrorCount and ValidationDone unchanged.
            if (ReceivedData.Length < 1)
                return eCommunicationErrors.InvalidFrame;

            _validationDone = true;

            // A failed checksum is counted before the status byte is considered.
            if (!WellaVan.Util.CRC.isCRCValid(ReceivedData))
            {
                ErrorCount++;
                return eCommunicationErrors.InvalidCRC;
            }
            if (ReceivedData[0] == (byte)PeltebexTestCommand.eCommunicationStatus.RESPONSE_NAK && ReceivedData[1] == Command)
            {
                ErrorCount++;
                return eCommunicationErrors.CommandNAK;
            }
            if (ReceivedData[0] == (byte)PeltebexTestCommand.eCommunicationStatus.RESPONSE_ACK && ReceivedData[1] == Command)
            {
                // Byte 2 is reinterpreted as signed: 0xFB becomes -5 and 0x05 stays 5.
                Angle = (sbyte)ReceivedData[2];
                return eCommunicationErrors.None;
            }

            // Reached by any reply whose status or echoed command does not match.
            ErrorCount++;
            return eCommunicationErrors.InvalidFrame;
        }
        public override int FrameNumber
        {
            get
            {
                return 1;
            }
        }

        public override int FrameCount
        {
            get
            {
                return 1;
            }
        }

        public override bool ResponseExpected
        {
            get
            {
                return true;
            }
        }

        public override bool ValidationDone
        {
            get
            {
                return _validationDone;
            }
        }

        public override byte TargetAddr
        {
            get
            {
                return 0x00;
            }
        }
    }
}
