using System;
using System.Collections.Generic;

namespace RenbeRen.Device
{
    /// <summary>
    /// Raw data as received from a device, with the time it was received.
    /// </summary>
    public class DeviceRawData
    {
        public DeviceRawData()
            : this(new List<byte>())
        {
        }

        public DeviceRawData(List<byte> Data)
        {
            IncommingTimeStamp = DateTime.Now;
            RawData = Data;
        }

        public DateTime IncommingTimeStamp { get; set; }
        public List<byte> RawData { get; set; }
    }
}
