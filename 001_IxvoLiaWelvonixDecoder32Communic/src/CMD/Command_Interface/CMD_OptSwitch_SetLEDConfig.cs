/*
 * Builds the LED configuration request from a caller-supplied byte array and checks the device's
 * acknowledgement. The constructor copies the value bytes, at least 12 of them, into a private
 * list and sets the header length to cover them. GetBytes then emits the 12-byte little-endian
 * header followed by those bytes, always as frame 0 of 1. ValidateResponse decodes the reply
 * header and accepts it only when it starts with "ICMD" and its command matches. Up to 200 ms are
 * allowed for the reply.
 */
using RenbeRen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    /// <summary>
    /// Sends LED values for command 13; the declared length is the 12 header bytes plus every value
    /// byte sent.
    /// </summary>
    public class CMD_OptSwitch_SetLEDConfig :STM32_Command_Base
    {

        private STM32CommandHeader _header;


        private const int _defaultTimeout_ms = 200;




        /// <summary>
        /// Filled once by the constructor. The list holds its own copy, so later changes to the
        /// caller's array are not sent.
        /// </summary>
        private List<byte> _LED_Values = new List<byte>();
        

        ushort _frameNr = 0x0000;
        ushort _frameCount = 0x0001;


        public override STM32CommandHeader Header
        {
            get
            {
                return _header;
            }
        }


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



        public ushort FrameNr
        {
            get
            {
                return _frameNr;
            }
        }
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


            // Bytes 0-3 hold the header word, 4-5 the command, 6-7 the length, 8-9 the frame
            // number and 10-11 the frame count, each low byte first. With 15 values the length
            // bytes are 0x1B, 0x00.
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


            // Every byte passed in is appended, as the declared length counts them.
            PayloadData.AddRange(_LED_Values);
            
            Payload = PayloadData.ToArray();


            return Payload;

        }

        public override bool ValidateResponse(byte[] Data)
        {
            try
            {
                // The reply must be at least as long as the declared length of the request.
                if (Data.Length < _header.Length)
                {
                    return false;
                }

                int pos = 0;

                // The reads below stay in range because the check above requires at least 12 plus
                // the value count bytes. A null array throws at that check and the catch returns
                // false.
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

                // Four ASCII characters contain "ICMD" only when they equal it.
                if (!R_Header.Contains("ICMD"))
                {
                    return false;
                }

                // Only the low 12 bits of the reply's command word are compared with the request's
                // command code. The upper four bits may hold anything.
                if ((R_Command &  0x00000FFF) == _header.Command)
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





        public CMD_OptSwitch_SetLEDConfig(Byte[] LED_Values)
        {
            // Fewer than 12 value bytes are refused. A null array throws NullReferenceException
            // here.
            if (LED_Values.Length < 12)
            {
                throw new Exception("Invalid Parameter!");
            }


            _header.Header = BitConverter.ToUInt32(ASCIIEncoding.ASCII.GetBytes("ICMD"), 0);
            _header.Command = (ushort)eSTM32Commands.ICMD_SetLEDConfig;
            // For example, 15 value bytes give a declared length of 27, which is also the smallest
            // reply ValidateResponse accepts.
            _header.Length = (ushort)(12 + LED_Values.Length);


            _LED_Values.AddRange(LED_Values);
        }

    }
}
