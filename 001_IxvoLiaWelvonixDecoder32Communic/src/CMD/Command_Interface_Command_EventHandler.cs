/*
 * Callback signature passing the sender and a Command_Interface_CommandArgs instance.
 */
namespace IxvoLia.WelvonixDecoder32_Communication.CMD
{
    public delegate void Command_Interface_CommandEventHandler(object sender, Command_Interface_CommandArgs args);
}
