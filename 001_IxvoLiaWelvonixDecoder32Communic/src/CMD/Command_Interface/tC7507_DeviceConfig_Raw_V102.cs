/*
 * Extends the byte-packed configuration record with display, touch calibration, limit and color
 * fields inserted before the checksum. Up to and including Text, the layout matches
 * tC7507_DeviceConfig_Raw at 156 bytes. The 54 added bytes bring the total to 214.
 */
using System;
using System.Runtime.InteropServices;
namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct tC7507_DeviceConfig_Raw_V102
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
      /// From here the offsets diverge from the older layout: DisplaySettings sits at 156, and
      /// TouchCalibration spans 160 to 183.
      /// </summary>
      public UInt32 DisplaySettings;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
      public Int32[] TouchCalibration;
      /// <summary>
      /// MIN_Value sits at offset 184, MAX_Value at 188.
      /// </summary>
      public Int32 MIN_Value;
      public Int32 MAX_Value;
      /// <summary>
      /// Occupies offsets 192 to 209.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
      public Byte[] ColorSettings;
      /// <summary>
      /// Moves from offset 156 in the older layout to 210 here, so bytes read with the wrong layout
      /// misplace every field after Text.
      /// </summary>
      public UInt32 UserSettingsCRC;
    };
}
