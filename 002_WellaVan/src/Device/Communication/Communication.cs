/*
 * Shared vocabulary of the device protocol layer: eCommunicationErrors is what each command's
 * ValidateResponse returns, eDeviceStates is what the state-changed event reports, and the
 * delegates give the signatures of the five events that CommunicationHandler_Base declares.
 */
using WellaVan.Device.Communication.DeviceEventArgs;

namespace WellaVan.Device.Communication
{
    /// <summary>
    /// Result of checking a reply against the command that asked for it.
    /// </summary>
    public enum eCommunicationErrors
    {
        None,
        InvalidFrame,
        InvalidFrameLength,
        InvalidCRC,
        CommandNAK,
        /// <summary>
        /// Returned by the knob commands when the first reply byte differs from the command byte
        /// that was sent.
        /// </summary>
        UnexpectedResponse,
    }

    public enum eDeviceStates
    {
        DISCONNECTED,
        CONNECTED,
        WRITE_MODE,
        READ_MODE,
        APPLICATION_MODE,
        CALIBRATION_MODE,
        DEVICE_IDENTIFIED,
    }

    public delegate void OnMessageReceivedEventHandler(object sender, MessageEventArgs e);
    public delegate void OnMessageSendEventHandler(object sender, MessageEventArgs e);
    public delegate void OnDeviceStateChangedEventHandler(object sender, eDeviceStates State);
    public delegate void OnAsyncActionCompletedEventHandler(object sender, AsyncActionDoneArgs e);
    public delegate void OnMessageErrorEventHandler(object sender, eCommunicationErrors Error, MessageEventArgs e);
}
