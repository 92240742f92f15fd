using System;
using System.Collections.Generic;

namespace RenbeRen.Device
{
    /// <summary>
    /// Rohdaten, wie sie von einem Gerät empfangen wurden, mit dem Zeitpunkt des Empfangs.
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
