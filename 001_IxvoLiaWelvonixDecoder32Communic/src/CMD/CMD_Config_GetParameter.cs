/*
 * Builds a "CONF" request carrying the CONF_GetParameter command code and a single byte that
 * selects the configuration target. GetBytes writes the 8-byte header least significant byte first
 * and then appends the target. Replies are accepted without inspection within 200 ms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD
{
    public class CMD_Config_GetParameter: STM32_Command_Base
    {
        private STM32CommandHeader _header;
        private const int _defaultTimeout_ms = 200; // ms
        private eConfigTarget _cfgTarget;

        public eConfigTarget ConfigTarget
        {
            get { return _cfgTarget; }
            set { _cfgTarget = value;}
        }


        public CMD_Config_GetParameter(eConfigTarget ConfigTarget):base()
        {
            _header.Header = BitConverter.ToUInt32(Encoding.ASCII.GetBytes("CONF"), 0);
            _header.Command = (ushort)eSTM32Commands.CONF_GetParameter;
            // The Length field sent is this constant, and GetBytes does not recompute it from the
            // bytes it writes.
            _header.Length =  0x000D; // 13 byte total
            this.ConfigTarget = ConfigTarget;
        }

		public override byte[] GetBytes()
        {
            // GetBytes emits 9 bytes: tag at 0-3, command at 4-5, Length at 6-7 and the target at
            // 8.
            List<byte>  UartPayload = new List<byte>(64);
            
            //--------------
            //  HEADER
            //--------------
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
            UartPayload.Add((byte)_cfgTarget);

            return UartPayload.ToArray();
        }

        public override bool ValidateResponse(byte[] Data)
        {
            return true;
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
    }
    
}
