using System;
using System.Runtime.InteropServices;
namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    /// <summary>
    /// There is no StructLayout attribute, so the default packing applies.
    /// </summary>
    public struct tC7507_DeviceSettings
    {
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
      public UInt32[] DeviceID;
      public UInt16 FW_Version;
      public UInt16 MaxSamples;
      public UInt16 SampleCount;
      public UInt16 JobNr;
      public UInt16 SampleNr;
      public Byte BufferSettings;
    }
}
