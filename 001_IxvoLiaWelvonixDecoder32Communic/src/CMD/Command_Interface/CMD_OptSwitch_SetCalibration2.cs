/*
 * Builds and checks the set-calibration-2 request, which carries nothing beyond its 12-byte
 * header. The constructor fills the header once. GetBytes serializes the header with frame number
 * 0 and frame count 1. ValidateResponse accepts a reply only if it starts with "ICMD" and echoes
 * the command code. A reply is always expected, within 200 ms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RenbeRen;
using WellaVan;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    public class CMD_OptSwitch_SetCalibration2 : STM32_Command_Base
    {

        /// <summary>
        /// Set only by the constructor. Its Length is both the request size and the smallest reply
        /// ValidateResponse accepts.
        /// </summary>
        private STM32CommandHeader _header;
        public override STM32CommandHeader Header
        {
            get
            {
                return _header;
            }
        }


        private const int _defaultTimeout_ms = 200;


        public override bool ResponseExpected
        {
            get
            {
                return true;
            }
        }
        public override int ResponseTimeout_ms
        {
            get
            {
                return _defaultTimeout_ms;
            }
        }


        /// <summary>
        /// Neither frame field changes after construction, so the request always goes out as frame
        /// 0 of 1.
        /// </summary>
        ushort _frameNr = 0x0000;
        public ushort FrameNr
        {
            get
            {
                return _frameNr;
            }
        }
        ushort _frameCount = 0x0001;
        public ushort FrameCount
        {
            get
            {
                return _frameCount;
            }
        }




        public override byte[] GetBytes()
        {
            byte[] Payload;

            
            // Each field is written low byte first: bytes 0-3 header word, 4-5 command, 6-7
            // length, 8-9 frame number, 10-11 frame count. Length is 12, so bytes 6-7 are 0x0C,
            // 0x00.
            byte[] HeaderPayload = new byte[12]
            {
                (byte)((_header.Header >> 0x00) & 0xFF),
                (byte)((_header.Header >> 0x08) & 0xFF),
                (byte)((_header.Header >> 0x10) & 0xFF),
                (byte)((_header.Header >> 0x18) & 0xFF),
                (byte)((_header.Command >> 0x00) & 0xFF),
                (byte)((_header.Command >> 0x08) & 0xFF),
                (byte)((_header.Length >> 0x00) & 0xFF),
                (byte)((_header.Length >> 0x08) & 0xFF),
                (byte)((_frameNr >> 0x00) & 0xFF),
                (byte)((_frameNr >> 0x08) & 0xFF),
                (byte)((_frameCount >> 0x00) & 0xFF),
                (byte)((_frameCount >> 0x08) & 0xFF)
            };


            //construct payload
            List<byte> PayloadData = new List<byte>(64);
            PayloadData.AddRange(HeaderPayload);

            

            Payload = PayloadData.ToArray();


            return Payload;

        }


        public override bool ValidateResponse(byte[] Data)
        {
            try
            {
                // Because Length is 12, this check also guarantees that the twelve bytes read
                // below exist. A null array throws here, is caught, and gives false.
                if (Data.Length < _header.Length)
                {
                    return false;
                }

                int pos = 0;

                string R_Header = System.Text.ASCIIEncoding.ASCII.GetString(Data, pos, 4);
                pos += 4;

                UInt16 R_Command = (UInt16)((Data[pos + 0] << 0x00) | (Data[pos + 1] << 0x08));
                pos += 2;

                UInt16 R_Length = (UInt16)((Data[pos + 0] << 0x00) | (Data[pos + 1] << 0x08));
                pos += 2;

                UInt16 R_FrameNr = (UInt16)((Data[pos + 0] << 0x00) | (Data[pos + 1] << 0x08));
                pos += 2;

                UInt16 R_FrameCount = (UInt16)((Data[pos + 0] << 0x00) | (Data[pos + 1] << 0x08));
                pos += 2;

                if (!R_Header.Contains("ICMD"))
                {
                    return false;
                }

                // The top four bits of the reply's command word are ignored. With a command value
                // of 0x0005, replies carrying 0x0005 or 0x8005 both pass.
                if ((R_Command & 0x0FFF) == _header.Command)
                {
                    return true;
                }


                return false;
            }
            catch (System.Exception ex)
            {

            }
            return false;
        }


        

        public CMD_OptSwitch_SetCalibration2()
        {
            // On a little-endian machine, BitConverter packs the letters so that GetBytes sends
            // them back in the order I, C, M, D.
            _header.Header = BitConverter.ToUInt32(ASCIIEncoding.ASCII.GetBytes("ICMD"), 0);
            _header.Command = (ushort)eSTM32Commands.ICMD_SetCalibration_2;
            _header.Length = 12; 
        }

    }
}
