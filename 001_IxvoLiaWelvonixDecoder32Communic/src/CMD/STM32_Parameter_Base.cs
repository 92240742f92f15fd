/*
 * Contract for a settings block that serialises to bytes and parses from them.
 */
using System;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD
{
    abstract public class STM32_Parameter_Base
    {
        abstract public byte[] GetBytes();
        abstract public void Parse(Byte[] Data);
    }
}
