/*
 * Chip identifiers held as UInt16, with UNKNOWN as 0, the default of an unset field.
 */
using System;
namespace IxvoLia.WelvonixDecoder32_Communication.Info
{
    public enum eSTM32TargetID : UInt16
    {
      UNKNOWN = 0x0000,
      STM32F072RBT = 0x0448,
      STM32L072KBU = 0x0447,
    }
}
