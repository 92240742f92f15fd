/*
 * Holds a firmware version, read count, address and length, each UInt16 (0–65535).
 */
using System;
namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    public struct tWELVONIX_Touchpad_GetDeviceSettingsParameter
    {
      public UInt16 FW_Version;
      public UInt16 MaxReadCount;
      public UInt16 ReadAddress;
      public UInt16 ReadLength;
    }
}
