/*
 * ACK and NAK are single high bits, and Broadcast 0xC000 sets both.
 */
using System;
namespace IxvoLia.WelvonixDecoder32_Communication.CMD
{
    public enum eCommandIdentifier : UInt16
    {
      Command = 0x0000,
      ACK = 0x8000,
      NAK = 0x4000,
      Broadcast = 0xC000
    }
}
