/*
 * Lists seven LED targets numbered by declaration order, HAZARD 0 through POWER_WHITE 6, so
 * reordering renumbers them.
 */
namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    public enum eLEDTarget
    {
      HAZARD,
      AIR_BLUE,
      AIR_WHITE,
      HEATER_BLUE,
      HEATER_WHITE,
      POWER_BLUE,
      POWER_WHITE
    }
}
