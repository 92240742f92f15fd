/*
 * Wraps a 16-bit status word and writes it as two bytes, low byte first; Parse leaves Status
 * untouched.
 */
using System;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    public class C7483_DeviceState : STM32_Parameter_Base
    {
        public UInt16 Status;

        public C7483_DeviceState()
        {
            Status = 0;
        }

        public C7483_DeviceState(UInt16 CMD_C7483_GetDeviceState_CalibrationStateValue)
        {
            Status = CMD_C7483_GetDeviceState_CalibrationStateValue;
        }

        public override byte[] GetBytes()
        {
            try
            {
                // For example, 0x1234 becomes { 0x34, 0x12 }.
                return new byte[2] { (byte)(Status & 255), (byte)((Status >> 8) & 255) };
            }
            catch (Exception ) { }
            return new byte[0];
        }

        public override void Parse(byte[] Data)
        {
        }

    }
}
