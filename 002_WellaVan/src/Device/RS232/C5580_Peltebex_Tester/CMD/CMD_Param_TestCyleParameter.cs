/*
 * Sends one cycle's settings under command code 0x92: the cycle index, angle, push position and a
 * 16-bit duration. RawData packs these into a frame ending in a checksum, Send writes it, and
 * ValidateResponse checks the reply. Every property can still be changed after construction,
 * because the frame is rebuilt from the fields on each read. An acknowledged reply that echoes
 * 0x92 stores its byte 2 back into Index; the other fields keep the values they were given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WellaVan.Util;

namespace WellaVan.Device.RS232.C5580_Peltebex_Tester.CMD
{
    public class CMD_Param_TestCyleParameter : Communication.Command_Base
    {
        private const byte _cmd = 0x92;

        private byte _cycleIdx;
        private byte _angle;
        private ePeltebexTesterPush _pushPosition;
        private UInt16 _duration;
        private List<byte> _cmdData;
        private byte _len = PeltebexTestCommand.GetLength(_cmd);
        private byte _responseLen = PeltebexTestCommand.GetResponseLength(_cmd);
        private bool _validationDone = false;

        /// <summary>
        /// Index and Angle are narrowed to a byte and the duration to an unsigned 16-bit value.
        /// Arguments above 255 or 65535 therefore do not survive unchanged.
        /// </summary>
        public CMD_Param_TestCyleParameter(int TestCycleNr, int Angle, ePeltebexTesterPush PushPosition, int DurationInMSeconds)
        {
            _cycleIdx = (byte)TestCycleNr;
            _angle = (byte)Angle;
            _pushPosition = PushPosition;
            _duration = (UInt16)DurationInMSeconds;
        }
        public byte Index
        {
            get
            {
                return _cycleIdx;
            }
            set
            {
                _cycleIdx = value;
            }
        }
        public ePeltebexTesterPush PushPosition
        {
            get
            {
                return _pushPosition;
            }
            set
            {
                _pushPosition = value;
            }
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
        public ushort DurationInMSeconds
        {
            get
            {
                return _duration;
            }
            set
            {
                _duration = value;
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
        /// Reads the last byte of a freshly built frame, which is the checksum.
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
        /// The frame is laid out as command, index, angle, push position, duration high byte,
        /// duration low byte, checksum: seven bytes in all.
        /// </summary>
        public override List<byte> RawData
        {
            get
            {
                _cmdData = new List<byte>(_len);
                _cmdData.Add(_cmd);
                _cmdData.Add(_cycleIdx);
                _cmdData.Add(_angle);
                // The enum is sent as its numeric value, cast to one byte.
                _cmdData.Add((byte)_pushPosition);
                // The duration goes most significant byte first. For example, 1500 ms is 0x05DC,
                // so 0x05 is sent, then 0xDC.
                _cmdData.Add((byte)((_duration >> 8) & 0xFF));
                _cmdData.Add((byte)(_duration & 0xFF));

                // The checksum covers all six bytes added so far and is appended last, which is
                // where CRC reads it.
                byte c = WellaVan.Util.CRC.GetCRC(_cmdData);
                _cmdData.Add(c);

                return _cmdData;
            }
        }

        /// <summary>
        /// Writes the frame and reports true in every case; the outcome is only known from
        /// ValidateResponse.
        /// </summary>
        public override bool Send(Interface.WelvonixDevice TargetDevice)
        {
            TargetDevice.Write(RawData);
            return true;
        }

        public override Communication.eCommunicationErrors ValidateResponse(byte[] ReceivedData)
        {
            if (ReceivedData.Length < 1)
                return Communication.eCommunicationErrors.InvalidFrame;

            // Set only once the reply is non-empty, so an empty reply leaves ValidationDone false
            // and ErrorCount unchanged.
            _validationDone = true;

            if (!WellaVan.Util.CRC.isCRCValid(ReceivedData))
            {
                ErrorCount++;
                return Communication.eCommunicationErrors.InvalidCRC;
            }
            // Byte 0 is the ACK/NAK status and byte 1 must repeat 0x92. A reply naming another
            // command is counted as an error and ends as InvalidFrame.
            if (ReceivedData[0] == (byte)PeltebexTestCommand.eCommunicationStatus.RESPONSE_NAK && ReceivedData[1] == Command)
            {
                ErrorCount++;
                return Communication.eCommunicationErrors.CommandNAK;

            }
            if (ReceivedData[0] == (byte)PeltebexTestCommand.eCommunicationStatus.RESPONSE_ACK && ReceivedData[1] == Command)
            {
                // The device's byte 2 overwrites the cycle index, so a later RawData read sends
                // the echoed value.
                Index = ReceivedData[2];
                return Communication.eCommunicationErrors.None;
            }

            ErrorCount++;
            return Communication.eCommunicationErrors.InvalidFrame;
        }
        /// <summary>
        /// This is a single-frame command: FrameNumber and FrameCount are both 1, and
        /// ResponseExpected is always true.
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

        /// <summary>
        /// Every frame is addressed to 0x00.
        /// </summary>
        public override byte TargetAddr
        {
            get
            {
                return 0x00;
            }
        }
    }
}
