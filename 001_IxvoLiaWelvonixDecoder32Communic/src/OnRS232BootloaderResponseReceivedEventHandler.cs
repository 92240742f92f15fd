/*
 * Callback signature handing over the sender and one DeviceRawData object.
 */
using RenbeRen.Device;
namespace IxvoLia
{
    public delegate void OnRS232BootloaderResponseReceivedEventHandler(object sender, DeviceRawData newData);
}
