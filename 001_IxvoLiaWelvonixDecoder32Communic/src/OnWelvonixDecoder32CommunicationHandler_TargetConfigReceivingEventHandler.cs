/*
 * Callback signature reporting the sender plus current frame number and frame count.
 */
namespace IxvoLia.WelvonixDecoder32_Communication
{
    public delegate void OnWelvonixDecoder32CommunicationHandler_TargetConfigReceivingEventHandler(object sender, int CurrentFrameNumber, int FrameCount);
}
