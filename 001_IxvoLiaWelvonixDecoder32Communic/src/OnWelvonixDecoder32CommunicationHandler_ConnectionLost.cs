/*
 * Callback signature carrying only the sender, with no further data.
 */
namespace IxvoLia.WelvonixDecoder32_Communication
{
    public delegate void OnWelvonixDecoder32CommunicationHandler_ConnectionLost(object sender);
}
