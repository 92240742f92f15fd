/*
 * Abstract connection and state-change flags that a device state type exposes.
 */
namespace WellaVan.Device.Communication
{
    public abstract class DeviceState_Base
    {
        public abstract bool DeviceStateChanged { get; }
        public abstract bool DeviceConnected { get; set; }
    }
}
