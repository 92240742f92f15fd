/*
 * Sends a signed angle under command code 0xAA and checks the reply more strictly than the
 * parameter commands. RawData writes the angle as its two's-complement byte between the command
 * code and a checksum. ValidateResponse first demands a minimum reply length, then tests the
 * checksum, a NAK status, the echoed command and finally an ACK. On ACK it takes byte 2 back as a
 * signed angle.
 */
using System.Collections.Generic;
using System.Linq;
using WellaVan.Util;

namespace WellaVan.Device.RS232.C5580_Peltebex_Tester.CMD
{
    public class CMD_Test_SetRotationAngle : Communication.Command_Base
    {
        private const byte _cmd = 0xAA;

        private sbyte _angle;
        private List<byte> _cmdData;
        private byte _len = PeltebexTestCommand.GetLength(_cmd);
        private byte _responseLen = PeltebexTestCommand.GetResponseLength(_cmd);
        private bool _validationDone = false;

        /// <summary>
        /// The int argument is narrowed to a signed byte, so the usable range is -128 to 127.
        /// </summary>
        public CMD_Test_SetRotationAngle(int Angle)
        {
            _angle = (sbyte)Angle;
        }
        public sbyte Angle
        {
            get
            {
                return _angle;
            }
            set
            {
                _angle = value;
            }
        }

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

        /// <summary>
        /// Rebuilds the frame and returns its trailing checksum byte.
        /// </summary>
        public override byte CRC
        {
            get { return RawData.Last(); }
        }
        public override int ResponseLength
        {
            get
            {
                return _responseLen;
            }
        }

        public override List<byte> RawData
        {
            get
            {
                _cmdData = new List<byte>(_len);
                _cmdData.Add(_cmd);
                // The signed value is sent as its bit pattern: -10 becomes 0xF6, while 10 stays
                // 0x0A.
                _cmdData.Add((byte)_angle);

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

        public override Communication.eCommunicationErrors ValidateResponse(byte[] ReceivedData)
        {
            // An empty reply returns InvalidFrame without counting an error.
            if (ReceivedData.Length < 1)
                return Communication.eCommunicationErrors.InvalidFrame;

            // A reply must be at least one byte longer than _len. For example, if _len were 3, a
            // 3-byte reply would be counted and rejected as InvalidFrameLength.
            if (ReceivedData.Length < _len + 1)
            {
                ErrorCount++;
                return Communication.eCommunicationErrors.InvalidFrameLength;
            }

            // Set only after the length check passes, so short replies leave ValidationDone false.
            _validationDone = true;

            if (!WellaVan.Util.CRC.isCRCValid(ReceivedData))
            {
                ErrorCount++;
                return Communication.eCommunicationErrors.InvalidCRC;
            }
            // Any NAK is reported as CommandNAK, whatever byte 1 holds.
            if (ReceivedData[0] == (byte)PeltebexTestCommand.eCommunicationStatus.RESPONSE_NAK)
            {
                ErrorCount++;
                return Communication.eCommunicationErrors.CommandNAK;

            }
            // A reply that echoes a different command code is counted and returned as
            // UnexpectedResponse rather than InvalidFrame.
            if (ReceivedData[1] != Command)
            {
                ErrorCount++;
                return Communication.eCommunicationErrors.UnexpectedResponse;
            }
            if (ReceivedData[0] == (byte)PeltebexTestCommand.eCommunicationStatus.RESPONSE_ACK)
            {
                // Byte 2 is reinterpreted as signed, so 0xF6 is stored as -10.
                Angle = (sbyte)ReceivedData[2];
                return Communication.eCommunicationErrors.None;
            }

            // Reached when the status byte is neither ACK nor NAK.
            ErrorCount++;
            return Communication.eCommunicationErrors.InvalidFrame;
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
