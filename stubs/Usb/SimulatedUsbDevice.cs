// Stand-in for a USB HID device that can be plugged into the SimulatedUsbBus: its descriptor strings,
// its HID interfaces and, in OnOutputReport, its firmware's answer to what the host writes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace WellaVan.Simulation.Usb
{
    public class SimulatedUsbDevice
    {
        private static int instances;

        public SimulatedUsbDevice(UInt16 vid, UInt16 pid, String serialNumber, String manufacturer, String product, params SimulatedHidInterface[] interfaces)
        {
            VID = vid;
            PID = pid;
            SerialNumber = serialNumber;
            Manufacturer = manufacturer;
            Product = product;
            Instance = Interlocked.Increment(ref instances);
            foreach (SimulatedHidInterface hid in interfaces) hid.Device = this;
            Interfaces = interfaces.ToList().AsReadOnly();
        }

        public UInt16 VID { get; private set; }
        public UInt16 PID { get; private set; }
        public String SerialNumber { get; private set; }
        public String Manufacturer { get; private set; }
        public String Product { get; private set; }
        public UInt16 VersionNumber { get; set; }
        public IList<SimulatedHidInterface> Interfaces { get; private set; }

        /// <summary>
        /// Makes the device paths unique, as the instance part of a Windows path is.
        /// </summary>
        internal int Instance { get; private set; }

        /// <summary>
        /// The DeviceID that WMI's Win32_PnPEntity lists for it, e.g. USB\VID_2225&amp;PID_3212\&lt;serial&gt;.
        /// </summary>
        public String PnpDeviceID
        {
            get { return @"USB\VID_" + VID.ToString("X4") + "&PID_" + PID.ToString("X4") + @"\" + SerialNumber; }
        }

        /// <summary>
        /// The device's answer to an output report (report ID at [0]) written to one of its
        /// interfaces; it may send input reports through hid.SendInputReport. This one ignores it.
        /// </summary>
        protected internal virtual void OnOutputReport(SimulatedHidInterface hid, byte[] report)
        {
        }

        internal HIDInterfaceDetails GetDetails()
        {
            HIDInterfaceDetails details = new HIDInterfaceDetails
            {
                VID = VID,
                PID = PID,
                serialNumber = SerialNumber,
                manufacturer = Manufacturer,
                product = Product,
                versionNumber = VersionNumber,
                interfacePaths = Interfaces.Select(hid => hid.Path).ToList()
            };
            details.devicePath = details.interfacePaths[0];
            return details;
        }
    }
}
