/*
 * With Pack 1, Command sits at offset 4 and Length at offset 6, and Length caps at 65535.
 */
using System;
using System.Runtime.InteropServices;
namespace IxvoLia.WelvonixDecoder32_Communication.CMD
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct STM32CommandHeader  // Total = 8 Bytes
    {
      public UInt32 Header;
      public UInt16 Command;
      public UInt16 Length;
    };
}
