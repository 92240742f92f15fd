/*
 * Wraps a 16-bit LED status word, read from and written to two bytes low byte first, and answers
 * per-LED flag queries against it.
 */
using System;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    public class WELVONIX_Decoder_LED_Status : STM32_Parameter_Base
    {

        private UInt16 _ledStatus = 0x0000;

        /// <summary>
        /// Returns true only when every bit of the target's value is set in the status. For
        /// example, status 0x0005 and a target valued 0x0004 give true, while one valued 0x0006
        /// gives false. LEDs_Disabled and Unknown always give false.
        /// </summary>
        public bool isEnabled(eLEDTargets TargetLED)
        {
            UInt16 _Flag = (UInt16)TargetLED;


            switch (TargetLED)
            {
                case eLEDTargets.LEDs_Disabled:
                    break;
                case eLEDTargets.Unknown:
                    break;
                default:
                    if ((_ledStatus & _Flag) == _Flag)
                    {
                        return true; ;
                    }
                    break;
            }

            return false;
        }





        public WELVONIX_Decoder_LED_Status(UInt16 NewLEDStatus)
        {
            _ledStatus = NewLEDStatus;
        }

        public WELVONIX_Decoder_LED_Status(eLEDTargets NewLEDStatus)
        {
            _ledStatus = (UInt16)NewLEDStatus;
        }

        public override byte[] GetBytes()
        {
            return new byte[]{
                (byte)((_ledStatus >> 0x00) & 0xFF),
                (byte)((_ledStatus >> 0x08) & 0xFF)};
        }


        public override void Parse(byte[] Data)
        {
            if (Data == null)
            {
                return;
            }

            try
            {
                // With fewer than two bytes, Data[1] throws before the assignment, and the catch
                // leaves the previous status in place.
                _ledStatus = (UInt16)((Data[0] << 0x00) | (Data[1] << 0x08));
            }
            catch (System.Exception ex)
            {

            }
        }
    }
}
