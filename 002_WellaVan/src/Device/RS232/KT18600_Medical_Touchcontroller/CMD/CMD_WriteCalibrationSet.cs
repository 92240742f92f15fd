/*
 * Writes a serial number and the current date to the touch controller and checks the four-byte
 * acknowledgement. The constructor stores the serial and builds an 8-digit year-month-day
 * timestamp once. RawData frames the timestamp, the serial and three '0' characters between 0x02
 * plus the command byte and a closing 0x03. Send writes that frame, and ValidateResponse accepts
 * only the reply 0x02, 0x57, 0x06, 0x03.
 */
using WellaVan.Device.Communication;
using WellaVan.Interface;
using System;
using System.Collections.Generic;

namespace WellaVan.Device.RS232.KT18600_Medical_Touchcontroller.CMD
{
    public class CMD_WriteCalibrationSet : Command_Base
    {
        private const byte _cmd = 0x57;
        /// <summary>
        /// 0x17 is 23, the frame size for a 9-character serial: 2 header bytes, 8 timestamp, 9
        /// serial, 3 filler and 1 end byte. It only sets the list capacity, so a serial of a
        /// different length still changes the size of the sent frame.
        /// </summary>
        private const byte _len = 0x17;
        private const int _responseLen = 4;
        private string _Serial;
        private string _TimeStamp;
        private bool _validationDone = false;


        public CMD_WriteCalibrationSet(string Serial)
        {
            _Serial = Serial;
            DateTime now = DateTime.Now;
            // Fixed when the object is built, not when it is sent. Month and day are zero-padded
            // to two digits (month 3 becomes "03"), so a four-digit year gives 8 characters.
            _TimeStamp = now.Year.ToString() + now.Month.ToString("00") + now.Day.ToString("00");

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

        public string Serial
        {
            get
            {
                return _Serial;
            }
        }
        public string TimeStamp
        {
            get
            {
                return _TimeStamp;
            }
        }

        public override List<byte> RawData
        {
            get
            {
                List<byte> ret = new List<byte>(Length);

                ret.Add(0x02);
                ret.Add(_cmd);

                // The three '0' characters after the serial fill out the payload.
                string send = _TimeStamp + _Serial + "000";

                // Each character is sent as its code value; Convert.ToByte throws
                // OverflowException for any character above 255.
                for (int i = 0; i < send.Length; i++)
                    ret.Add(Convert.ToByte(send[i]));

                ret.Add(0x03);
                return ret;
            }
        }

        public override bool Send(WelvonixDevice TargetDevice)
        {
            TargetDevice.Write(RawData);
            return true;
        }

        public override eCommunicationErrors ValidateResponse(byte[] ReceivedData)
        {
            // Set before any check, so even a short reply marks validation as done.
            _validationDone = true;

            // Checked in byte order, and the first failure decides the result: a wrong command
            // echo gives CommandNAK, and a wrong start, third or end byte gives InvalidFrame.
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
