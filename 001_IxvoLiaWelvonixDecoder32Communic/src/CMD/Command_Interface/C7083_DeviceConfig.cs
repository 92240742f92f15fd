/*
 * Holds the device configuration as one raw marshalled structure and exposes its fields for
 * editing. Several settings are bit fields packed into the single 32-bit Misc word. Others are
 * plain integers with a _Scaled Decimal twin that converts between user units and the stored
 * fixed-point counts. Every accessor reads or writes the one Config value, so Parse replaces all
 * earlier edits at once, and GetBytes turns the current state back into the byte image that Parse
 * accepts.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    public class C7083_DeviceConfig : STM32_Parameter_Base
    {
        /// <summary>
        /// Misc layout used by the properties below: bit 0 scale unit, bit 1 measurement direction,
        /// bits 2-3 resolution, bits 4-19 instrument ID, bit 20 motor feed, bits 24-27 display
        /// type, bits 28-31 language. No property touches bits 21-23, so they keep whatever Parse
        /// loaded.
        /// </summary>
        private tC7083_DeviceConfig_Raw Config;

        public C7083_DeviceConfig() { }

        #region VersionMisc Config
        /// <summary>
        /// 0 = gram  1 = picogram
        /// </summary>
        public Byte SilvacScaleUnit
        {
            // Getters shift their field down to bit 0 and mask it; for example, a Misc of 0x3
            // reads scale unit 1 and direction 1.
            get { return (byte)(Config.Misc & 0x01); }
            set
            {
                // Each Misc setter first clears only its own bits with a mask and then ORs in the
                // masked value, so the other settings in the word keep their bits.
                UInt32 mask = 0xFFFFFFFE;
                Config.Misc &= mask;
                // Only the lowest bit of value is kept, so setting 3 stores 1 and setting 2 stores
                // 0.
                Config.Misc |= (UInt32)((value & 0x01));
            }
        }

        /// <summary>
        /// 0 = down   1 = up
        /// </summary>
        public Byte SilvacMeasurementDir
        {
            get { return (byte)((Config.Misc >> 1) & 0x01); }
            set
            {
                UInt32 mask = 0xFFFFFFFD;
                Config.Misc &= mask;
                Config.Misc |= (UInt32)((value & 0x01) << 1);
            }
        }
        /// <summary>
        /// 0 = 0.1   1 = 0.01     2 = 0.001
        /// </summary>
        public Byte SilvacResolution
        {
            get { return (byte)((Config.Misc >> 2) & 0x03); }
            set
            {
                UInt32 mask = 0xFFFFFFF3;
                Config.Misc &= mask;
                // Two bits hold 0 to 3. A value of 2 becomes 2 << 2 = 0x8 in Misc, and 5 is cut to
                // 1.
                Config.Misc |= (UInt32)((value & 0x03) << 2);
            }
        }

        /// <summary>
        /// Silvac Instrument ID 
        /// </summary>
        public UInt16 SilvacInstrumentID
        {
            get { return (UInt16)((Config.Misc >> 4) & 0xFFFF); }
            set
            {
                // Clears bits 4 to 19, the full 16-bit span the ID occupies.
                UInt32 mask = 0xFFF0000F;
                Config.Misc &= mask;
                // No extra mask is needed, because a UInt16 shifted left by 4 is at most 0xFFFF0,
                // which stays inside bits 4 to 19. For example, ID 0x1234 becomes 0x12340.
                Config.Misc |= (UInt32)(value) << 4;
            }
        }

        /// <summary>
        /// 0 = do not exist    1 = exist
        /// </summary>
        public Byte MotorFeedExist
        {
            get { return (byte)((Config.Misc >> 20) & 0x01); }
            set
            {
                UInt32 mask = 0xFFEFFFFF;
                Config.Misc &= mask;
                // MotorFeedExist and useMotorFeed both read and write bit 20 (0x00100000), so
                // setting either one changes the other.
                if ((value & 0x01) == 0x01)
                    Config.Misc |= 0x00100000;
            }
        }

        /// <summary>
        /// 0 = do not exist    1 = exist
        /// </summary>
        public bool useMotorFeed
        {
            get
            {
                if (((Config.Misc >> 20) & 0x01) == 0x01)
                    return true;
                else
                    return false;
            }
            set
            {
                UInt32 mask = 0xFFEFFFFF;
                Config.Misc &= mask;
                if (value == true)
                    Config.Misc |= 0x00100000;
            }
        }

        /// <summary>
        /// 0=Backlight LED,  1=AV756,  2=AV764,  3=7073,  4=11218,(or other model by define mcc) 
        /// 5=16518,  6=16518/7ART,  7=16518/7ART/Blink(Silvac),  8=7083,
        /// 9=AV810,  10=7083/7ART,  11=AV978,  13=7083/7ART/Blink
        /// </summary>
        public Byte DisplayType
        {
            get { return (byte)((Config.Misc >> 24) & 0x0F); }
            set
            {
                UInt32 mask = 0xF0FFFFFF;
                Config.Misc &= mask;
                // Four bits hold 0 to 15. Larger values lose their upper bits, so 16 is stored as
                // 0.
                Config.Misc |= (UInt32)((value & 0x0F) << 24);
            }
        }

        /// <summary>
        /// 0 = English-US  1 = Spanish  2 = French-Canadian 
        /// </summary>
        public Byte Language
        {
            get { return (byte)((Config.Misc >> 28) & 0x0F); }
            set
            {
                UInt32 mask = 0x0FFFFFFF;
                Config.Misc &= mask;
                // Language takes the top four bits, so after the shift by 28 nothing can spill
                // past bit 31.
                Config.Misc |= (UInt32)((value & 0x0F) << 28);
            }
        }
        #endregion

        /// <summary>
        /// Decoder rise speed (1/100 scale)
        /// </summary>
        public UInt16 Speed_1
        {
            get { return Config.Speed_1; }
            set { Config.Speed_1 = value; }
        }
        /// <summary>
        /// Scaled Decoder rise speed (1/100 scale)
        /// </summary>
        public Decimal Speed_1_Scaled
        {
            // Scaled getters multiply the raw count by the step as a double and convert the result
            // to Decimal; for example, a Speed_1 of 150 reads as 1.5.
            get { return (Decimal)(Config.Speed_1 * 0.01); }
            set
            {
                // Every scaled setter follows this pattern: divide by the step to get a count,
                // reject anything outside 0 to 65535 before touching Config, then cast. The
                // Decimal cast drops the fraction, so 1.234 gives 123.4 and stores 123.
                Decimal n = value / 0.01M;
                // The limit in user units is 65535 * 0.01 = 655.35. A value such as 655.36 gives
                // 65536 and throws, leaving Speed_1 unchanged.
                if (n > UInt16.MaxValue)
                    throw new ArgumentOutOfRangeException(
                        string.Format("Max = {0}", UInt16.MaxValue*0.01));
                else if (n < 0)
                    throw new ArgumentOutOfRangeException(
                        string.Format("Min = {0}", 0));

                Config.Speed_1 = (UInt16)n;
            }
        }

        /// <summary>
        /// Decoder fall speed (1/100 scale)
        /// </summary>
        public UInt16 Speed_2
        {
            get { return Config.Speed_2; }
            set { Config.Speed_2 = value; }
        }
        /// <summary>
        /// Scaled Decoder fall speed (1/100 scale)
        /// </summary>
        public Decimal Speed_2_Scaled
        {
            get { return (Decimal)(Config.Speed_2 * 0.01); }
            set
            {
                Decimal n = value / 0.01M;
                if (n > UInt16.MaxValue)
                    throw new ArgumentOutOfRangeException(
                        string.Format("Max = {0}", UInt16.MaxValue * 0.01));
                else if (n < 0)
                    throw new ArgumentOutOfRangeException(
                        string.Format("Min = {0}", 0));

                Config.Speed_2 = (UInt16)n;
            }
        }

        /// <summary>
        /// Timeout for motor rise action (by strokes) (1/1000 scale)
        /// </summary>
        public UInt16 TimeoutMotor_Up
        {
            get { return Config.TimeoutMotor_Up; }
            set { Config.TimeoutMotor_Up = value; }
        }
        /// <summary>
        /// Scaled fTimeout for motor rise action (by strokes) (1/1000 scale)
        /// </summary>
        public Decimal TimeoutMotor_Up_Scaled
        {
            get { return (Decimal)(Config.TimeoutMotor_Up * 0.001); }
            set
            {
                // With a step of 0.001 the usable range is 0 to 65.535; for example, 1.5 becomes
                // 1500.
                Decimal n = value / 0.001M;
                if (n > UInt16.MaxValue)
                    throw new ArgumentOutOfRangeException(
                        string.Format("Max = {0}", UInt16.MaxValue * 0.001));
                else if (n < 0)
                    throw new ArgumentOutOfRangeException(
                        string.Format("Min = {0}", 0));

                Config.TimeoutMotor_Up = (UInt16)n;
            }
        }

        /// <summary>
        /// Timeout for motor fall action (by strokes) (1/1000 scale)
        /// </summary>
        public UInt16 TimeoutMotor_Down
        {
            get { return Config.TimeoutMotor_Down; }
            set { Config.TimeoutMotor_Down = value; }
        }
        /// <summary>
        /// Scaled fTimeout for motor fall action (by strokes) (1/1000 scale)
        /// </summary>
        public Decimal TimeoutMotor_Down_Scaled
        {
            get { return (Decimal)(Config.TimeoutMotor_Down * 0.001); }
            set
            {
                Decimal n = value / 0.001M;
                if (n > UInt16.MaxValue)
                    throw new ArgumentOutOfRangeException(
                        string.Format("Max = {0}", UInt16.MaxValue * 0.001));
                else if (n < 0)
                    throw new ArgumentOutOfRangeException(
                        string.Format("Min = {0}", 0));

                Config.TimeoutMotor_Down = (UInt16)n;
            }
        }


        /// <summary>
        /// Diameter of the motor roller in (1/100 scale)
        /// </summary>
        public UInt16 DiameterRoller
        {
            get { return Config.DiameterRoller; }
            set { Config.DiameterRoller = value; }
        }
        /// <summary>
        /// Scaled Diameter of the motor roller in (1/100 scale)
        /// </summary>
        public Decimal DiameterRoller_Scaled
        {
            get { return (Decimal)(Config.DiameterRoller * 0.01); }
            set
            {
                Decimal n = value / 0.01M;
                if (n > UInt16.MaxValue)
                    throw new ArgumentOutOfRangeException(
                        string.Format("Max = {0}", UInt16.MaxValue * 0.01));
                else if (n < 0)
                    throw new ArgumentOutOfRangeException(
                        string.Format("Min = {0}", 0));

                Config.DiameterRoller = (UInt16)n;
            }
        }

        /// <summary>
        /// Numerator of the mechanical gear factor
        /// </summary>
        public Byte GearNum
        {
            get { return Config.GearNum; }
            set { Config.GearNum = value; }
        }

        /// <summary>
        /// Denominator of the mechanical gear factor
        /// </summary>
        public Byte GearDen
        {
            get { return Config.GearDen; }
            set { Config.GearDen = value; }
        }

        /// <summary>
        /// Motor steps per rotation. For phantom silicon jig this should be 24
        /// </summary>
        public UInt16 MotorStepps
        {
            get { return Config.MotorStepps; }
            set { Config.MotorStepps = value; }
        }

        /// <summary>
        /// Array (16 entries) Time to hold the measurement on the display   Units=1/100th (0.01)
        /// </summary>
        public UInt16[] TimeHold
        {
            get { return Config.TimeHold; }
            set{
                // The array setters copy only when the new array has at least 16 entries, and then
                // only its first 16. A shorter array is ignored without an error.
                if (value.Count() > 15)
                {
                    for (int i = 0; i < 16; i++)
                        Config.TimeHold[i] = value[i];
                }
            }
        }
        /// <summary>
        /// Array (16 entries) Time to hold the measurement on the display   Units=0.01 seconds
        /// </summary>
        /// <param name="Index"></param>
        /// <returns></returns>
        public Decimal TimeHold_Scaled(int Index)
        {
            // An index outside 0 to 15 returns 0 instead of throwing, so a 0 here can also mean a
            // bad index.
            if (Index >= 0 && Index < 16)
                return (Decimal)(Config.TimeHold[Index] * 0.01);
            return 0;
        }
        /// <summary>
        /// Array (16 entries) Time to hold the measurement on the display   Units=0.01 seconds
        /// </summary>
        /// <param name="Index"></param>
        /// <param name="Value"></param>
        public void Set_TimeHold_Scaled(int Index, Decimal Value)
        {
            // The value range is checked first, so a bad value throws before Index is used. Index
            // itself must lie inside the TimeHold array.
            Decimal n = Value / 0.01M;
            if (n > UInt16.MaxValue)
                throw new ArgumentOutOfRangeException(
                    string.Format("Max = {0}", UInt16.MaxValue * 0.01));
            else if (n < 0)
                throw new ArgumentOutOfRangeException(
                    string.Format("Min = {0}", 0));

            Config.TimeHold[Index] = (UInt16)n;
        }

        /// <summary>
        /// Array (16 entries) Table for calipers type – lifts (instead sensors)
        /// </summary>
        public UInt16[] Feed
        {
            get { return Config.Feed; }
            set
            {
                if (value.Count() > 15)
                {
                    for (int i = 0; i < 16; i++)
                        Config.Feed[i] = value[i];
                }
            }
        }
        /// <summary>
        /// Array (16 entries) Table for calipers type – lifts (instead sensors)
        // Units=1/100th(0.01)
        /// </summary>
        public Decimal Feed_Scaled(int Index)
        {
            // Same rule as TimeHold_Scaled, where a bad index reads as 0; a stored 250 reads as
            // 2.5.
            if (Index >= 0 && Index < 16)
                return (Decimal)(Config.Feed[Index] * 0.01);
            return 0;
        }
        /// <summary>
        /// Array (16 entries) Table for calipers type – lifts (instead sensors)
        // Units=1/100th(0.01)
        /// </summary>
        /// <param name="Index"></param>
        /// <param name="Value"></param>
        public void Set_Feed_Scaled(int Index, Decimal Value)
        {
            // Works like Set_TimeHold_Scaled; for example, 2.5 becomes 250 in Feed[Index].
            Decimal n = Value / 0.01M;
            if (n > UInt16.MaxValue)
                throw new ArgumentOutOfRangeException(
                    string.Format("Max = {0}", UInt16.MaxValue * 0.01));
            else if (n < 0)
                throw new ArgumentOutOfRangeException(
                    string.Format("Min = {0}", 0));

            Config.Feed[Index] = (UInt16)n;
        }

        /// <summary>
        /// Number of samples in a series of auto (open) measurement 
        /// </summary>
        public UInt16 AutomaticSamples
        {
            get { return Config.AutomaticSamples; }
            set { Config.AutomaticSamples = value; }
        }

        /// <summary>
        /// Silicon speed   Unit=0.01 mm/sec
        /// </summary>
        public UInt16 SpeedHMI
        {
            get { return Config.SpeedHMI; }
            set { Config.SpeedHMI = value; }
        }
        /// <summary>
        /// Silicon speed   Unit=0.01 mm/sec
        /// </summary>
        public Decimal SpeedHMI_Scaled
        {
            get { return (Decimal)(Config.SpeedHMI * 0.01); }
            set
            {
                Decimal n = value / 0.01M;
                if (n > UInt16.MaxValue)
                    throw new ArgumentOutOfRangeException(
                        string.Format("Max = {0}", UInt16.MaxValue * 0.01));
                else if (n < 0)
                    throw new ArgumentOutOfRangeException(
                        string.Format("Min = {0}", 0));

                Config.SpeedHMI = (UInt16)n;
            }
        }

        /// <summary>
        /// Silicon length    Unit=0.01 mm
        /// </summary>
        public UInt16 FeedHMI
        {
            get { return Config.FeedHMI; }
            set { Config.FeedHMI = value; }
        }
        /// <summary>
        /// Silicon length    Unit=0.01 mm
        /// </summary>
        public Decimal FeedHMI_Scaled
        {
            get { return (Decimal)(Config.FeedHMI * 0.01); }
            set
            {
                Decimal n = value / 0.01M;
                if (n > UInt16.MaxValue)
                    throw new ArgumentOutOfRangeException(
                        string.Format("Max = {0}", UInt16.MaxValue * 0.01));
                else if (n < 0)
                    throw new ArgumentOutOfRangeException(
                        string.Format("Min = {0}", 0));

                Config.FeedHMI = (UInt16)n;
            }
        }

        
        /// <summary>
        /// Silicon hold duration Unit=0.001 sec
        /// (1/1000th second)
        /// </summary>
        public UInt16 TimeHoldHMI
        {
            get { return Config.TimeHoldHMI; }
            set { Config.TimeHoldHMI = value; }
        }
        /// <summary>
        /// Silicon hold duration Unit=0.001 sec
        /// (1/1000th second)
        /// </summary>
        public Decimal TimeHoldHMI_Scaled
        {
            get { return (Decimal)(Config.TimeHoldHMI * 0.001); }
            set
            {
                Decimal n = value / 0.001M;
                if (n > UInt16.MaxValue)
                    throw new ArgumentOutOfRangeException(
                        string.Format("Max = {0}", UInt16.MaxValue * 0.001));
                else if (n < 0)
                    throw new ArgumentOutOfRangeException(
                        string.Format("Min = {0}", 0));

                Config.TimeHoldHMI = (UInt16)n;
            }
        }

        /// <summary>
        /// The feed of the silicon before arriving to tooth    Unit=0.1 mm
        /// </summary>
        public UInt16 LiftUpTrack
        {
            get { return Config.LiftUpTrack; }
            set { Config.LiftUpTrack = value; }
        }
        /// <summary>
        /// The feed of the silicon before arriving to tooth    Unit=0.1 mm
        /// </summary>
        public Decimal LiftUpTrack_Scaled
        {
            get { return (Decimal)(Config.LiftUpTrack * 0.1); }
            set
            {
                // A step of 0.1 allows values up to 6553.5; 12.34 becomes 123.4 and is stored as
                // 123.
                Decimal n = value / 0.1M;
                if (n > UInt16.MaxValue)
                    throw new ArgumentOutOfRangeException(
                        string.Format("Max = {0}", UInt16.MaxValue * 0.1));
                else if (n < 0)
                    throw new ArgumentOutOfRangeException(
                        string.Format("Min = {0}", 0));

                Config.LiftUpTrack = (UInt16)n;
            }
        }

        /// <summary>
        /// Bluetooth (Gateway) device unique name.
        /// Only the first 3 digits are transmitted for tablet's unique identification  
        /// </summary>
        public Byte[] DeviceName
        {
            get { return Config.DeviceName; }
            set
            {
                // Needs at least 32 bytes, and only the first 32 are copied. A shorter array
                // leaves the name as it was.
                if (value.Count() > 31)
                {
                    for (int i = 0; i < 32; i++)
                        Config.DeviceName[i] = value[i];
                }
            }
        }
        /// <summary>
        /// Bluetooth (Gateway) device unique name.
        /// Only the first 3 digits are transmitted for tablet's unique identification  
        /// </summary>
        public string DeviceName_String
        {
            get
            {
                string tmp = Encoding.ASCII.GetString(Config.DeviceName);

                // Removes every NUL character wherever it sits, not only the trailing padding, so
                // the bytes 'A','B',0,'C' read as "ABC". Trim then strips surrounding white space.
                tmp = Regex.Replace(tmp, "\\0", "");
                return tmp.Trim();
            }
            set
            {
                // A null or empty string is ignored and the stored name stays. To blank the name,
                // the byte-array setter must be given 32 zero bytes.
                if (String.IsNullOrEmpty(value))
                    return;

                // Encoding.ASCII turns each character outside ASCII into '?' before it is stored.
                Byte[] buffer   = Encoding.ASCII.GetBytes(value);
                // Writes exactly 32 bytes: text longer than 32 bytes is cut off, and shorter text
                // is padded with zeros. For example, "GW1" fills bytes 0 to 2 and zeros bytes 3 to
                // 31.
                for (int i = 0; i < 32; i++)
                {
                    if (i >= buffer.Count())
                        Config.DeviceName[i] = 0;
                    else
                        Config.DeviceName[i] = buffer[i];
                }
            }
        }

        /// <summary>
        /// Raw 32-byte text field with the same copy rule as DeviceName, so arrays with fewer than
        /// 32 bytes are ignored.
        /// </summary>
        public Byte[] Text
        {
            get { return Config.Text; }
            set
            {
                if (value.Count() > 31)
                {
                    for (int i = 0; i < 32; i++)
                        Config.Text[i] = value[i];
                }
            }
        }

        /// <summary>
        /// Decodes and encodes exactly like DeviceName_String: NULs are removed on read, 32
        /// zero-padded ASCII bytes are written, and null or empty input is ignored.
        /// </summary>
        public string Text_String
        {
            get
            {
                string tmp = Encoding.ASCII.GetString(Config.Text);

                tmp = Regex.Replace(tmp, "\\0", "");
                return tmp.Trim();
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                    return;

                Byte[] buffer   = Encoding.ASCII.GetBytes(value);
                for (int i = 0; i < 32; i++)
                {
                    if (i >= buffer.Count())
                        Config.Text[i] = 0;
                    else
                        Config.Text[i] = buffer[i];
                }
            }
        }
        #region Protected
        public override byte[] GetBytes()
        {
            try
            {
                // The byte count is the unmanaged size of the structure, set by its marshalling
                // layout. Parse uses the same size, so its output and this method's output
                // round-trip.
                int sizeOfdata      = Marshal.SizeOf(Config);
                byte[] tmp          = new byte[sizeOfdata];
                IntPtr unmanagedPtr = Marshal.AllocHGlobal(sizeOfdata);

                // The structure is marshalled into a temporary unmanaged block and copied back
                // into the managed array, which turns the struct layout into a flat byte image.
                Marshal.StructureToPtr(Config, unmanagedPtr, true);
                Marshal.Copy(unmanagedPtr, tmp, 0, sizeOfdata);
                Marshal.FreeHGlobal(unmanagedPtr);

                return tmp;
            }
            catch (Exception ex)
            {
            	
            }
            // Any marshalling failure yields an empty array rather than an exception, so a length
            // of 0 marks a failed conversion.
            return new byte[0];
        }

        public override void Parse(byte[] Data)
        {
            // A null Data keeps the current Config unchanged.
            if (Data == null)
                return;
            try
            {
                int  sizeOfdata = Marshal.SizeOf(typeof(tC7083_DeviceConfig_Raw));
                byte[] buffer       = new byte[sizeOfdata];
                // Data is copied into a zero-filled buffer of the struct size, so a short input
                // leaves the trailing fields zero and bytes past the struct size are ignored. With
                // a 10-byte Data, only the first 10 bytes of the structure come from it. Data is
                // read from offset 0, so it must begin at the first field.
                Array.Copy(Data, buffer, Math.Min(Data.Length, sizeOfdata));
                IntPtr unmanagedPtr = Marshal.AllocHGlobal(sizeOfdata);
                Marshal.Copy(buffer, 0, unmanagedPtr, sizeOfdata);
                // Config is replaced only after marshalling succeeds, so a failure leaves the
                // previous configuration in place.
                Config = (tC7083_DeviceConfig_Raw)Marshal.PtrToStructure(unmanagedPtr, typeof(tC7083_DeviceConfig_Raw));

                Marshal.FreeHGlobal(unmanagedPtr);
            }
            catch (Exception ex)
            {
                // Every failure is reported as a plain Exception with the message "ParserError".
                throw new Exception("ParserError");
            }
        }
        #endregion
    }
}
