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


        /// <summary>
        /// Two bytes, low byte first.
        /// </summary>
        public override byte[] GetBytes()
        {
            try
            {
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
        /// Parse does nothing, so Status changes only through the constructor or the public field.
        /// </summary>
        public override void Parse(byte[] Data)
        {
        }
    }
}
