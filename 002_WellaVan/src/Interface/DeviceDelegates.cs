/*
 * Signatures for a device's raw-data received and sent events, and for losing its connection.
 */
using WellaVan.Device.Communication.DeviceEventArgs;

namespace WellaVan.Interface
{
    public delegate void OnDataReceivedEventHandler(object sender, DataEventArgs e);
    public delegate void OnDataSendEventHandler(object sender, DataEventArgs e);
    public delegate void OnConnectionLostEventHandler(object sender);
}
