/*
 * Reads the stored calibration and identity record from the touch controller over the serial link.
 * RawData builds a fixed three-byte request, Send writes it to the device, and the caller later
 * passes the received buffer to ValidateResponse. ValidateResponse checks the 29-byte reply and
 * realigns it if it does not start with 0x02. It then parses the reply into six coordinate bytes
 * plus serial, timestamp and firmware strings. These values are kept in fields and exposed through
 * read-only properties, which report their defaults until a reply has parsed successfully.
 */
using WellaVan.Device.Communication;
using WellaVan.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WellaVan.Device.RS232.KT18600_Medical_Touchcontroller.CMD
{
    public class CMD_ReadCalibrationSet : Command_Base
    {
        private const byte _cmd = 0x52;
        private const byte _len = 0x03;
        /// <summary>
        /// Reply layout: 0x02, then the command echo, six coordinate bytes at 2–7, an 8-character
        /// timestamp at 8–15, a 9-character serial at 16–24, 3 firmware characters at 25–27, and
        /// 0x03 at 28.
        /// </summary>
        private const int _responseLen = 29;
        /// <summary>
        /// Set as soon as a reply passes the length check, so it is true even when the later frame
        /// checks fail. Nothing on this instance sets it back to false.
        /// </summary>
        private bool _validationDone = false;
        /// <summary>
        /// Coordinate bytes are copied raw from the reply and stay 0 until a reply parses.
        /// </summary>
        private byte _TopLeft_X = 0;
        private byte _TopLeft_Y = 0;
        private byte _Middle_X = 0;
        private byte _Middle_Y = 0;
        private byte _BottomRight_X = 0;
        private byte _BottomRight_Y = 0;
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
        public byte Top_X
        {
            get
            {
                return _TopLeft_X;
            }
        }
        public byte Top_Y
        {
            get
            {
                return _TopLeft_Y;
            }
        }
        public byte Middle_X
        {
            get
            {
                return _Middle_X;
            }
        }
        public byte Middle_Y
        {
            get
            {
                return _Middle_Y;
            }
        }
        public byte Bottom_X
        {
            get
            {
                return _BottomRight_X;
            }
        }
        public byte Bottom_Y
        {
            get
            {
                return _BottomRight_Y;
            }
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
                // The request is always 0x02, the command byte and 0x03, with no payload.
                List<byte> ret = new List<byte>(Length);

                ret.Add(0x02);
                ret.Add(_cmd);
                ret.Add(0x03);

                return ret;
            }
        }

        public override bool Send(WelvonixDevice TargetDevice)
        {
            // Returns true whatever the write does; the reply arrives separately and is judged
            // only by ValidateResponse.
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

                // A buffer that does not start with 0x02 is realigned on the first later 0x02 and
                // then cut to exactly 29 bytes.
                if (ReceivedData[0] != 0x02)
                {
                    if (ReceivedData.Length > 28)
                    {
                        int idx = 1;
                        // Example: a 31-byte buffer with two stray leading bytes stops at idx 2,
                        // which leaves 29 bytes, so indices 2 to 30 are copied. If no 0x02 is
                        // found, idx ends at the buffer length and the frame is rejected.
                        while (idx < ReceivedData.Length && ReceivedData[idx] != 0x02)
                            idx++;
                        if (ReceivedData.Length - idx > 28)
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
                // A buffer that already starts with 0x02 is not trimmed, so any bytes after the
                // first 29 are ignored. A wrong command echo also returns InvalidFrame, not a
                // separate code.
                if (ReceivedData[28] != 0x03)
                    return eCommunicationErrors.InvalidFrame;
                else if (ReceivedData[1] != Command)
                    return eCommunicationErrors.InvalidFrame;
                else
                {
                    StringBuilder sb = new StringBuilder();
                    StringBuilder sbTime = new StringBuilder();
                    StringBuilder sbFW = new StringBuilder();

                    _TopLeft_X = ReceivedData[2];
                    _TopLeft_Y = ReceivedData[3];
                    _Middle_X = ReceivedData[4];
                    _Middle_Y = ReceivedData[5];
                    _BottomRight_X = ReceivedData[6];
                    _BottomRight_Y = ReceivedData[7];

                    // Each byte is cast straight to a char of the same code value, with no text
                    // decoding.
                    for (int i = 8; i < 16; i++)
                        sbTime.Append((char)ReceivedData[i]);

                    for (int i = 16; i < 25; i++)
                        sb.Append((char)ReceivedData[i]);

                    for (int i = 25; i < 28; i++)
                        sbFW.Append((char)ReceivedData[i]);

                    // Separators are inserted after reading: firmware "123" becomes "1.23" and
                    // timestamp "12345678" becomes "1234-56-78". The insert at index 7 already
                    // counts the dash added at index 4.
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
        /// Single-frame command that always expects a reply and reports target address 0.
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
