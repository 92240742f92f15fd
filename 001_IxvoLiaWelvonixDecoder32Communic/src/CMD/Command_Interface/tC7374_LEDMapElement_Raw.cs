/*
 * Describes one LED map step as four byte-wide values, each 0–255, with no padding under Pack 1.
 */
using System;
using System.Runtime.InteropServices;
namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct tC7374_LEDMapElement_Raw     // Total = 4 Bytes
    {
      public Byte Brightness_Start;
      public Byte Brightness_End;
      public Byte Duration_x20ms;
      public Byte Increment;
    };
}
