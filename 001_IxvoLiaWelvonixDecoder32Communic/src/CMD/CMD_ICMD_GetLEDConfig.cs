/*
 * Builds a 14-byte ICMD_GetLEDConfig request that carries a configuration index after the 12-byte
 * header, and checks whether a received frame answers it. The index is fixed in the constructor,
 * so each instance asks with one index only. ValidateResponse accepts any reply with the right
 * magic word and masked command code; it checks no frame numbers and reads no payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxvoLia.WelvonixDecoder32_Communication;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD
{
    public class CMD_ICMD_GetLEDConfig : STM32_Command_Base
    {
        private STM32CommandHeader _header = new STM32CommandHeader();
        private UInt16 _frameCount = 1;
        /// <summary>
        /// Set once by the constructor and sent as bytes 12-13 of the request.
        /// </summary>
        private UInt16 _cfgIndex = 0;
        const UInt16 _defaultTimeout_ms = 200;
        private UInt16 _frameNr = 0;


        public CMD_ICMD_GetLEDConfig(UInt16 ConfigurationIndex)
        {
            _header.Header = BitConverter.ToUInt32(Encoding.ASCII.GetBytes("ICMD"), 0);
            _header.Command = (ushort)eSTM32Commands.ICMD_GetLEDConfig;
            // 14 covers the 12 header bytes plus the two-byte index. It is also the smallest reply
            // ValidateResponse accepts, so a reply of only 12 bytes is rejected.
            _header.Length = (ushort)14;
            _cfgIndex = ConfigurationIndex;
        }

        public UInt16 ConfigurationIndex
        {
            get { return _cfgIndex; }
        }

        public override STM32CommandHeader Header
        {
            get { return _header; }
        }

        public override bool ResponseExpected
        {
            get { return true; }
        }

        public override int ResponseTimeout_ms
        {
            get { return _defaultTimeout_ms; }
        }
        public UInt16 FrameNr
        {
            get { return _frameNr; }
        }

        public UInt16 FrameCount
        {
            get { return _frameCount; }
        }

        public override byte[] GetBytes()
        {

            // The index follows the header low byte first: index 258 (0x0102) is sent as 0x02,
            // 0x01.
            return new List<byte>(64) {
                // Magic Word 4 byte
                (byte)(_header.Header & 0x000000FF),
                (byte)((_header.Header >> 8) & 0x000000FF),
                (byte)((_header.Header >> 16) & 0x000000FF),
                (byte)((_header.Header >> 24) & 0x000000FF),
                (byte)(_header.Command & 0xFF),
                (byte)((_header.Command >> 8) & 0xFF),
                (byte)(_header.Length & 0xFF),
                (byte)((_header.Length >> 8) & 0xFF),
                (byte)(_frameNr & 0xFF),
                (byte)((_frameNr >> 8) & 0xFF),
                (byte)(_frameCount & 0xFF),
                (byte)((_frameCount >> 8) & 0xFF),
                (byte)(_cfgIndex & 0xFF),
                (byte)((_cfgIndex >> 8) & 0xFF)
            }.ToArray();
        }

        public override bool ValidateResponse(byte[] Data)
        {
            try
            {
                // A null Data throws inside the try, and the catch below turns that into false.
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

                // Only the low 12 bits of the reply's command are compared, so a reply whose top
                // four bits are set still matches. The frame fields read above take no part in the
                // decision.
                if ((Command & 0x0FFF) == _header.Command)//response for command found, parse the response
                    return true;
                else return false;
            }
            catch (Exception ex)
            {
            }

            return false;
        }

    }
}
