/*
 * Callback signature reporting the sender plus current and target byte counts.
 */
namespace IxvoLia
{
    public delegate void OnRS232BootloaderDataBlockReadEventHandler(object sender, int CurrentBytes, int TargetBytes);
}
