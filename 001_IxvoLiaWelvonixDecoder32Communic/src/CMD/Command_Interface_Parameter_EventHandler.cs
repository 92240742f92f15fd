/*
 * Callback signature passing the sender and a Command_Interface_ParameterArgs instance.
 */
namespace IxvoLia.WelvonixDecoder32_Communication.CMD
{
    public delegate void Command_Interface_ParameterEventHandler(object sender, Command_Interface_ParameterArgs args);
}
