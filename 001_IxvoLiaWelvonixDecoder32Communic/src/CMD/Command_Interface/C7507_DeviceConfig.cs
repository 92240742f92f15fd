/*
 * Holds one raw device-configuration record and exposes its fields as typed properties. Misc is a
 * 32-bit word split into bit fields, and most other fields are 16-bit raw counts. Each count also
 * has a decimal view that applies a fixed factor. There are also 16-entry per-step arrays and two
 * 32-byte ASCII text buffers. Parse fills the record by marshalling received bytes into its
 * unmanaged layout. The properties then read and edit that one shared record, and GetBytes
 * marshals it back into bytes. The usual order of calls is Parse, then edits, then GetBytes.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    /// <summary>
    /// Overrides GetBytes and Parse from STM32_Parameter_Base. Every property below works on the
    /// single Config record, so properties that share storage, such as MotorFeedExist and
    /// useMotorFeed, see each other's writes.
    /// </summary>
    public class C7507_DeviceConfig : STM32_Parameter_Base
    {
        /// <summary>
        /// Parse and GetBytes read and write this record through Marshal in its declared memory
        /// layout. Each successful Parse replaces it as a whole.
        /// </summary>
        private tC7507_DeviceConfig_Raw Config;

        public C7507_DeviceConfig()
        {
        }

        //Misc settings

        public byte SilvacScaleUnit
        {
            get
            {
                // Misc packs these fields: bit 0 scale unit, bit 1 measurement direction, bits 2-3
                // resolution, bits 4-19 instrument ID, bit 20 motor feed, bits 24-27 display type
                // and bits 28-31 language. No property here touches bits 21-23.
                return (byte)(Config.Misc & 0x01);
            }
            set
            {
                // Each Misc setter clears its own field with a mask and then ORs in the masked
                // value, so the other fields survive. Oversized input is cut: here only bit 0 of
                // value is kept, so 3 stores 1.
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
                // This is a two-bit field, so the getter returns 0 to 3.
                return (byte)((Config.Misc >> 2) & 0x03);
            }
            set
            {
                uint ClearMask = 0xFFFFFFF3;

                Config.Misc &= ClearMask;
                // value & 0x03 drops the higher bits, so setting 6 (binary 110) stores 2.
                Config.Misc |= (uint)((value & 0x03) << 2);
            }
        }

        public UInt16 SilvacInstrumentID
        {
            get
            {
                // Reads sixteen bits starting at bit 4. For example, Misc 0x00012340 gives 0x1234.
                return (UInt16)((Config.Misc >> 4) & 0xFFFF);
            }
            set
            {
                uint ClearMask = 0xFFF0000F;

                Config.Misc &= ClearMask;
                // No mask on value is needed, because a UInt16 shifted left by 4 fills exactly
                // bits 4-19, which ClearMask has just zeroed.
                Config.Misc |= ((uint)value << 4);
            }
        }

        public byte MotorFeedExist
        {
            get
            {
                // Bit 20 is also read and written by useMotorFeed, so both views always agree.
                return (byte)((Config.Misc >> 20) & 0x01);
            }
            set
            {
                uint ClearMask = 0xFFEFFFFF;

                Config.Misc &= ClearMask;

                // Only bit 0 of value decides the flag: any odd byte sets it and any even byte
                // leaves it cleared.
                if ((value & 0x01) == 0x01)
                {
                    Config.Misc |= (uint)(0x00100000);
                }
            }
        }

        /// <summary>
        /// This is the boolean view of the same bit 20 as MotorFeedExist.
        /// </summary>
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
                // Four-bit field, 0 to 15. The setter reduces a value of 16 or more with & 0x0F,
                // so 18 stores 2.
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
                // Raw stored count. Speed_1_Scaled reads and writes the same field in units of
                // 0.01.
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
                // The product is computed in double and then converted to decimal. For example,
                // raw 1234 reads as 12.34.
                return (decimal)(Config.Speed_1 * 0.01);
            }
            set
            {
                // Multiplying by 1 / 0.01m, which is exactly 100, turns the user value back into
                // raw counts. Valid input runs from 0 to 655.35.
                decimal scaledValue = value * (1 / 0.01m);

                // The range is checked on the decimal before the cast, so the caller gets
                // ArgumentOutOfRangeException. For example, 655.36 becomes 65536 and throws.
                if (scaledValue > UInt16.MaxValue)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Max = {0}", (decimal)UInt16.MaxValue * 0.01m));
                }
                else if (scaledValue < 0)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Min = {0}", (decimal)UInt16.MaxValue * 0.01m));
                }

                // The cast truncates toward zero, so extra precision is dropped: 12.349 becomes
                // 1234.9 and is stored as 1234.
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
                // Same 0.01 factor as Speed_1_Scaled, so raw 500 reads as 5 and the setter accepts
                // 0 to 655.35.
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
                // The timeouts use 0.001 per count: raw 1500 reads as 1.5, and the setter accepts
                // 0 to 65.535.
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

                // Truncation applies here too: 2.0004 becomes 2000.4 and is stored as 2000.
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
                return (decimal)(Config.TimeoutMotor_Down * 0.001);
            }
            set
            {
                // Same 0.001 factor as TimeoutMotor_Up_Scaled: 0.25 becomes 250 raw counts.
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
                // DiameterRoller uses 0.01 per count, so raw 4550 reads as 45.5.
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
        /// GearNum and GearDen are plain bytes from 0 to 255. Nothing checks one against the other,
        /// and zero is accepted.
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
                // Returns the array held in Config itself, not a copy, so writing into the
                // returned array changes the record that GetBytes sends.
                return Config.TimeHold;
            }
            set
            {
                // Arrays with fewer than 16 entries are ignored without error. Longer arrays
                // contribute only their first 16 values.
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
            // An index outside 0..15 returns 0 instead of throwing, so a 0 result does not tell a
            // bad index from a stored zero.
            if (Index >= 0 && Index < 16)
            {
                return (decimal)(Config.TimeHold[Index] * 0.01);
            }

            return 0;
        }

        public void Set_TimeHold_Scaled(int Index, decimal Value)
        {
            // Uses 0.01 per count like the getter. Index is used directly as the array position,
            // so the caller supplies 0..15.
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
                // Like TimeHold, this returns the live array inside Config.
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
                // Feed entries read the same way as TimeHold entries: raw 250 at any valid index
                // reads as 2.5.
                return (decimal)(Config.Feed[Index] * 0.01);
            }

            return 0;
        }

        public void Set_Feed_Scaled(int Index, decimal Value)
        {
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
                // Plain count with no scaled view and no range check beyond the UInt16 type.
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
                // SpeedHMI uses 0.01 per count, the same factor as Speed_1.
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
                // TimeHoldHMI is scaled by 0.001, while the per-step TimeHold entries use 0.01, so
                // raw 250 reads as 0.25 here.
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
                // LiftUpTrack uses 0.1 per count: raw 25 reads as 2.5, and the setter accepts 0 to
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
                // Copies exactly 32 bytes, and only when at least 32 are given. Shorter arrays are
                // ignored and the old name stays.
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
                // Decodes all 32 bytes as ASCII, so the zero padding becomes NUL characters.
                string Converted = System.Text.Encoding.ASCII.GetString(Config.DeviceName);
                // Removes every NUL, not only trailing ones, and then trims whitespace. Bytes for
                // "AB" followed by zeros give "AB", and "A", NUL, "B" would also give "AB".
                string regexedString = Regex.Replace(Converted, @"\0", "").Trim();

                return regexedString;
            }
            set
            {
                // Null or empty input returns at once and leaves the stored name unchanged.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                byte[] temp = System.Text.Encoding.ASCII.GetBytes(value);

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
                // Same rule as the DeviceName setter: at least 32 bytes are needed, and only the
                // first 32 are taken.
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
                // Text is cleaned like the device name: every NUL is removed and surrounding
                // whitespace is trimmed.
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

                // Always rewrites all 32 bytes of Text, zero-padding after the string.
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

        public override byte[] GetBytes()
        {
            try
            {
                // Marshal.SizeOf gives the unmanaged size of the record, which fixes the length of
                // the returned array.
                int DataSize = System.Runtime.InteropServices.Marshal.SizeOf(Config);

                byte[] arr = new byte[DataSize];

                IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(DataSize);

                // Writes Config's fields into unmanaged memory in their declared layout. Those
                // bytes are then copied into arr and the unmanaged buffer is freed.
                Marshal.StructureToPtr(Config, ptr, true);

                Marshal.Copy(ptr, arr, 0, DataSize);

                Marshal.FreeHGlobal(ptr);

                return arr;
            }
            catch (Exception)
            {
                //Not needed
            }

            // Any marshalling failure yields an empty array, so callers must check the length
            // before sending.
            return new byte[0];
        }

        public override void Parse(byte[] Data)
        {
            if (Data == null)
            {
                // Null input is ignored and the previous Config stays.
                return;
            }

            try
            {
                int size = Marshal.SizeOf(typeof(tC7507_DeviceConfig_Raw));

                // The buffer is at least the record size. Shorter Data leaves the trailing bytes
                // zero, so fields past the end of the payload parse as zero. Extra bytes beyond
                // the record are copied but never read.
                byte[] buffer = new byte[Math.Max(size, Data.Length)];

                Array.Copy(Data, buffer, Data.Length);

                IntPtr ptr = Marshal.AllocHGlobal(buffer.Length);

                Marshal.Copy(buffer, 0, ptr, buffer.Length);

                // PtrToStructure builds a fresh record from the buffer and replaces Config as a
                // whole.
                Config = (tC7507_DeviceConfig_Raw)Marshal.PtrToStructure(ptr, typeof(tC7507_DeviceConfig_Raw));

                Marshal.FreeHGlobal(ptr);
            }
            catch (Exception)
            {
                // Any failure surfaces as a plain Exception with the message ParserError, and the
                // original exception is not attached.
                throw new Exception("ParserError");
            }
        }
    }
}
