/*
 * Maps four state colors to fixed int values 0x00 through 0x03.
 */
namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    public enum eOptSwitch_StateColor
    {
      Off = 0x00,
      Active = 0x01,
      On = 0x02,
      Clean = 0x03
    }
}
