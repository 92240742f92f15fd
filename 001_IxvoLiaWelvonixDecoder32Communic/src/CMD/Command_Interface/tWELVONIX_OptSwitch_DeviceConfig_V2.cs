/*
 * Describes option switch settings under Pack 2. The fields are a 64-bit field, five 3-byte
 * colors, a brightness byte, a 5-byte flash array, a signed offset, two Int16 distances and a
 * 4-byte checksum, totalling 38 bytes.
 */
using System;
using System.Runtime.InteropServices;
namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct tWELVONIX_OptSwitch_DeviceConfig_V2
    {
      public UInt64 BitFields;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public Byte[] ColorOff;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public Byte[] ColorIn;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public Byte[] ColorOnDelay;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public Byte[] ColorOn;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public Byte[] ColorClean;
      public Byte ColorBrightness;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
      public Byte[] ColorFlash;
      /// <summary>
      /// Sits at odd offset 29, so VLX_RangeIgnoreDist falls on even offset 30 with no pad; adding
      /// a byte before it would insert padding under Pack 2.
      /// </summary>
      public sbyte VLX_Offset;
      public Int16 VLX_RangeIgnoreDist;
      public Int16 VLX_CrossTalkComp;
      /// <summary>
      /// Spans bytes 34 to 37.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
      public Byte[] SettingsCRC;
    };
}
