using System.IO.Ports;

namespace WellaVan.Descriptor
{
    /// <summary>
    /// Port settings and framing of a WelvonixSerialDevice.
    /// </summary>
    public class WelvonixSerialDeviceDescriptor
    {
        public string Port { get; set; }
        public int BaudRate { get; set; }
        public Parity Parity { get; set; }
        public int DataBits { get; set; }
        public StopBits StopBits { get; set; }
        /// <summary>
        /// Bytes that make one frame (without STX/ETX: the fixed frame length).
        /// </summary>
        public uint MinInputFrameSize { get; set; }
        public uint MaxInputFrameSize { get; set; }
        /// <summary>
        /// Frames are wrapped in 0x02 ... 0x03.
        /// </summary>
        public bool UseSTX_ETX_Byte { get; set; }
    }
}
