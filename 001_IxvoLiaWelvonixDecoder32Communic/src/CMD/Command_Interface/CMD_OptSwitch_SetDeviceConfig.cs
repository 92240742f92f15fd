/*
 * Builds the set-device-config request: a 12-byte header followed by the bytes of a configuration
 * object given to the constructor. The header Length is fixed at construction as 12 plus the
 * configuration's RawSize. ValidateResponse uses that same total as the minimum reply length, then
 * checks for "ICMD" and the echoed command code. The configuration is serialized only when
 * GetBytes runs. Replies may take up to 3500 ms.
 */
using RenbeRen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    public class CMD_OptSwitch_SetDeviceConfig :STM32_Command_Base
    {

        private STM32CommandHeader _header;

        private const int _defaultTimeout_ms = 3500;

        /// <summary>
        /// Its GetBytes is called every time this command is serialized, so its bytes are taken
        /// then, not at construction.
        /// </summary>
        private WELVONIX_OptSwitch_DeviceConfig_V2 _deviceConfig;


        public override STM32CommandHeader Header
        {
            get
            {
                return _header;
            }
        }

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




        public override byte[] GetBytes()
        {
            byte[] Payload;


            // The layout is the same little-endian header as the other commands. For example, a
            // RawSize of 20 gives Length 32, sent as 0x20, 0x00 at offsets 6-7.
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

            // The configuration bytes follow at offset 12. The declared length counts RawSize
            // bytes for them.
            PayloadData.AddRange(_deviceConfig.GetBytes());


            Payload = PayloadData.ToArray();


            return Payload;

        }

        public override bool ValidateResponse(byte[] Data)
        {
            try
            {
                // The minimum reply length is the full request length, so a reply holding only a
                // 12-byte header fails whenever RawSize is above zero. Null data throws into the
                // catch and gives false.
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

                // Only the low 12 bits of the reply command are compared. A mismatch falls through
                // to false.
                if ((R_Command & 0x0FFF) == _header.Command)
                {
                    return true;
                }
            }
            catch (System.Exception ex)
            {
            }
            return false;
        }





        public CMD_OptSwitch_SetDeviceConfig(WELVONIX_OptSwitch_DeviceConfig_V2 DeviceConfig)
        {
            _deviceConfig = DeviceConfig;

            _header.Header = BitConverter.ToUInt32(ASCIIEncoding.ASCII.GetBytes("ICMD"), 0);
            _header.Command = (ushort)eSTM32Commands.ICMD_SetDeviceConfig;
            _header.Length = 12;
            // Added after the base 12 so that Length covers the header plus the configuration.
            _header.Length += (ushort)_deviceConfig.RawSize;
        }

    }
}
