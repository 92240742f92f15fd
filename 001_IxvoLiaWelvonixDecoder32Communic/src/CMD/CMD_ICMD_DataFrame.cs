/*
 * Splits a byte array into "ICMD" data frames of at most 52 payload bytes and serializes each one
 * as the 8-byte header, a 16-bit frame number and count, then the payload. GenerateDataFrames
 * numbers the frames from zero and gives every frame the same total. GetBytes recomputes the
 * header Length from the payload list it finds. ValidateResponse reads a full reply, header
 * included, back into FrameNr, FrameCount, Data and PayloadLength, and the 3500 ms timeout applies
 * while waiting for that reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD
{
    public class CMD_ICMD_DataFrame: STM32_Command_Base
    {
        private STM32CommandHeader _header;
        private const int _defaultTimeout_ms = 3500; // ms
        private UInt16 _frameNr = 0x0000;
        private List<byte> _payload;
        /// <summary>
        /// This is set from the constructor argument. ValidateResponse uses it as the upper bound
        /// on bytes kept from a reply and then replaces it with the count actually kept.
        /// </summary>
        private UInt16 _payloadLength = 0x0000;
        private UInt16 _frameCount = 0x0000;

        public static int MaximumFramePayloadBytes
        {
            get
            {
                return 52; // bytes per frame
            }
        }

        public List<byte> Data
        {
            get { return _payload; }
            set { _payload = value; }
        }

        public UInt16 PayloadLength
        {
            get { return _payloadLength; }
            set { _payloadLength = value; }
        }

        public UInt16 FrameNr
        {
            get { return _frameNr; }
            set { _frameNr = value; }
        }

        public UInt16 FrameCount
        {
            get { return _frameCount; }
            set { _frameCount = value; }
        }

        /// <summary>
        /// With an empty list, GetBytes sends only the 12-byte prefix, and PayloadByteCount then
        /// matters only as the cap in ValidateResponse.
        /// </summary>
        public CMD_ICMD_DataFrame(UInt16 PayloadByteCount) : this(PayloadByteCount, 0x0000, 0x0000, new List<Byte>())
        {
        }
        public CMD_ICMD_DataFrame(UInt16 PayloadByteCount, UInt16 FrameNumber, UInt16 FrameCount) : this(PayloadByteCount, FrameNumber, FrameCount, new List<Byte>())
        {
        }
        public CMD_ICMD_DataFrame(UInt16 PayloadByteCount, UInt16 FrameNumber, UInt16 FrameCount, List<Byte> Data) : base()
        {
            _header.Header = BitConverter.ToUInt32(Encoding.ASCII.GetBytes("ICMD"), 0);
            _header.Command = (ushort)eSTM32Commands.CMD_DataFrame;
            // This value is provisional, because GetBytes replaces it with 12 plus the payload's
            // actual count, for example 12 + 52 = 64 for a full frame.
            _header.Length = (ushort)(12 + PayloadByteCount); // command length plus the parameter quantity in bytes
            _payloadLength = PayloadByteCount;
            _payload = Data;
            _frameNr = FrameNumber;
            _frameCount = FrameCount;
        }

        #region Abstract Members

        public override STM32CommandHeader Header
        {
            get { return _header;  }
        }

		public override byte[] GetBytes()
        {
            try
            {
                // A capacity of 64 equals a full frame: the 12-byte prefix plus 52 payload bytes.
                List<byte> UartPayload = new List<byte>(64);

                //--------------
                //  HEADER
                //--------------
                _header.Length = (ushort)(12 + _payload.Count());
                UartPayload.Add((byte)(_header.Header & 0x000000FF)); // LSB
                UartPayload.Add((byte)(((_header.Header) & 0x0000FF00) >> 8));
                UartPayload.Add((byte)(((_header.Header) & 0x00FF0000) >> 16));
                UartPayload.Add((byte)(((_header.Header) & 0xFF000000) >> 24)); // MSB

                UartPayload.Add((byte)(_header.Command & 0x00FF)); // LSB
                UartPayload.Add((byte)(((_header.Command) & 0xFF00) >> 8)); // MSB

                UartPayload.Add((byte)(_header.Length & 0x00FF)); // LSB
                UartPayload.Add((byte)(((_header.Length) & 0xFF00) >> 8)); // MSB

                //--------------
                //  PAYLOAD
                //--------------
                UartPayload.Add((byte)((_frameNr & 0x00FF))); // LSB
                UartPayload.Add((byte)(((_frameNr) & 0xFF00) >> 8)); // MSB


                UartPayload.Add((byte)((_frameCount & 0x00FF))); // LSB
                UartPayload.Add((byte)(((_frameCount) & 0xFF00) >> 8)); // MSB

                UartPayload.AddRange(_payload.ToArray());

                return UartPayload.ToArray();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// This overwrites the object's frame fields with the reply's values and returns true for
        /// any reply that does not throw.
        /// </summary>
        public override bool ValidateResponse(byte[] Data)
        {
            // The reply is the whole report: the 8-byte header, then the frame number and count
            // little-endian at 8 and 10. Throws on fewer than 12 bytes.
            _frameNr = (UInt16)((Data[9] << 8) | Data[8]);
            _frameCount = (UInt16)((Data[11] << 8) | Data[10]);
            // At most PayloadLength bytes are kept after the 12-byte prefix, as many as the reply's
            // Length declares. The length is then reset to the number of bytes actually received.
            _payload = Data.Skip(12).Take(Math.Min(_payloadLength, ((Data[7] << 8) | Data[6]) - 12)).ToList();
            _payloadLength = (UInt16)(_payload.Count);
            return true;
        }
        #endregion

        public override bool ResponseExpected
        {
            get { return true; }
        }
        public override int ResponseTimeout_ms
        {
            get { return _defaultTimeout_ms; }
        }


        public static List<CMD_ICMD_DataFrame> GenerateDataFrames(Byte[] Data)
        {
            try
            {
                // The length is cast to ushort, so the split assumes at most 65535 input bytes.
                ushort payloadLength = (ushort)Data.Count();
                ushort frameCount = (ushort)(payloadLength / MaximumFramePayloadBytes);
                ushort frameNr = 0x0000;

                // This is ceiling division: 53 bytes gives 53 / 52 = 1 remainder 1, so there are 2
                // frames of 52 and 1 bytes, both carrying frame count 2. A 52-byte input gives one
                // full frame, and an empty input gives an empty list.
                if((Data.Count() % MaximumFramePayloadBytes) > 0)
                {
                    frameCount ++; // last frame is for the rest
                }

                List<CMD_ICMD_DataFrame> CMDList = new List<CMD_ICMD_DataFrame>();

                for(int i=0; i<frameCount; i++)
                {
                    if (payloadLength > MaximumFramePayloadBytes)
                    {
                        // Frame i takes its bytes from offset i * 52, so the second frame starts
                        // at byte 52.
                        CMDList.Add(new CMD_ICMD_DataFrame((ushort)MaximumFramePayloadBytes, frameNr, frameCount, Data.Skip(i * MaximumFramePayloadBytes).Take(MaximumFramePayloadBytes).ToList()));
                        payloadLength -= (ushort)(MaximumFramePayloadBytes);
                    }
                    else
                    {
                        // This branch is reached only for the last frame, since payloadLength is
                        // at most 52 here, and it takes whatever is left.
                        CMDList.Add(new CMD_ICMD_DataFrame(payloadLength, frameNr, frameCount, Data.Skip(i * MaximumFramePayloadBytes).Take(payloadLength).ToList()));
                        payloadLength = 0x0000;
                    }
                    frameNr++;
                }
                return CMDList;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
