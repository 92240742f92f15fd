/*
 * Holds target information received as a 32-byte block of eight little-endian 32-bit words and
 * derives an identifier from it. Parse fills the fields in order, and CPU_ID masks the low 12 bits
 * of the first word. STM32Target and TargetIDString both map that value to a name.
 */
using System;
using System.Linq;

namespace IxvoLia.WelvonixDecoder32_Communication.Info
{
    public class STM32TargetInfo
    {
        public UInt32 CPU_ID_Reg = 0;
        public UInt32 CPU_Rev_ID = 0;
        public UInt32[] DeviceUID = new UInt32[3];
        public UInt32 FlashSize_byte = 0;
        public UInt32 FlashPageSize_byte = 0;
        public UInt32 HAL_Rev = 0;

        /// <summary>
        /// The constructor zeroes every field, and these zeroes are also what a caller sees after
        /// Parse rejects its input.
        /// </summary>
        public STM32TargetInfo()
        {
            CPU_ID_Reg = 0;
            CPU_Rev_ID = 0;
            DeviceUID[0] = 0;
            DeviceUID[1] = 0;
            DeviceUID[2] = 0;
            FlashSize_byte = 0;
            FlashPageSize_byte = 0;
            HAL_Rev = 0;
        }

        public STM32TargetInfo(byte[] RawData): this()
        {
            Parse(RawData);
        }

        public UInt32 CPU_ID
        {
            get
            {
                // Only the low 12 bits are kept, so a register value of 0x10006448 yields 0x448.
                return (CPU_ID_Reg & 0x00000FFF);
            }
        }

        public eSTM32TargetID STM32Target
        {
            get
            {
                eSTM32TargetID eTargetID = eSTM32TargetID.UNKNOWN;
                try
                {
                    // Enum.ToObject does not check that the value is a declared member, so an
                    // unlisted ID produces an unnamed enum value rather than UNKNOWN.
                    eTargetID = (eSTM32TargetID)Enum.ToObject(typeof(eSTM32TargetID), (ushort)CPU_ID);
                }
                catch (Exception)
                {
                }
                return eTargetID;
            }
        }

        public string TargetIDString
        {
            get
            {
                if (CPU_ID > 0)
                {
                    // Only 0x447 and 0x448 have names. 0x448 is split further by the HAL_Rev word,
                    // and any other ID, including 0, returns "UNKNOWN".
                    if (CPU_ID == 0x447)
                    {
                        return "STM32L072KBU";
                    }
                    else if (CPU_ID == 0x448)
                    {
                        if (HAL_Rev == 0x410CC601)
                        {
                            return "APM32F072RBT";
                        }
                        else
                        {
                            return "STM32F072RBT";
                        }
                    }
                }
                return "UNKNOWN";
            }
        }

        public void Parse(byte[] RawData)
        {
            // Null input or fewer than 32 bytes returns early and leaves the current values in
            // place; any bytes beyond 32 are ignored.
            if (RawData == null)
            {
                return;
            }
            else if (RawData.Count() < 32)
            {
                return;
            }

            // Each word is assembled low byte first, so bytes 48 64 00 10 give 0x10006448.
            CPU_ID_Reg = (UInt32)((RawData[3] << 24) | (RawData[2] << 16) | (RawData[1] << 8) | RawData[0]);
            CPU_Rev_ID = (UInt32)((RawData[7] << 24) | (RawData[6] << 16) | (RawData[5] << 8) | RawData[4]);
            DeviceUID[0] = (UInt32)((UInt32)(RawData[11] << 24) | (UInt32)(RawData[10] << 16) | (UInt32)(RawData[9] << 8) | RawData[8]);
            DeviceUID[1] = (UInt32)((RawData[15] << 24) | (RawData[14] << 16) | (RawData[13] << 8) | RawData[12]);
            DeviceUID[2] = (UInt32)((RawData[19] << 24) | (RawData[18] << 16) | (RawData[17] << 8) | RawData[16]);
            FlashSize_byte = (UInt32)((RawData[23] << 24) | (RawData[22] << 16) | (RawData[21] << 8) | RawData[20]);
            FlashPageSize_byte = (UInt32)((RawData[27] << 24) | (RawData[26] << 16) | (RawData[25] << 8) | RawData[24]);
            HAL_Rev = (UInt32)((RawData[31] << 24) | (RawData[30] << 16) | (RawData[29] << 8) | RawData[28]);
        }
    }
}
