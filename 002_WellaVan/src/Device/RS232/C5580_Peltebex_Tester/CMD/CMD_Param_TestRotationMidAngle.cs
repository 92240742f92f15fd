/*
 * Sends one unsigned angle byte under command code 0x9E and checks the reply. RawData rebuilds
 * [0x9E, angle, checksum] on every read, so a value set through Angle after construction is what
 * goes out next. ValidateResponse checks the checksum first. It then accepts only a NAK or an ACK
 * whose byte 1 repeats 0x9E, and on ACK copies byte 2 into Angle. The frame and reply sizes come
 * from the PeltebexTestCommand tables.
 */
using System.Collections.Generic;
using System.Linq;
using WellaVan.Util;

namespace WellaVan.Device.RS232.C5580_Peltebex_Tester.CMD
{
    public class CMD_Param_TestRotationMidAngle : Communication.Command_Base
    {
        private const byte _cmd = 0x9E;

        private byte _angle;
        private List<byte> _cmdData;
        /// <summary>
        /// Sizes are taken from the tables using this class's command code. _len is used here only
        /// as an initial list capacity.
        /// </summary>
        private byte _len = PeltebexTestCommand.GetLength(_cmd);
        private byte _responseLen = PeltebexTestCommand.GetResponseLength(_cmd);
        private bool _validationDone = false;

        /// <summary>
        /// The argument is cast to a byte; callers should stay within 0 to 255.
        /// </summary>
        public CMD_Param_TestRotationMidAngle(int Angle)
        {
            _angle = (byte)Angle;
        }
        public byte Angle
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
        /// Returns the checksum by building the frame again and taking its last element.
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

        /// <summary>
        /// Example: an Angle of 45 (0x2D) gives the three bytes [0x9E, 0x2D, checksum over 0x9E and
        /// 0x2D].
        /// </summary>
        public override List<byte> RawData
        {
            get
            {
                _cmdData = new List<byte>(_len);
                _cmdData.Add(_cmd);
                _cmdData.Add(_angle);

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
            // Empty input leaves both ErrorCount and ValidationDone untouched.
            if (ReceivedData.Length < 1)
                return Communication.eCommunicationErrors.InvalidFrame;

            _validationDone = true;

            // A bad checksum is counted and returned before the status byte is looked at.
            if (!WellaVan.Util.CRC.isCRCValid(ReceivedData))
            {
                ErrorCount++;
                return Communication.eCommunicationErrors.InvalidCRC;
            }
            // A status byte alone is not enough: byte 1 must also equal 0x9E, or the reply ends as
            // InvalidFrame.
            if (ReceivedData[0] == (byte)PeltebexTestCommand.eCommunicationStatus.RESPONSE_NAK && ReceivedData[1] == Command)
            {
                ErrorCount++;
                return Communication.eCommunicationErrors.CommandNAK;

            }
            if (ReceivedData[0] == (byte)PeltebexTestCommand.eCommunicationStatus.RESPONSE_ACK && ReceivedData[1] == Command)
            {
                // Byte 2 of an acknowledged reply overwrites the angle held here.
                Angle = ReceivedData[2];
                return Communication.eCommunicationErrors.None;
            }

            ErrorCount++;
            return Communication.eCommunicationErrors.InvalidFrame;
        }
        /// <summary>
        /// Single-frame exchange, so both FrameNumber and FrameCount are 1.
        /// </summary>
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
