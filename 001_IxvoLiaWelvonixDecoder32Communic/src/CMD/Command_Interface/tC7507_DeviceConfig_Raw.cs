/*
 * Matches tC7083_DeviceConfig_Raw field for field under Pack 1. It therefore marshals to the same
 * 160 bytes and places each field at the same offset.
 */
using System;
using System.Runtime.InteropServices;
namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
      public struct tC7507_DeviceConfig_Raw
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
        /// TimeHold and Feed start null in a default instance and must hold 16 UInt16 entries to
        /// fill 32 bytes each.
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
        /// Ends at offset 156 to 159; any field added before it shifts the checksum.
        /// </summary>
        public UInt32 UserSettingsCRC;
      };
}
