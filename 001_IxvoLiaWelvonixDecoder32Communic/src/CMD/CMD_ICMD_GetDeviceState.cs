/*
 * Builds the fixed 12-byte ICMD_GetDeviceState request and decides whether a received frame
 * answers it. The constructor fills the header once. GetBytes writes the header low byte first as
 * frame 0 of 1. ValidateResponse accepts a reply only when the magic word, the masked command code
 * and the frame numbering all match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxvoLia.WelvonixDecoder32_Communication;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD
{
    public class CMD_ICMD_GetDeviceState : STM32_Command_Base
    {
        private STM32CommandHeader _header = new STM32CommandHeader();
        /// <summary>
        /// Nothing in this class changes this or _frameNr, so every request goes out as frame 0 of
        /// 1.
        /// </summary>
        private UInt16 _frameCount = 1;
        const UInt16 _defaultTimeout_ms = 200;

        public CMD_ICMD_GetDeviceState()
        {
            // On a little-endian host this packs "ICMD" so that GetBytes, writing the low byte
            // first, sends the four characters back in their original order.
            _header.Header = BitConverter.ToUInt32(Encoding.ASCII.GetBytes("ICMD"), 0);
            _header.Command = (ushort)eSTM32Commands.ICMD_GetDeviceState;
            _header.Length = (ushort)12;
        }

        private UInt16 _frameNr = 0;
        public UInt16 FrameNr
        {
            get { return _frameNr; }
        }

        public UInt16 FrameCount
        {
            get { return _frameCount; }
        }

        public override STM32CommandHeader Header
        {
            get { return _header; }
        }

        public override byte[] GetBytes()
        {
            try
            {
                // Frame layout: bytes 0-3 magic word, 4-5 command, 6-7 length, 8-9 frame number,
                // 10-11 frame count, each low byte first.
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
                    (byte)((_frameCount >> 8) & 0xFF)
                    }.ToArray();
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public override bool ValidateResponse(byte[] Data)
        {
            try
            {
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

                // Masking with 0x0FFF ignores the top four bits of the reply's command word. The
                // reply must also carry a FrameCount equal to FrameNr + 1, such as frame 0 of
                // count 1. The sum is an int, so a FrameNr of 65535 never matches.
                if ((Command & 0x0FFF) == _header.Command && FrameCount == FrameNr + 1)//response for command found, parse the response
                    return true;
                else return false;
            }
            catch (Exception ex)
            {
            }

            return false;
        }



        public override bool ResponseExpected
        {
            get { return true; }
        }

        public override int ResponseTimeout_ms
        {
            get { return _defaultTimeout_ms; }
        }





    }
}
