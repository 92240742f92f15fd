/*
 * Sends a signed angle byte to the tester under the WRITE_ROTATION_MIN_ANGLE command ID and
 * interprets the reply. Angle is held as an sbyte and goes on the wire as its raw two's-complement
 * byte. Each read of RawData builds command, angle byte and a WellaVan.Util.CRC checksum. Send
 * writes that frame, and the CRC property rebuilds it to read the checksum. ValidateResponse
 * checks checksum, status and echoed command, counting each failure in the base class's
 * ErrorCount. On an ACK it stores index 2 back into Angle as a signed value.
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
    //CMD_Calib_SetRotationMinAngle
    /////////////////////////////////////////////////////////////////////////
    //length of frame = 3
    //cmd = 0x63
    /////////////////////////////////////////////////////////////////////////
    //Answer :
    //ctrl = 0xBA ou 0xB9
    //cmd = 0x63
    //value[0]
    /////////////////////////////////////////////////////////////////////////
    public class CMD_Calib_SetRotationMinAngle : Command_Base
    {
        #region Fixed member
        private const byte _cmd = (byte)PeltebexTestCommand.eCommandID.WRITE_ROTATION_MIN_ANGLE;
        /// <summary>
        /// Length from the command table, used by Length and as RawData's initial list capacity.
        /// </summary>
        private byte _len = PeltebexTestCommand.GetLength((byte)PeltebexTestCommand.eCommandID.WRITE_ROTATION_MIN_ANGLE);
        /// <summary>
        /// Reply size for this command from the same table.
        /// </summary>
        private byte _responseLen = PeltebexTestCommand.GetResponseLength((byte)PeltebexTestCommand.eCommandID.WRITE_ROTATION_MIN_ANGLE);
        /// <summary>
        /// Signed storage so a negative angle round-trips through one byte.
        /// </summary>
        private sbyte _angle;
        #endregion
        #region Variable member
        private List<byte> _cmdData;
        #endregion

        /// <summary>
        /// In an unchecked context only the low 8 bits remain after the sbyte cast: 130 becomes
        /// -126, and -45 is kept.
        /// </summary>
        public CMD_Calib_SetRotationMinAngle(Int32 Angle) : base() 
        {
            _angle = (sbyte)Angle;
        }

        public sbyte Angle
        {
            set { _angle = value; }
            get { return _angle; }
        }

        #region PacketBase Member
        public override byte Command
        {
            get { return (byte)PeltebexTestCommand.eCommandID.WRITE_ROTATION_MIN_ANGLE; }
        }
        public override byte Length
        {
            get { return _len; }
        }
        /// <summary>
        /// Obtains the checksum by rebuilding the frame, so a changed Angle is reflected.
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
                _cmdData.Add((byte)PeltebexTestCommand.eCommandID.WRITE_ROTATION_MIN_ANGLE);
                // Signed-to-unsigned reinterpretation: -45 goes out as 0xD3 (211), 30 as 0x1E.
                _cmdData.Add((byte)_angle); 
                // Checksum computed over the two bytes before it, then appended.
                byte _crc = WellaVan.Util.CRC.GetCRC(_cmdData);
                _cmdData.Add(_crc);
                return _cmdData;
            }

        }

        public override bool Send(WelvonixDevice TargetDevice)
        {
            // Angle is read when the frame is built here; returns true once Write returns.
            TargetDevice.Write(this.RawData);
            return true;
        }

        /// <summary>
        /// Becomes true for any non-empty reply passed to ValidateResponse.
        /// </summary>
        private bool _validationDone = false;
        public override eCommunicationErrors ValidateResponse(byte[] ReceivedData)
        {
            // A zero-length reply exits before the flag and counter change.
            if (ReceivedData.Length < 1)
                return eCommunicationErrors.InvalidFrame;

            _validationDone = true;

            if (!WellaVan.Util.CRC.isCRCValid(ReceivedData))
            {
                ErrorCount++;
                return eCommunicationErrors.InvalidCRC;
            }

            // CommandNAK needs both a NAK status and this command's ID echoed back.
            if (ReceivedData[(byte)eDataPos.eSTATUS] == (byte)PeltebexTestCommand.eCommunicationStatus.RESPONSE_NAK &&
                ReceivedData[(byte)eDataPos.eCMD] == Command)
            {
                ErrorCount++;
                return eCommunicationErrors.CommandNAK;
            }
            else if (ReceivedData[(byte)eDataPos.eSTATUS] == (byte)PeltebexTestCommand.eCommunicationStatus.RESPONSE_ACK &&
                ReceivedData[(byte)eDataPos.eCMD] == Command)
            {
                // Reinterprets the returned byte as signed, so 0xD3 is read back as -45.
                Angle = (sbyte)ReceivedData[2];
                return eCommunicationErrors.None;
            }
            else
            {
                //VERY BAD
                ErrorCount++;
                // Other statuses or foreign command bytes are counted and reported as invalid
                // frames.
                return eCommunicationErrors.InvalidFrame;
            }
        }

        /// <summary>
        /// Always frame 1 of 1.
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
