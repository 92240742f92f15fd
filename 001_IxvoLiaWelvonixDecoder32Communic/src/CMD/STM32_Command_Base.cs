/*
 * Contract for a device request: its header, the bytes to send, whether to await a reply and for
 * how long, and reply validation.
 */
namespace IxvoLia.WelvonixDecoder32_Communication.CMD
{
    abstract public class STM32_Command_Base
    {
        abstract public STM32CommandHeader Header { get; }
        abstract public byte[] GetBytes();        
        abstract public bool ValidateResponse(byte[] Data);
        abstract public bool ResponseExpected { get; }
        abstract public int ResponseTimeout_ms { get; }
    }
}
