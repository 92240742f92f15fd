/*
 * Writes one PWM byte to the tester under the WRITE_PUSH_PWM_VALUE command ID and checks the
 * reply. The constructor takes a byte directly, so the value is sent unchanged. RawData builds a
 * new frame on each read from command byte, value byte and a checksum from WellaVan.Util.CRC. Send
 * writes that frame, and the CRC property rebuilds it to take the last byte. ValidateResponse
 * verifies checksum, status and echoed command, adds each failure to the base class's ErrorCount,
 * and on an ACK stores the device's returned byte in PWMValue.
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
    //CMD_Calib_SetPushPWMValue
    /////////////////////////////////////////////////////////////////////////
    //length of frame = 3
    //cmd = 0x6a
    /////////////////////////////////////////////////////////////////////////
    //Answer :
    //ctrl = 0xBA ou 0xB9
    //cmd = 0x6a
    //value[0]
    //value[1]
    /////////////////////////////////////////////////////////////////////////
    public class CMD_Calib_SetPushPWMValue : Command_Base
    {
        #region Fixed member
        private const byte _cmd = (byte)PeltebexTestCommand.eCommandID.WRITE_PUSH_PWM_VALUE;
        /// <summary>
        /// Frame length from the command table, used for Length and as the list's starting
        /// capacity.
        /// </summary>
        private byte _len = PeltebexTestCommand.GetLength((byte)PeltebexTestCommand.eCommandID.WRITE_PUSH_PWM_VALUE);
        /// <summary>
        /// Expected reply length for this command from the same table.
        /// </summary>
        private byte _responseLen = PeltebexTestCommand.GetResponseLength((byte)PeltebexTestCommand.eCommandID.WRITE_PUSH_PWM_VALUE);
        /// <summary>
        /// Payload byte, overwritten by the device's byte after an ACK.
        /// </summary>
        private byte _pwmvalue;
        #endregion
        #region Variable member
        private List<byte> _cmdData;
        #endregion
        /// <summary>
        /// Takes a byte, so no narrowing happens before the value reaches the frame.
        /// </summary>
        public CMD_Calib_SetPushPWMValue(byte PWMValue) : base()
        {
            _pwmvalue = PWMValue;
        }

        public byte PWMValue
        {
            set { _pwmvalue = value; }
            get { return _pwmvalue; }
        }

        #region PacketBase Member
        public override byte Command
        {
            get { return (byte)PeltebexTestCommand.eCommandID.WRITE_PUSH_PWM_VALUE; }
        }
        public override byte Length
        {
            get { return _len; }
        }
        /// <summary>
        /// Re-derives the frame and returns its final byte, always consistent with the current
        /// PWMValue.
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
                // A fresh list each time RawData is read; capacity is only a hint.
                _cmdData = new List<byte>(_len);
                _cmdData.Add((byte)PeltebexTestCommand.eCommandID.WRITE_PUSH_PWM_VALUE);
                _cmdData.Add(_pwmvalue);
                // Checksum of the first two bytes, appended to make a three-byte frame.
                byte _crc = WellaVan.Util.CRC.GetCRC(_cmdData);
                _cmdData.Add(_crc);
                return _cmdData;
            }

        }

        public override bool Send(WelvonixDevice TargetDevice)
        {
            // Builds the frame from the current value at send time and returns true once Write
            // returns, without reading a reply.
            TargetDevice.Write(this.RawData);
            return true;
        }

        /// <summary>
        /// Becomes true for any non-empty reply handed to ValidateResponse.
        /// </summary>
        private bool _validationDone = false;
        public override eCommunicationErrors ValidateResponse(byte[] ReceivedData)
        {
            // With no bytes there is nothing to check; the flag and ErrorCount stay as they were.
            if (ReceivedData.Length < 1)
                return eCommunicationErrors.InvalidFrame;

            _validationDone = true;

            if (!WellaVan.Util.CRC.isCRCValid(ReceivedData))
            {
                ErrorCount++;
                return eCommunicationErrors.InvalidCRC;
            }

            // A NAK is recognised only when the reply also echoes this command.
            if (ReceivedData[(byte)eDataPos.eSTATUS] == (byte)PeltebexTestCommand.eCommunicationStatus.RESPONSE_NAK &&
                ReceivedData[(byte)eDataPos.eCMD] == Command)
            {
                ErrorCount++;
                return eCommunicationErrors.CommandNAK;
            }
            else if (ReceivedData[(byte)eDataPos.eSTATUS] == (byte)PeltebexTestCommand.eCommunicationStatus.RESPONSE_ACK &&
                ReceivedData[(byte)eDataPos.eCMD] == Command)
            {
                // PWMValue now reflects the byte the device returned at index 2, which may differ
                // from what was sent.
                PWMValue = ReceivedData[2];
                return eCommunicationErrors.None;
            }
            else
            {
                //VERY BAD
                ErrorCount++;
                // Unknown status or wrong command byte: counted as an error and reported as an
                // invalid frame.
                return eCommunicationErrors.InvalidFrame;
            }
        }

        /// <summary>
        /// Sent as a single frame, numbered 1.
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
