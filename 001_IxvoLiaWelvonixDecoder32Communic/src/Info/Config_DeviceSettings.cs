/*
 * Decodes a fixed-layout settings block into readable fields: three text fields, a version number,
 * eight feature flags taken one bit each from a single byte, and a 2-bit level. Parse copies each
 * slice into a private raw array at a running offset and then derives the public fields from those
 * arrays. Both constructors leave the defaults (empty strings, zero, false) in place until Parse
 * runs with a non-empty array.
 */
using System;
using System.Linq;
using System.Text;

namespace IxvoLia.WelvonixDecoder32_Communication.Info
{
    public class Config_DeviceSettings
    {
        public string TimeStamp_Date = "";
        public string TimeStamp_Time = "";
        public string SerialNumber = "";
        public UInt16 VersionNr = 0;
        public byte FNLevel = 0;
        public bool KeyLockFeatureEnabled = false;
        public bool BackLightFeatureEnabled = false;
        public bool DimmingFeatureEnabled = false;
        public bool SensitivityCtrlFeatureEnabled = false;
        public bool TouchFeedbackCtrlFeatureEnabled = false;
        public bool MouseEnabled = false;
        public bool NumpadEnabled = false;
        public bool KeyboardEnabled = false;

        private byte[] TimeStamp_Date_Raw = new byte[12];
        private byte[] TimeStamp_Time_Raw = new byte[9];
        private byte[] Serial_Raw = new byte[12];
        private byte[] Version_Raw = new byte[2];
        /// <summary>
        /// This array starts empty and is indexed only after Parse has filled it from the input.
        /// </summary>
        private byte[] Flags_Raw = new byte[0];
        private byte[] DeviceSettingsCRC_Raw = new byte[4];

        public Config_DeviceSettings() 
        { 
        }

        public Config_DeviceSettings(byte[] RawData) : this()
        {
            Parse(RawData);
        }

        public void Parse(byte[] RawData)
        {
            // An empty array leaves every field as it was, and a null array makes Count() throw
            // ArgumentNullException.
            if(RawData.Count() > 0)
            {
                int ByteCount = 0;
                // The offsets are date 0-11, time 12-20, serial 21-32, version 33-34, flags 35,
                // level 36 and CRC 37-40, 41 bytes in all. Take stops at the end of short input,
                // but the [0] index for the level throws when fewer than 37 bytes arrive.
                TimeStamp_Date_Raw = RawData.Take(12).ToArray();
                ByteCount += 12;
                TimeStamp_Time_Raw = RawData.Skip(ByteCount).Take(9).ToArray();
                ByteCount += 9;
                Serial_Raw = RawData.Skip(ByteCount).Take(12).ToArray();
                ByteCount += 12;
                Version_Raw = RawData.Skip(ByteCount).Take(2).ToArray();
                ByteCount += 2;
                Flags_Raw = RawData.Skip(ByteCount).Take(1).ToArray();
                ByteCount += 1;
                // Only the low two bits are kept, so the level ranges from 0 to 3; a byte of 0x07
                // gives 3.
                FNLevel = (byte)((RawData.Skip(ByteCount).Take(1).ToArray())[0] & 0x03);
                ByteCount += 1;
                DeviceSettingsCRC_Raw = RawData.Skip(ByteCount).Take(4).ToArray();

                // The version is big-endian: bytes 01 02 give 0x0102, which is 258.
                VersionNr = (ushort)((Version_Raw[0] << 8) | (Version_Raw[1]));

                // Each flag bit maps to one feature, from bit 0 for KeyLock up to bit 7 for
                // Keyboard. For example, 0xA1 sets KeyLock, Mouse and Keyboard and clears the
                // other five.
                if((Flags_Raw[0] & 0x01) == 0x01)
                {
                    KeyLockFeatureEnabled = true;
                }
                else
                {
                    KeyLockFeatureEnabled = false;
                }
                
                if((Flags_Raw[0] & 0x02) == 0x00)
                {
                    BackLightFeatureEnabled = false;
                }
                else
                {
                    BackLightFeatureEnabled = true;
                }

                if((Flags_Raw[0] & 0x04) == 0x00)
                {
                    DimmingFeatureEnabled = false;
                }
                else
                {
                    DimmingFeatureEnabled = true;
                }

                if((Flags_Raw[0] & 0x08) == 0x00)
                {
                    SensitivityCtrlFeatureEnabled = false;
                }
                else
                {
                    SensitivityCtrlFeatureEnabled = true;
                }
                
                if((Flags_Raw[0] & 0x10) == 0x00)
                {
                    TouchFeedbackCtrlFeatureEnabled = false;
                }
                else
                {
                    TouchFeedbackCtrlFeatureEnabled = true;
                }


                if((Flags_Raw[0] & 0x20) == 0x00)
                {
                    MouseEnabled = false;
                }
                else
                {
                    MouseEnabled = true;
                }

                if((Flags_Raw[0] & 0x40) == 0x00)
                {
                    NumpadEnabled = false;
                }
                else
                {
                    NumpadEnabled = true;
                }

                if((Flags_Raw[0] & 0x80) == 0x00)
                {
                    KeyboardEnabled = false;
                }
                else
                {
                    KeyboardEnabled = true;
                }

                // Encoding.Default depends on the platform. Every byte of each slice is decoded,
                // so any non-text bytes in a slice appear in the resulting string.
                TimeStamp_Date  = System.Text.Encoding.Default.GetString(TimeStamp_Date_Raw);
                TimeStamp_Time = System.Text.Encoding.Default.GetString(TimeStamp_Time_Raw);
                SerialNumber = System.Text.Encoding.Default.GetString(Serial_Raw);
            }
        }
    }
}
