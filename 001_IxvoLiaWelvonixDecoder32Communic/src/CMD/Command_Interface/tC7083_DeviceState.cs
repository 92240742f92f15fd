/*
 * Groups status, last command and error code into 8 bytes of fields.
 */
using System;
namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    public struct tC7083_DeviceState
    {
      public UInt16 Status;
      public UInt16 LastCommand;
      public UInt32 ErrorCode;
    }
}
