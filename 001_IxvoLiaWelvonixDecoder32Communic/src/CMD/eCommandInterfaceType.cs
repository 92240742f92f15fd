/*
 * Byte-sized interface kinds: None is 0, device types take 1 to 4, and WELVONIX types take 0xF0 to
 * 0xF2.
 */
namespace IxvoLia.WelvonixDecoder32_Communication.CMD
{
    public enum eCommandInterfaceType : byte
    {
      None = 0,
      C7083_Wolf = 1,
      C7374_JALVOTRO = 2,
      C7507_Wolf = 3,
      C7483_Alvira = 4,

      WELVONIX_Decoder = 0xF0,
      WELVONIX_Touchpad = 0xF1,
      WELVONIX_OptSwitch = 0xF2,
    }
}
