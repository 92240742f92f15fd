/*
 * Byte-sized configuration target codes, from DeviceSettings at 0 to LED at 5.
 */
namespace IxvoLia.WelvonixDecoder32_Communication.CMD
{
    public enum eConfigTarget : byte
    {
      DeviceSettings = 0,
      KeyboardSettings = 1,
      PointerDeviceSettings = 2,
      Keymap = 3,
      Sound = 4,
      LED = 5
    }
}
