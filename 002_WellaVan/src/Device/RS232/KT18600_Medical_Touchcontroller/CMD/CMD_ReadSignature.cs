/*
 * Reads the controller's identity record: timestamp, serial and firmware characters. RawData
 * builds the three-byte request, Send writes it, and the caller hands the received buffer to
 * ValidateResponse. ValidateResponse realigns the 23-byte reply on a 0x02 if needed, checks its
 * end byte and command echo, and fills the string fields behind the read-only properties. These
 * properties stay empty strings until a reply parses.
 */
using WellaVan.Device.Communication;
using WellaVan.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WellaVan.Device.RS232.KT18600_Medical_Touchcontroller.CMD
{
    public class CMD_ReadSignature : Command_Base
    {
        private const byte _cmd = 0x53;
        private const byte _len = 0x03;
        /// <summary>
        /// Reply layout: 0x02, then the command echo, an 8-character timestamp at 2–9, a
        /// 9-character serial at 10–18, 3 firmware characters at 19–21, and 0x03 at 22.
        /// </summary>
        private const int _responseLen = 23;
        /// <summary>
        /// Becomes true once a reply is at least 23 bytes long, even if it is rejected afterwards.
        /// </summary>
        private bool _validationDone = false;
        private string _Serial = "";
        private string _TimeStamp = "";
        private string _FWVersion = "";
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
        public string FirmwareVersion
        {
            get
            {
                return _FWVersion;
            }
        }

        public override List<byte> RawData
        {
            get
            {
                // Fixed three-byte request: 0x02, the command byte and 0x03.
                List<byte> ret = new List<byte>(Length);

                ret.Add(0x02);
                ret.Add(_cmd);
                ret.Add(0x03);

                return ret;
            }
        }

        public override bool Send(WelvonixDevice TargetDevice)
        {
            // Always returns true; whether the exchange worked is decided by ValidateResponse.
            TargetDevice.Write(RawData);
            return true;
        }

        public override eCommunicationErrors ValidateResponse(byte[] ReceivedData)
        {
            if (ReceivedData.Length < _responseLen)
                return eCommunicationErrors.InvalidFrameLength;
            else
            {
                _validationDone = true;

                // Searches from index 1 for the next 0x02 and keeps exactly the 23 bytes starting
                // there. For example, a 25-byte buffer whose 0x02 sits at index 2 keeps indices 2
                // to 24.
                if (ReceivedData[0] != 0x02)
                {
                    if (ReceivedData.Length > _responseLen)
                    {
                        int idx = 1;
                        while (idx < ReceivedData.Length && ReceivedData[idx] != 0x02)
                            idx++;
                        // At least 23 bytes must remain from idx. If no 0x02 was found, idx equals
                        // the length and the frame is rejected.
                        if (ReceivedData.Length - idx >= _responseLen)
                        {
                            List<byte> t = new List<byte>();
                            for (int i = idx; i < (idx + _responseLen); i++)
                                t.Add(ReceivedData[i]);
                            ReceivedData = t.ToArray();
                        }
                        else
                            return eCommunicationErrors.InvalidFrame;
                    }
                    else
                        return eCommunicationErrors.InvalidFrame;
                }
                // A buffer that starts with 0x02 is used as is, and only its first 23 bytes are
                // read. A wrong command echo returns UnexpectedResponse, while a wrong end byte
                // returns InvalidFrame.
                if (ReceivedData[22] != 0x03)
                    return eCommunicationErrors.InvalidFrame;
                else if (ReceivedData[1] != Command)
                    return eCommunicationErrors.UnexpectedResponse;
                else
                {
                    StringBuilder sb = new StringBuilder();
                    StringBuilder sbTime = new StringBuilder();
                    StringBuilder sbFW = new StringBuilder();

                    // Inclusive bounds: 8 timestamp characters, 9 serial characters and 3 firmware
                    // characters, each cast byte for byte to char.
                    for (int i = 2; i <= 9; i++)
                        sbTime.Append((char)ReceivedData[i]);

                    for (int i = 10; i <= 18; i++)
                        sb.Append((char)ReceivedData[i]);

                    for (int i = 19; i <= 21; i++)
                        sbFW.Append((char)ReceivedData[i]);

                    // Example: firmware "123" becomes "1.23" and timestamp "12345678" becomes
                    // "1234-56-78". The second dash goes at index 7 because the first one shifted
                    // the text.
                    sbFW.Insert(1, '.');
                    sbTime.Insert(4, '-');
                    sbTime.Insert(7, '-');

                    _Serial = sb.ToString();
                    _TimeStamp = sbTime.ToString();
                    _FWVersion = sbFW.ToString();

                    return eCommunicationErrors.None;
                }


            }
        }

        /// <summary>
        /// One frame, reply expected, target address 0.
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
