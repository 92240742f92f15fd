/*
 * Holds one raw device-configuration record whose layout adds a 32-bit DisplaySettings word, and
 * exposes all its fields as typed properties. Misc and DisplaySettings are each split into bit
 * fields. Most other values are 16-bit raw counts with decimal views that apply a fixed factor.
 * There are also 16-entry per-step arrays and two 32-byte ASCII text buffers. Parse marshals
 * received bytes into the record, the properties edit that shared record in place, and GetBytes
 * marshals it back. So the usual order is Parse, then edits, then GetBytes.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    /// <summary>
    /// Overrides GetBytes and Parse from STM32_Parameter_Base. All properties act on the single
    /// Config record, so properties that share bits, such as isDayMode and isNightMode, always
    /// reflect each other.
    /// </summary>
    public class C7507_DeviceConfig_V102 : STM32_Parameter_Base
    {
        /// <summary>
        /// Marshal fills and reads this record in its declared layout. Parse replaces it as a whole
        /// each time it succeeds.
        /// </summary>
        private tC7507_DeviceConfig_Raw_V102 Config;

        public C7507_DeviceConfig_V102()
        {
        }

        //Misc settings

        public byte SilvacScaleUnit
        {
            get
            {
                // Misc layout: bit 0 scale unit, bit 1 measurement direction, bits 2-3 resolution,
                // bits 4-19 instrument ID, bit 20 motor feed, bits 24-27 display type, bits 28-31
                // language. Bits 21-23 are left alone.
                return (byte)(Config.Misc & 0x01);
            }
            set
            {
                // The setter clears only bit 0 and then stores bit 0 of value, so other Misc
                // fields keep their state and 2 stores 0.
                uint ClearMask = 0xFFFFFFFE;

                Config.Misc &= ClearMask;
                Config.Misc |= (uint)(value & 0x01);
            }
        }

        public byte SilvacMeasurementDir
        {
            get
            {
                return (byte)((Config.Misc >> 1) & 0x01);
            }
            set
            {
                uint ClearMask = 0xFFFFFFFD;

                Config.Misc &= ClearMask;
                Config.Misc |= (uint)((value & 0x01) << 1);
            }
        }

        public byte SilvacResolution
        {
            get
            {
                // The resolution field is two bits wide, giving 0 to 3.
                return (byte)((Config.Misc >> 2) & 0x03);
            }
            set
            {
                uint ClearMask = 0xFFFFFFF3;

                Config.Misc &= ClearMask;
                // Higher bits of value are discarded, so setting 7 stores 3.
                Config.Misc |= (uint)((value & 0x03) << 2);
            }
        }

        public UInt16 SilvacInstrumentID
        {
            get
            {
                // Sixteen bits from bit 4: Misc 0x000ABCD0 gives 0xABCD.
                return (UInt16)((Config.Misc >> 4) & 0xFFFF);
            }
            set
            {
                uint ClearMask = 0xFFF0000F;

                Config.Misc &= ClearMask;
                // A UInt16 shifted left by 4 occupies bits 4-19 exactly, matching the bits
                // ClearMask zeroed, so no further mask is needed.
                Config.Misc |= ((uint)value << 4);
            }
        }

        public byte MotorFeedExist
        {
            get
            {
                // Bit 20 is shared with useMotorFeed, so both report the same state.
                return (byte)((Config.Misc >> 20) & 0x01);
            }
            set
            {
                uint ClearMask = 0xFFEFFFFF;

                Config.Misc &= ClearMask;

                // Only the lowest bit of value matters: 1 or 3 set the flag, while 0 or 2 leave it
                // clear.
                if ((value & 0x01) == 0x01)
                {
                    Config.Misc |= (uint)(0x00100000);
                }
            }
        }

        public bool useMotorFeed
        {
            get
            {
                if (((Config.Misc >> 20) & 0x01) == 0x01)
                {
                    return true;
                }

                return false;
            }
            set
            {
                uint ClearMask = 0xFFEFFFFF;

                Config.Misc &= ClearMask;
                if (value)
                {
                    Config.Misc |= (uint)(0x00100000);
                }
            }
        }

        public byte DisplayType
        {
            get
            {
                // Four bits from bit 24, so values run 0 to 15, and a setter value of 20 stores 4.
                return (byte)((Config.Misc >> 24) & 0x0F);
            }
            set
            {
                uint ClearMask = 0xF0FFFFFF;

                Config.Misc &= ClearMask;
                Config.Misc |= (uint)((value & 0x0F) << 24);
            }
        }

        public byte Language
        {
            get
            {
                return (byte)((Config.Misc >> 28) & 0x0F);
            }
            set
            {
                uint ClearMask = 0x0FFFFFFF;

                Config.Misc &= ClearMask;
                Config.Misc |= (uint)((value & 0x0F) << 28);
            }
        }

        // Independed settings
        public UInt16 Speed_1
        {
            get
            {
                // Raw count. Speed_1_Scaled views the same field in units of 0.01.
                return Config.Speed_1;
            }
            set
            {
                Config.Speed_1 = value;
            }
        }

        public decimal Speed_1_Scaled
        {
            get
            {
                // Computed in double and converted to decimal: raw 250 reads as 2.5.
                return (decimal)(Config.Speed_1 * 0.01);
            }
            set
            {
                // 1 / 0.01m is exactly 100, so 2.5 becomes 250 raw counts. Accepted input runs
                // from 0 to 655.35.
                decimal scaledValue = value * (1 / 0.01m);

                // Out-of-range input throws ArgumentOutOfRangeException before the cast: 700
                // becomes 70000, which exceeds 65535.
                if (scaledValue > UInt16.MaxValue)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Max = {0}", (decimal)UInt16.MaxValue * 0.01m));
                }
                else if (scaledValue < 0)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Min = {0}", (decimal)UInt16.MaxValue * 0.01m));
                }

                // The cast truncates: 1.239 becomes 123.9 and is stored as 123.
                Config.Speed_1 = (UInt16)scaledValue;
            }
        }

        public UInt16 Speed_2
        {
            get
            {
                return Config.Speed_2;
            }
            set
            {
                Config.Speed_2 = value;
            }
        }

        public decimal Speed_2_Scaled
        {
            get
            {
                return (decimal)(Config.Speed_2 * 0.01);
            }
            set
            {
                // Speed_2_Scaled uses the same 0.01 factor and the same 0 to 655.35 range as
                // Speed_1_Scaled.
                decimal scaledValue = value * (1 / 0.01m);

                if (scaledValue > UInt16.MaxValue)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Max = {0}", (decimal)UInt16.MaxValue * 0.01m));
                }
                else if (scaledValue < 0)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Min = {0}", (decimal)UInt16.MaxValue * 0.01m));
                }

                Config.Speed_2 = (UInt16)scaledValue;
            }
        }

        public UInt16 TimeoutMotor_Up
        {
            get
            {
                return Config.TimeoutMotor_Up;
            }
            set
            {
                Config.TimeoutMotor_Up = value;
            }
        }

        public decimal TimeoutMotor_Up_Scaled
        {
            get
            {
                // Timeouts count in steps of 0.001: raw 3000 reads as 3, and the setter takes 0 to
                // 65.535.
                return (decimal)(Config.TimeoutMotor_Up * 0.001);
            }
            set
            {
                decimal scaledValue = value * (1 / 0.001m);

                if (scaledValue > UInt16.MaxValue)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Max = {0}", (decimal)UInt16.MaxValue * 0.001m));
                }
                else if (scaledValue < 0)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Min = {0}", (decimal)UInt16.MaxValue * 0.001m));
                }

                // Fractions below one raw step are cut off: 0.0019 becomes 1.9 and is stored as 1.
                Config.TimeoutMotor_Up = (UInt16)scaledValue;
            }
        }

        public UInt16 TimeoutMotor_Down
        {
            get
            {
                return Config.TimeoutMotor_Down;
            }
            set
            {
                Config.TimeoutMotor_Down = value;
            }
        }

        public decimal TimeoutMotor_Down_Scaled
        {
            get
            {
                // Same 0.001 factor as the up timeout.
                return (decimal)(Config.TimeoutMotor_Down * 0.001);
            }
            set
            {
                decimal scaledValue = value * (1 / 0.001m);

                if (scaledValue > UInt16.MaxValue)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Max = {0}", (decimal)UInt16.MaxValue * 0.001m));
                }
                else if (scaledValue < 0)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Min = {0}", (decimal)UInt16.MaxValue * 0.001m));
                }

                Config.TimeoutMotor_Down = (UInt16)scaledValue;
            }
        }

        public UInt16 DiameterRoller
        {
            get
            {
                return Config.DiameterRoller;
            }
            set
            {
                Config.DiameterRoller = value;
            }
        }

        public decimal DiameterRoller_Scaled
        {
            get
            {
                // Roller diameter uses 0.01 per count: raw 3000 reads as 30.
                return (decimal)(Config.DiameterRoller * 0.01);
            }
            set
            {
                decimal scaledValue = value * (1 / 0.01m);

                if (scaledValue > UInt16.MaxValue)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Max = {0}", (decimal)UInt16.MaxValue * 0.01m));
                }
                else if (scaledValue < 0)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Min = {0}", (decimal)UInt16.MaxValue * 0.01m));
                }

                Config.DiameterRoller = (UInt16)scaledValue;
            }
        }

        /// <summary>
        /// Gear numerator and denominator are bare bytes with no validation; a zero denominator is
        /// stored as given.
        /// </summary>
        public byte GearNum
        {
            get
            {
                return Config.GearNum;
            }
            set
            {
                Config.GearNum = value;
            }
        }

        public byte GearDen
        {
            get
            {
                return Config.GearDen;
            }
            set
            {
                Config.GearDen = value;
            }
        }

        public UInt16 MotorStepps
        {
            get
            {
                // Plain count with no scaled form.
                return Config.MotorStepps;
            }
            set
            {
                Config.MotorStepps = value;
            }
        }

        // Time/Feed per meas setps
        public UInt16[] TimeHold
        {
            get
            {
                // The getter returns Config's own array rather than a copy, so element writes on
                // it reach GetBytes.
                return Config.TimeHold;
            }
            set
            {
                // An array must have at least 16 entries to be taken; a shorter one is silently
                // ignored, and a longer one gives only its first 16 values.
                if (value.Count() > 15)
                {
                    for (int i = 0; i < 16; i++)
                    {
                        Config.TimeHold[i] = value[i];
                    }
                }
            }
        }

        public decimal TimeHold_Scaled(int Index)
        {
            // Indexes outside 0..15 give 0, the same as a stored zero.
            if (Index >= 0 && Index < 16)
            {
                return (decimal)(Config.TimeHold[Index] * 0.01);
            }

            return 0;
        }

        public void Set_TimeHold_Scaled(int Index, decimal Value)
        {
            // Scales by 100, so 1.5 becomes raw 150. Index is not checked here and must be 0..15.
            decimal scaledValue = Value * (1 / 0.01m);

            if (scaledValue > UInt16.MaxValue)
            {
                throw new ArgumentOutOfRangeException(string.Format("Max = {0}", (decimal)UInt16.MaxValue * 0.01m));
            }
            else if (scaledValue < 0)
            {
                throw new ArgumentOutOfRangeException(string.Format("Min = {0}", (decimal)UInt16.MaxValue * 0.01m));
            }

            Config.TimeHold[Index] = (UInt16)scaledValue;
        }

        public UInt16[] Feed
        {
            get
            {
                // Returns the live Feed array inside Config.
                return Config.Feed;
            }
            set
            {
                if (value.Count() > 15)
                {
                    for (int i = 0; i < 16; i++)
                    {
                        Config.Feed[i] = value[i];
                    }
                }
            }
        }

        public decimal Feed_Scaled(int Index)
        {
            if (Index >= 0 && Index < 16)
            {
                // A raw Feed value of 120 reads as 1.2. Bad indexes return 0.
                return (decimal)(Config.Feed[Index] * 0.01);
            }

            return 0;
        }

        public void Set_Feed_Scaled(int Index, decimal Value)
        {
            // Like Set_TimeHold_Scaled: scales by 100, rejects results outside 0..65535, and uses
            // Index as given.
            decimal scaledValue = Value * (1 / 0.01m);

            if (scaledValue > UInt16.MaxValue)
            {
                throw new ArgumentOutOfRangeException(string.Format("Max = {0}", (decimal)UInt16.MaxValue * 0.01m));
            }
            else if (scaledValue < 0)
            {
                throw new ArgumentOutOfRangeException(string.Format("Min = {0}", (decimal)UInt16.MaxValue * 0.01m));
            }

            Config.Feed[Index] = (UInt16)scaledValue;
        }

        // HMI Settings
        public UInt16 AutomaticSamples
        {
            get
            {
                // Plain sample count with no scaled view.
                return Config.AutomaticSamples;
            }
            set
            {
                Config.AutomaticSamples = value;
            }
        }

        public UInt16 SpeedHMI
        {
            get
            {
                return Config.SpeedHMI;
            }
            set
            {
                Config.SpeedHMI = value;
            }
        }

        public decimal SpeedHMI_Scaled
        {
            get
            {
                // The HMI speed uses 0.01 per count.
                return (decimal)(Config.SpeedHMI * 0.01);
            }
            set
            {
                decimal scaledValue = value * (1 / 0.01m);

                if (scaledValue > UInt16.MaxValue)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Max = {0}", (decimal)UInt16.MaxValue * 0.01m));
                }
                else if (scaledValue < 0)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Min = {0}", (decimal)UInt16.MaxValue * 0.01m));
                }

                Config.SpeedHMI = (UInt16)scaledValue;
            }
        }

        public UInt16 FeedHMI
        {
            get
            {
                return Config.FeedHMI;
            }
            set
            {
                Config.FeedHMI = value;
            }
        }

        public decimal FeedHMI_Scaled
        {
            get
            {
                // The HMI feed uses 0.01 per count: raw 75 reads as 0.75.
                return (decimal)(Config.FeedHMI * 0.01);
            }
            set
            {
                decimal scaledValue = value * (1 / 0.01m);

                if (scaledValue > UInt16.MaxValue)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Max = {0}", (decimal)UInt16.MaxValue * 0.01m));
                }
                else if (scaledValue < 0)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Min = {0}", (decimal)UInt16.MaxValue * 0.01m));
                }

                Config.FeedHMI = (UInt16)scaledValue;
            }
        }

        public UInt16 TimeHoldHMI
        {
            get
            {
                return Config.TimeHoldHMI;
            }
            set
            {
                Config.TimeHoldHMI = value;
            }
        }

        public decimal TimeHoldHMI_Scaled
        {
            get
            {
                // The HMI hold time uses 0.001 per count, while the per-step TimeHold values use
                // 0.01.
                return (decimal)(Config.TimeHoldHMI * 0.001);
            }
            set
            {
                decimal scaledValue = value * (1 / 0.001m);

                if (scaledValue > UInt16.MaxValue)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Max = {0}", (decimal)UInt16.MaxValue * 0.001m));
                }
                else if (scaledValue < 0)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Min = {0}", (decimal)UInt16.MaxValue * 0.001m));
                }

                Config.TimeHoldHMI = (UInt16)scaledValue;
            }
        }

        public UInt16 LiftUpTrack
        {
            get
            {
                return Config.LiftUpTrack;
            }
            set
            {
                Config.LiftUpTrack = value;
            }
        }

        public decimal LiftUpTrack_Scaled
        {
            get
            {
                // Lift-up uses 0.1 per count: raw 12 reads as 1.2, with a setter range of 0 to
                // 6553.5.
                return (decimal)(Config.LiftUpTrack * 0.1);
            }
            set
            {
                decimal scaledValue = value * (1 / 0.1m);

                if (scaledValue > UInt16.MaxValue)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Max = {0}", (decimal)UInt16.MaxValue * 0.1m));
                }
                else if (scaledValue < 0)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Min = {0}", (decimal)UInt16.MaxValue * 0.1m));
                }

                Config.LiftUpTrack = (UInt16)scaledValue;
            }
        }

        public byte[] DeviceName
        {
            get
            {
                return Config.DeviceName;
            }
            set
            {
                // At least 32 bytes are required, and only the first 32 are copied. Shorter input
                // leaves the name as it was.
                if (value.Count() > 31)
                {
                    for (int i = 0; i < 32; i++)
                    {
                        Config.DeviceName[i] = value[i];
                    }
                }
            }
        }

        public string DeviceName_String
        {
            get
            {
                // ASCII decoding of all 32 bytes, including zero padding.
                string Converted = System.Text.Encoding.ASCII.GetString(Config.DeviceName);
                // Strips every NUL character anywhere in the string and then trims whitespace, so
                // zero-padded names come back without padding.
                string regexedString = Regex.Replace(Converted, @"\0", "").Trim();

                return regexedString;
            }
            set
            {
                // Null or empty strings leave the stored name untouched.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                byte[] temp = System.Text.Encoding.ASCII.GetBytes(value);

                // Fills all 32 bytes: "Unit A" takes bytes 0-5 and zeroes 6-31. Anything past 32
                // bytes is dropped with no terminating zero.
                for (int i = 0; i < 32; i++)
                {
                    if (i >= temp.Count())
                    {
                        Config.DeviceName[i] = 0;
                    }
                    else
                    {
                        Config.DeviceName[i] = temp[i];
                    }
                }
            }
        }

        public byte[] Text
        {
            get
            {
                return Config.Text;
            }
            set
            {
                // Needs at least 32 bytes and copies exactly 32.
                if (value.Count() > 31)
                {
                    for (int i = 0; i < 32; i++)
                    {
                        Config.Text[i] = value[i];
                    }
                }
            }
        }

        public string Text_String
        {
            get
            {
                string Converted = System.Text.Encoding.ASCII.GetString(Config.Text);
                // Text is cleaned the same way as the device name: NULs are removed and whitespace
                // is trimmed.
                string regexedString = Regex.Replace(Converted, @"\0", "").Trim();

                return regexedString;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                byte[] temp = System.Text.Encoding.ASCII.GetBytes(value);

                // Rewrites all 32 Text bytes, padding with zeros after the encoded string.
                for (int i = 0; i < 32; i++)
                {
                    if (i >= temp.Count())
                    {
                        Config.Text[i] = 0;
                    }
                    else
                    {
                        Config.Text[i] = temp[i];
                    }
                }
            }
        }

        /// <summary>
        /// DisplaySettings layout: bits 0-7 device type, bit 8 calibration flag, bits 9-11
        /// rotation, bits 12-19 brightness, bit 20 day/night, bits 21-22 logo type. Bits 23-31 are
        /// not touched here.
        /// </summary>
        public eC7083_Wolf_DeviceType DeviceType
        {
            get
            {
                // Only a zero low byte reads as DMG2020. Any nonzero low byte, not just 1, reads
                // as DMG2006.
                if ((Config.DisplaySettings & 0x000000FF) == 0)
                {
                    return eC7083_Wolf_DeviceType.DMG2020;
                }

                return eC7083_Wolf_DeviceType.DMG2006;
            }
            set
            {
                uint mask = ~(uint)(0x000000FF);

                Config.DisplaySettings &= mask;

                // The setter stores only 0 or 1. DMG2006 writes 1, while DMG2020 or any other
                // value leaves the cleared 0, which reads back as DMG2020.
                if (value == eC7083_Wolf_DeviceType.DMG2006)
                {
                    Config.DisplaySettings |= (uint)(0x00000001);
                }
            }
        }

        public bool DisplayCalibrationDone
        {
            get
            {
                // Bit 8 is the calibration flag; every other bit is ignored.
                if ((Config.DisplaySettings & 0x00000100) > 0)
                {
                    return true;
                }

                return false;
            }
            set
            {
                uint mask = ~(uint)(0x00000100);

                Config.DisplaySettings &= mask;

                if (value)
                {
                    Config.DisplaySettings |= (uint)(0x00000100);
                }
            }
        }

        public byte DisplayRotation
        {
            get
            {
                // Three bits from bit 9, 0 to 7: DisplaySettings 0x00000600 gives 3.
                return (byte)((Config.DisplaySettings & 0x00000E00) >> 9);
            }
            set
            {
                uint mask = ~(uint)(0x00000E00);

                Config.DisplaySettings &= mask;

                // value & 0x07 keeps the low three bits, so 9 stores 1.
                Config.DisplaySettings |= (((uint)(value & 0x07)) << 9);
            }
        }

        public byte DisplayBrightness
        {
            get
            {
                // Eight bits from bit 12: 0x00080000 gives 0x80, which is 128.
                return (byte)((Config.DisplaySettings & 0x000FF000) >> 12);
            }
            set
            {
                uint mask = ~(uint)(0x000FF000);

                Config.DisplaySettings &= mask;

                // Brightness is a full byte, so any value from 0 to 255 is stored as given.
                Config.DisplaySettings |= (((uint)(value & 0xFF)) << 12);
            }
        }

        /// <summary>
        /// isDayMode and isNightMode are two views of bit 20: clear means day and set means night,
        /// so exactly one of them reads true.
        /// </summary>
        public bool isDayMode
        {
            get
            {
                if ((byte)((Config.DisplaySettings & 0x00100000) >> 20) == 0)
                {
                    return true;
                }

                return false;
            }
            set
            {
                uint mask = ~(uint)(0x00100000);

                Config.DisplaySettings &= mask;

                // Setting isDayMode false sets the bit, which equals setting isNightMode true.
                // Setting isDayMode true clears the bit.
                if (!value)
                {
                    Config.DisplaySettings |= (uint)(0x00100000);
                }
            }
        }

        public bool isNightMode
        {
            get
            {
                if ((byte)((Config.DisplaySettings & 0x00100000) >> 20) == 1)
                {
                    return true;
                }

                return false;
            }
            set
            {
                uint mask = ~(uint)(0x00100000);

                Config.DisplaySettings &= mask;

                // Writes the same bit 20 as isDayMode, so setting isNightMode false switches the
                // record to day mode.
                if (value)
                {
                    Config.DisplaySettings |= (uint)(0x00100000);
                }
            }
        }

        public byte LogoType
        {
            get
            {
                // Two bits from bit 21, giving 0 to 3.
                return (byte)((Config.DisplaySettings & 0x00600000) >> 21);
            }
            set
            {
                uint mask = ~(uint)(0x00600000);

                Config.DisplaySettings &= mask;

                // Values above 3 are masked, so 5 stores 1.
                Config.DisplaySettings |= (((uint)(value & 0x03)) << 21);
            }
        }

        public override byte[] GetBytes()
        {
            try
            {
                // The unmanaged size of the record, which includes DisplaySettings, sets the
                // output length.
                int DataSize = System.Runtime.InteropServices.Marshal.SizeOf(Config);

                byte[] arr = new byte[DataSize];

                IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(DataSize);

                // Serializes Config into the unmanaged buffer; the bytes are then copied into arr
                // and the buffer is freed.
                Marshal.StructureToPtr(Config, ptr, true);

                Marshal.Copy(ptr, arr, 0, DataSize);

                Marshal.FreeHGlobal(ptr);

                return arr;
            }
            catch (Exception)
            {
                //Not needed
            }

            // A marshalling failure gives an empty array instead of an exception, so callers must
            // check the length.
            return new byte[0];
        }

        public override void Parse(byte[] Data)
        {
            if (Data == null)
            {
                // Null Data is ignored and the old record is kept.
                return;
            }

            try
            {
                int size = Marshal.SizeOf(typeof(tC7507_DeviceConfig_Raw_V102));

                // Data shorter than the record is zero-padded, so trailing fields such as
                // DisplaySettings read as 0 when absent. Any bytes past the record size are never
                // read.
                byte[] buffer = new byte[Math.Max(size, Data.Length)];

                Array.Copy(Data, buffer, Data.Length);

                IntPtr ptr = Marshal.AllocHGlobal(buffer.Length);

                Marshal.Copy(buffer, 0, ptr, buffer.Length);

                // The record is rebuilt from the buffer and replaces Config entirely.
                Config = (tC7507_DeviceConfig_Raw_V102)Marshal.PtrToStructure(ptr, typeof(tC7507_DeviceConfig_Raw_V102));

                Marshal.FreeHGlobal(ptr);
            }
            catch (Exception)
            {
                // Any failure is rethrown as a plain Exception with the message ParserError, and
                // the original exception is not attached.
                throw new Exception("ParserError");
            }
        }
    }
}
