/*
 * Holds the device ID and sample counters. No Pack is given, so default alignment applies:
 * BufferSettings lands at offset 22, and the record marshals to 24 bytes.
 */
using System;
using System.Runtime.InteropServices;
namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    public struct tC7083_DeviceSettings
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
