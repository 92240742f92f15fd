using WellaVan.Device.Communication.DeviceEventArgs;

namespace WellaVan.Device.Communication
{
    /// <summary>
    /// Protocol handler on top of one device: sends commands, matches replies and reports through events.
    /// </summary>
    public abstract class CommunicationHandler_Base
    {
        public abstract event OnMessageReceivedEventHandler OnMessageReceivedEvent;
        public abstract event OnMessageSendEventHandler OnMessageSendEvent;
        public abstract event OnDeviceStateChangedEventHandler OnDeviceStateChangedEvent;
        public abstract event OnAsyncActionCompletedEventHandler OnAsyncActionCompletedEvent;
        public abstract event OnMessageErrorEventHandler OnMessageErrorEvent;

        public abstract void Connect();
        public abstract void Disconnect();
        public abstract void OnNewDataReceived(object sender, DataEventArgs ReceivedData);
    }
}
