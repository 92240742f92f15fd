/*
 * Lists five LED states with no explicit values, so Init is 0 and Active is 4.
 */
namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    public enum eLEDState
    {
      Init,
      Idle,
      OnTouch,
      OnRelease,
      Active
    }
}
