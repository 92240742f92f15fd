/*
 * Carries a 16-bit device status that the constructors set directly and Parse reads from a reply
 * payload. GetBytes writes it back low byte first.
 */
using System;
using RenbeRen;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    public class WELVONIX_OptSwitch_DeviceState : STM32_Parameter_Base
    {
        public UInt16 Status;



        public WELVONIX_OptSwitch_DeviceState()
        {
            Status = 0;
        }
        public WELVONIX_OptSwitch_DeviceState(ushort CMD_GetDeviceState_CalibrationStateValue)
        {
            Status = CMD_GetDeviceState_CalibrationStateValue;
        }


        public override byte[] GetBytes()
        {
            try
            {
                // For example, Status 0x0102 serializes as 0x02, 0x01.
                return new byte[] 
                {
                    (byte)(Status >> 0x00 & 0xFF), 
                    (byte)(Status>> 0x08 & 0xFF)
                };
            }
            catch (System.Exception ex)
            {

            }

            return new byte[] { };
        }




        /// <summary>
        /// The state is the first two payload bytes (bytes 12-13 of the reply), low byte first.
        /// </summary>
        public override void Parse(byte[] Data)
        {
            // Null or one-byte data leaves Status unchanged. Bytes past the second are ignored.
            if (Data != null && Data.Length > 1)
                Status = (UInt16)(Data[0] | (Data[1] << 8));
        }
    }
}
