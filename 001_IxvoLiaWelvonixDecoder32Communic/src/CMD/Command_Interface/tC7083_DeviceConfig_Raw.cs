/*
 * Describes a device configuration record laid out byte for byte with Pack 1, so no padding falls
 * between fields. Summing the fields gives 160 bytes: 18 bytes of scalars, two 16-entry UInt16
 * arrays (64), five UInt16 values (10), two 32-byte arrays (64) and a closing 4-byte UInt32.
 */
using System;
using System.Runtime.InteropServices;
namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
      public struct tC7083_DeviceConfig_Raw
      {
        public UInt32 Misc;
        public UInt16 Speed_1;
        public UInt16 Speed_2;
        public UInt16 TimeoutMotor_Up;
        public UInt16 TimeoutMotor_Down;
        public UInt16 DiameterRoller;
        public Byte GearNum;
        public Byte GearDen;
        public UInt16 MotorStepps;

        /// <summary>
        /// TimeHold and Feed are null in a default instance and need 16 entries each to match the
        /// declared size.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public UInt16[] TimeHold;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public UInt16[] Feed;
        public UInt16 AutomaticSamples;
        public UInt16 SpeedHMI;
        public UInt16 FeedHMI;
        public UInt16 TimeHoldHMI;
        public UInt16 LiftUpTrack;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public Byte[] DeviceName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public Byte[] Text;
        /// <summary>
        /// Sits last, at byte offset 156.
        /// </summary>
        public UInt32 UserSettingsCRC;
      };
}
