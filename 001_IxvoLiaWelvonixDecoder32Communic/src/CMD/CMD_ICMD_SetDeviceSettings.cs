/*
 * Sends a settings object to the device and checks the reply. The frame is the 12-byte header
 * followed by whatever bytes the STM32_Parameter_Base returns. GetBytes recalculates the header
 * length from that payload on every call, and ValidateResponse uses the same length as the minimum
 * reply size, so the check depends on GetBytes having run first. A reply is accepted only when the
 * magic word and masked command match and it reports frame 1 of 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxvoLia.WelvonixDecoder32_Communication;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD
{
    public class CMD_ICMD_SetDeviceSettings : STM32_Command_Base
    {
        private STM32CommandHeader _header = new STM32CommandHeader();
        /// <summary>
        /// Set by the constructor and may be null, in which case GetBytes throws before touching
        /// the header.
        /// </summary>
        private STM32_Parameter_Base _settings;
        private UInt16 _frameCount = 1;
        const UInt16 _defaultTimeout_ms = 200;
        private UInt16 _frameNr = 0;


        public CMD_ICMD_SetDeviceSettings(STM32_Parameter_Base Settings)
        {
            _header.Header = BitConverter.ToUInt32(Encoding.ASCII.GetBytes("ICMD"), 0);
            _header.Command = (ushort)eSTM32Commands.ICMD_SetDeviceSettings;
            // Stays 12 until GetBytes replaces it, so a ValidateResponse call before any GetBytes
            // accepts replies from 12 bytes up.
            _header.Length = (ushort)12;
            _settings = Settings;
        }

        public override STM32CommandHeader Header
        {
            get { return _header; }
        }

        public UInt16 FrameNr
        {
            get { return _frameNr; }
        }

        public UInt16 FrameCount
        {
            get { return _frameCount; }
        }

        public override bool ResponseExpected
        {
            get { return true; }
        }

        public override int ResponseTimeout_ms
        {
            get { return _defaultTimeout_ms; }
        }

        /// <summary>
        /// Each call sets _header.Length to 12 plus the payload size plus 4, so a resend sends and
        /// validates against the same length as the first.
        /// </summary>
        public override byte[] GetBytes()
        {
            List<byte> payload = new List<byte>(64);

            byte[] payload_ = null;
            if (_settings != null) payload_ = _settings.GetBytes(); else throw new Exception("Unknown Settings!");            

            // For a 20-byte settings payload this gives 12 + 20 + 4 = 36, while the array returned
            // below holds 32 bytes. The length field therefore exceeds the bytes this method
            // appends by 4.
            _header.Length = (UInt16)(12 + payload_.Length + 4); //since this byte-stream has a payload, make sure the payload will fit

            payload.Add((byte)(_header.Header & 0x000000FF));
            payload.Add((byte)((_header.Header >> 8) & 0x000000FF));
            payload.Add((byte)((_header.Header >> 16) & 0x000000FF));
            payload.Add((byte)((_header.Header >> 24) & 0x000000FF));            
            payload.Add((byte)(_header.Command & 0xFF));
            payload.Add((byte)((_header.Command >> 8) & 0xFF));
            payload.Add((byte)(_header.Length & 0xFF));
            payload.Add((byte)((_header.Length >> 8) & 0xFF));
            payload.Add((byte)(_frameNr & 0xFF));
            payload.Add((byte)((_frameNr >> 8) & 0xFF));
            payload.Add((byte)(_frameCount & 0xFF));
            payload.Add((byte)((_frameCount >> 8) & 0xFF));
            
            // The payload goes straight after the frame count, starting at byte 12.
            payload.AddRange(payload_);

            return payload.ToArray();
        }

        public override bool ValidateResponse(byte[] Data)
        {
            try
            {
                // With the length set by GetBytes, a reply for the 20-byte example must be at
                // least 36 bytes long.
                if (Data.Length < _header.Length) //make sure there are enough bytes
                    return false;

                int index = 0;

                String MagicWord = Encoding.ASCII.GetString(Data, index, 4);
                index += 4;
                UInt16 Command = (UInt16)((Data[index] << 0x00) | (Data[index + 1] << 0x08));
                index += 2;
                UInt16 Length = (UInt16)((Data[index] << 0x00) | (Data[index + 1] << 0x08));
                index += 2;
                UInt16 FrameNr = (UInt16)((Data[index] << 0x00) | (Data[index + 1] << 0x08));
                index += 2;
                UInt16 FrameCount = (UInt16)((Data[index] << 0x00) | (Data[index + 1] << 0x08));
                index += 2;

                if (!MagicWord.Contains("ICMD")) return false;

                // Both frame fields must be exactly 1, although this request itself goes out as
                // frame 0 of 1.
                if ((Command & 0x0FFF) == _header.Command && FrameCount == FrameNr && FrameNr == 1)//response for command found, parse the response
                    return true;
            }
            catch (Exception ex)
            {
            }

            return false;
        }
    }
}
