/*
 * Writes a 16-bit PWM value to the tester under the WRITE_ROTATION_MIN_PWM_VALUE command ID and
 * checks the acknowledgement. RawData lays out command byte, high byte, low byte and a
 * WellaVan.Util.CRC checksum, built anew on every read. Send transmits that list, and the CRC
 * property rebuilds it to read the last byte. ValidateResponse checks the reply's checksum, then
 * its status together with the echoed command, counting each failure in the base class's
 * ErrorCount. An ACK returns success without changing PWMValue.
 */
using System;
using System.Collections.Generic;
using WellaVan.Util;
using WellaVan.Interface;
using WellaVan.Device.Communication;
using System.Linq;

namespace WellaVan.Device.RS232.C5580_Peltebex_Tester.CMD
{
    /////////////////////////////////////////////////////////////////////////
    //CMD_Calib_SetRotationMinPWMValue
    /////////////////////////////////////////////////////////////////////////
    //length of frame = 4
    //cmd = 0x61
    /////////////////////////////////////////////////////////////////////////
    //Answer :
    //ctrl = 0xBA ou 0xB9
    //cmd = 0x61
    /////////////////////////////////////////////////////////////////////////
    public class CMD_Calib_SetRotationMinPWMValue : Command_Base
    {
        #region Fixed member
        private const byte _cmd = (byte)PeltebexTestCommand.eCommandID.WRITE_ROTATION_MIN_PWM_VALUE;
        /// <summary>
        /// Command-table length, reported by Length and used as the list's initial capacity.
        /// </summary>
        private byte _len = PeltebexTestCommand.GetLength((byte)PeltebexTestCommand.eCommandID.WRITE_ROTATION_MIN_PWM_VALUE);
        /// <summary>
        /// Reply size from the same table, surfaced through ResponseLength.
        /// </summary>
        private byte _responseLen = PeltebexTestCommand.GetResponseLength((byte)PeltebexTestCommand.eCommandID.WRITE_ROTATION_MIN_PWM_VALUE);
        /// <summary>
        /// Kept as 16 bits; split into bytes only inside RawData.
        /// </summary>
        private UInt16 _pwmvalue;
        #endregion
        #region Variable member
        private List<byte> _cmdData;
        #endregion

        /// <summary>
        /// A UInt16 parameter, so the full value range reaches the frame intact.
        /// </summary>
        public CMD_Calib_SetRotationMinPWMValue(UInt16 PWMValue) : base()
        {
            _pwmvalue = PWMValue;
        }
        public UInt16 PWMValue
        {
            set { _pwmvalue = value; }
            get { return _pwmvalue; }
        }        

        #region PacketBase Member
        public override byte Command
        {
            get { return (byte)PeltebexTestCommand.eCommandID.WRITE_ROTATION_MIN_PWM_VALUE; }
        }
        public override byte Length
        {
            get { return _len; }
        }
        /// <summary>
        /// Rebuilds the frame to obtain the checksum, staying in step with PWMValue.
        /// </summary>
        public override byte CRC
        {
            get { return RawData.Last();}
        }
        public override Int32 ResponseLength
        {
            get { return _responseLen; }
        }

        public override List<byte> RawData
        {
            get
            {
                _cmdData = new List<byte>(_len);
                _cmdData.Add((byte)PeltebexTestCommand.eCommandID.WRITE_ROTATION_MIN_PWM_VALUE);
                // Most significant byte first: 1000 (0x03E8) yields 0x03.
                _cmdData.Add((byte)((_pwmvalue >> 8) & 0xFF ));
                // Then the least significant byte: 1000 yields 0xE8, so 256 would give 0x01, 0x00.
                _cmdData.Add((byte)(_pwmvalue & 0xFF));
                // Checksum over command and both value bytes, appended as the fourth byte.
                byte _crc = WellaVan.Util.CRC.GetCRC(_cmdData);
                _cmdData.Add(_crc);
                return _cmdData;
            }

        }

        public override bool Send(WelvonixDevice TargetDevice)
        {
            // Builds the frame at send time; true is returned once Write returns, before any
            // reply.
            TargetDevice.Write(this.RawData);
            return true;
        }

        /// <summary>
        /// Set by ValidateResponse for every non-empty reply.
        /// </summary>
        private bool _validationDone = false;
        public override eCommunicationErrors ValidateResponse(byte[] ReceivedData)
        {
            // An empty reply leaves both the flag and ErrorCount as they were.
            if (ReceivedData.Length < 1)
                return eCommunicationErrors.InvalidFrame;

            _validationDone = true;

            if (!WellaVan.Util.CRC.isCRCValid(ReceivedData))
            {
                ErrorCount++;
                return eCommunicationErrors.InvalidCRC;
            }

            // A NAK only counts as CommandNAK when the reply names this command.
            if (ReceivedData[(byte)eDataPos.eSTATUS] == (byte)PeltebexTestCommand.eCommunicationStatus.RESPONSE_NAK &&
                ReceivedData[(byte)eDataPos.eCMD] == Command)
            {
                ErrorCount++;
                return eCommunicationErrors.CommandNAK;
            }
            else if (ReceivedData[(byte)eDataPos.eSTATUS] == (byte)PeltebexTestCommand.eCommunicationStatus.RESPONSE_ACK &&
                ReceivedData[(byte)eDataPos.eCMD] == Command)
            {
                // No payload is read back; PWMValue keeps the sent value.
                return eCommunicationErrors.None;
            }
            else
            {
                //VERY BAD
                ErrorCount++;
                // Anything else, including a wrong command byte, is counted and rejected as
                // invalid.
                return eCommunicationErrors.InvalidFrame;
            }
        }

        /// <summary>
        /// Single-frame command.
        /// </summary>
        public override Int32 FrameNumber
        {
          get { return 1; }
        }
        public override Int32 FrameCount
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
            get { return 0x00; }
        }
        #endregion

    }
}
