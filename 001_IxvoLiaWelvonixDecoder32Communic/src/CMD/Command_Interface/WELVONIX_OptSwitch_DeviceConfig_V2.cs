using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    /// <summary>
    /// Typed view over the packed configuration block of the optical switch
    /// (tWELVONIX_OptSwitch_DeviceConfig_V2). The switch settings are packed into BitFields, low
    /// bit first:
    ///   bit  0      AutoLuxBrightness
    ///   bit  1      CalibrationSaved
    ///   bit  2      CleanModeFeature
    ///   bit  3      OutputInvert
    ///   bits 4-13   TimerOn_10ms (10 bits)
    ///   bits 14-23  TimerOff_10ms (10 bits)
    ///   bits 24-33  ClearanceAutoholdTime_10ms (10 bits)
    ///   bits 34-41  TriggerOn_mm
    ///   bits 42-49  TriggerOff_mm
    ///   bits 50-57  CleanClearance_mm
    /// </summary>
    public class WELVONIX_OptSwitch_DeviceConfig_V2 : STM32_Parameter_Base
    {
        public tWELVONIX_OptSwitch_DeviceConfig_V2 Config;

        public WELVONIX_OptSwitch_DeviceConfig_V2()
        {
            Config.ColorOff = new byte[3];
            Config.ColorIn = new byte[3];
            Config.ColorOnDelay = new byte[3];
            Config.ColorOn = new byte[3];
            Config.ColorClean = new byte[3];
            Config.ColorFlash = new byte[5];
            Config.SettingsCRC = new byte[4];
        }

        public int RawSize
        {
            get { return Marshal.SizeOf(typeof(tWELVONIX_OptSwitch_DeviceConfig_V2)); }
        }

        private UInt64 GetBits(int Shift, int Width)
        {
            return (Config.BitFields >> Shift) & ((1UL << Width) - 1);
        }

        private void SetBits(int Shift, int Width, UInt64 Value)
        {
            UInt64 Mask = ((1UL << Width) - 1) << Shift;

            Config.BitFields = (Config.BitFields & ~Mask) | ((Value << Shift) & Mask);
        }

        // Flags, one bit each
        public bool AutoLuxBrightness { get { return GetBits(0, 1) == 1; } set { SetBits(0, 1, value ? 1UL : 0UL); } }
        public bool CalibrationSaved { get { return GetBits(1, 1) == 1; } set { SetBits(1, 1, value ? 1UL : 0UL); } }
        public bool CleanModeFeature { get { return GetBits(2, 1) == 1; } set { SetBits(2, 1, value ? 1UL : 0UL); } }
        public bool OutputInvert { get { return GetBits(3, 1) == 1; } set { SetBits(3, 1, value ? 1UL : 0UL); } }

        // Times in 10 ms steps, 10 bits each (0 to 1023)
        public ushort TimerOn_10ms { get { return (ushort)GetBits(4, 10); } set { SetBits(4, 10, value); } }
        public ushort TimerOff_10ms { get { return (ushort)GetBits(14, 10); } set { SetBits(14, 10, value); } }
        public ushort ClearanceAutoholdTime_10ms { get { return (ushort)GetBits(24, 10); } set { SetBits(24, 10, value); } }

        // Distances in mm, 8 bits each
        public byte TriggerOn_mm { get { return (byte)GetBits(34, 8); } set { SetBits(34, 8, value); } }
        public byte TriggerOff_mm { get { return (byte)GetBits(42, 8); } set { SetBits(42, 8, value); } }
        public byte CleanClearance_mm { get { return (byte)GetBits(50, 8); } set { SetBits(50, 8, value); } }

        /// <summary>
        /// The five colours in the order off, in, on-delay, on, clean, three bytes each.
        /// </summary>
        public WELVONIX_OptSwitch_LED_Config LEDConfig
        {
            get
            {
                return new WELVONIX_OptSwitch_LED_Config(Config.ColorOff.Concat(Config.ColorIn).Concat(Config.ColorOnDelay).Concat(Config.ColorOn).Concat(Config.ColorClean).ToArray());
            }
            set
            {
                byte[] RGB = value.GetBytes();

                Array.Copy(RGB, 0, Config.ColorOff, 0, 3);
                Array.Copy(RGB, 3, Config.ColorIn, 0, 3);
                Array.Copy(RGB, 6, Config.ColorOnDelay, 0, 3);
                Array.Copy(RGB, 9, Config.ColorOn, 0, 3);
                Array.Copy(RGB, 12, Config.ColorClean, 0, 3);
            }
        }

        /// <summary>
        /// Packs the struct into the RawSize bytes sent to the device.
        /// </summary>
        public override byte[] GetBytes()
        {
            int DataSize = RawSize;
            byte[] arr = new byte[DataSize];
            IntPtr ptr = Marshal.AllocHGlobal(DataSize);

            try
            {
                Marshal.StructureToPtr(Config, ptr, false);
                Marshal.Copy(ptr, arr, 0, DataSize);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }

            return arr;
        }

        /// <summary>
        /// Short input is padded with zeros up to RawSize; extra bytes are ignored. Null input keeps
        /// the current values.
        /// </summary>
        public override void Parse(byte[] Data)
        {
            if (Data == null)
            {
                return;
            }

            byte[] buffer = new byte[Math.Max(RawSize, Data.Length)];
            Array.Copy(Data, buffer, Data.Length);

            IntPtr ptr = Marshal.AllocHGlobal(buffer.Length);

            try
            {
                Marshal.Copy(buffer, 0, ptr, buffer.Length);
                Config = (tWELVONIX_OptSwitch_DeviceConfig_V2)Marshal.PtrToStructure(ptr, typeof(tWELVONIX_OptSwitch_DeviceConfig_V2));
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }
    }
}
