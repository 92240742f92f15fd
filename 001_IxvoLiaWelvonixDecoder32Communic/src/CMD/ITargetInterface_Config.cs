/*
 * Declares a device settings read plus get and set pairs for key map and sounds.
 */
namespace IxvoLia.WelvonixDecoder32_Communication.CMD
{
    public interface ITargetInterface_Config
    {
      void GetDeviceSettings();
      void GetKeyMap();
      void SetKeyMap();
      void GetSounds();
      void SetSounds();
    }
}
