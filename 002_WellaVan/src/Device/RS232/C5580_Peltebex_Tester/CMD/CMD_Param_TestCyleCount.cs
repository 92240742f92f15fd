/*
 * Sends one count byte under command code 0x91 and checks the device's reply. RawData builds the
 * frame from the current field each time it is read, and Send writes that list to the device.
 * ValidateResponse accepts an ACK whose byte 1 echoes 0x91 and takes byte 2 as the new count, so
 * after a good exchange the object holds what the device reports. Length and ResponseLength come
 * from the PeltebexTestCommand tables, looked up by command code.
 */
using System.Collections.Generic;
using System.Linq;
using WellaVan.Util;

namespace WellaVan.Device.RS232.C5580_Peltebex_Tester.CMD
{
    public class CMD_Param_TestCyleCount : Communication.Command_Base
    {
        private const byte _cmd = 0x91;

        private byte _count;
        private List<byte> _cmdData;
        /// <summary>
        /// Both sizes are looked up once per instance from the command code. RawData uses _len only
        /// as the list's starting capacity.
        /// </summary>
        private byte _len = PeltebexTestCommand.GetLength(_cmd);
        private byte _responseLen = PeltebexTestCommand.GetResponseLength(_cmd);
        private bool _validationDone = false;

        /// <summary>
        /// The int argument is narrowed to one byte, so only 0 to 255 pass through unchanged.
        /// </summary>
        public CMD_Param_TestCyleCount(int TestCycleCount)
        {
            _count = (byte)TestCycleCount;
        }
        public byte TestCycleCount
        {
            get
            {
                return _count;
            }
            set
            {
                _count = value;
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
        /// Rebuilds the whole frame just to read its last byte, which is the checksum appended by
        /// RawData.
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
        /// Because the frame is rebuilt on every read, a change made through TestCycleCount after
        /// construction reaches the next frame. Example: a count of 5 gives [0x91, 0x05, checksum
        /// over those two bytes].
        /// </summary>
        public override List<byte> RawData
        {
            get
            {
                _cmdData = new List<byte>(_len);
                _cmdData.Add(_cmd);
                _cmdData.Add(_count);

                byte c = WellaVan.Util.CRC.GetCRC(_cmdData);
                _cmdData.Add(c);

                return _cmdData;
            }
        }

        public override bool Send(Interface.WelvonixDevice TargetDevice)
        {
            // Returns true as soon as Write returns. Whether the device accepted the frame is only
            // known from ValidateResponse.
            TargetDevice.Write(RawData);
            return true;
        }

        public override Communication.eCommunicationErrors ValidateResponse(byte[] ReceivedData)
        {
            // An empty reply is rejected without touching ErrorCount or ValidationDone.
            if (ReceivedData.Length < 1)
                return Communication.eCommunicationErrors.InvalidFrame;

            _validationDone = true;

            // The checksum is tested before any other byte is read, so a corrupted ACK is never
            // taken as success.
            if (!WellaVan.Util.CRC.isCRCValid(ReceivedData))
            {
                ErrorCount++;
                return Communication.eCommunicationErrors.InvalidCRC;
            }
            // Byte 0 carries the ACK/NAK status and byte 1 must echo 0x91. A status for another
            // command falls through to InvalidFrame.
            if (ReceivedData[0] == (byte)PeltebexTestCommand.eCommunicationStatus.RESPONSE_NAK && ReceivedData[1] == Command)
            {
                ErrorCount++;
                return Communication.eCommunicationErrors.CommandNAK;

            }
            if (ReceivedData[0] == (byte)PeltebexTestCommand.eCommunicationStatus.RESPONSE_ACK && ReceivedData[1] == Command)
            {
                // Byte 2 of an acknowledged reply replaces the stored count.
                TestCycleCount = ReceivedData[2];
                return Communication.eCommunicationErrors.None;
            }

            ErrorCount++;
            return Communication.eCommunicationErrors.InvalidFrame;
        }
        /// <summary>
        /// The exchange is a single frame, so FrameNumber and FrameCount both report 1.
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
