using System.Collections.Generic;
using WellaVan.Interface;

namespace WellaVan.Device.Communication
{
    /// <summary>
    /// One request to a device: its frame (RawData), how it is sent, and how the reply is checked.
    /// </summary>
    public abstract class Command_Base
    {
        public Command_Base()
        {
        }

        public abstract byte Command { get; }
        public abstract byte Length { get; }
        public abstract byte CRC { get; }
        public abstract int ResponseLength { get; }
        public abstract List<byte> RawData { get; }
        public abstract bool Send(WelvonixDevice TargetDevice);
        public abstract eCommunicationErrors ValidateResponse(byte[] ReceivedData);
        public abstract int FrameNumber { get; }
        public abstract int FrameCount { get; }
        public abstract bool ResponseExpected { get; }
        public abstract bool ValidationDone { get; }
        public abstract byte TargetAddr { get; }

        /// <summary>
        /// Rejected replies so far; the tester's reader matches a resent command that has failed before first.
        /// </summary>
        public int ErrorCount { get; protected set; }
    }
}
