using System;
using System.Collections.Generic;

namespace WellaVan.Device.Communication.DeviceEventArgs
{
    /// <summary>
    /// Bytes received from or sent to a device.
    /// </summary>
    public class DataEventArgs : EventArgs
    {
        public DataEventArgs(byte[] Data)
        {
            this.Data = Data;
        }

        public DataEventArgs(List<byte> Data)
        {
            this.Data = Data.ToArray();
        }

        /// <summary>
        /// A HID input report: Data holds the payload after the report ID.
        /// </summary>
        public DataEventArgs(byte ReportID, byte[] Payload)
        {
            this.Data = Payload;
        }

        public byte[] Data { get; private set; }
    }

    /// <summary>
    /// A command frame sent, or a reply received for a command.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(byte Command, int Length, List<byte> RawData)
        {
            this.Command = Command;
            this.Length = Length;
            this.RawData = RawData;
        }

        public MessageEventArgs(byte Command, DataEventArgs Data)
            : this(Command, Data.Data.Length, new List<byte>(Data.Data))
        {
        }

        public byte Command { get; private set; }
        public int Length { get; private set; }
        public List<byte> RawData { get; private set; }
    }

    public class AsyncActionDoneArgs : EventArgs
    {
        public AsyncActionDoneArgs(byte Command, List<byte> RawData)
        {
            this.Command = Command;
            this.RawData = RawData;
        }

        public byte Command { get; private set; }
        public List<byte> RawData { get; private set; }
    }
}
