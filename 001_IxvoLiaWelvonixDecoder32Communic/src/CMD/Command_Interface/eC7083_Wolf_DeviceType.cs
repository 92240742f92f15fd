/*
 * Names the two device types with fixed values, DMG2020 as 0 and DMG2006 as 1.
 */
namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    public enum eC7083_Wolf_DeviceType
    {
      DMG2020 = 0,
      DMG2006 = 1
    }
}
