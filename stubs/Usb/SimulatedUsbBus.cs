// Stand-in for the USB bus of a Windows PC: the in-process list of simulated devices that the HID
// (HIDInterface) and WMI (System.Management) stand-ins see. Attach plugs a device in, Detach pulls it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WellaVan.Simulation.Usb
{
    public static class SimulatedUsbBus
    {
        private static readonly object busLock = new object();
        private static readonly List<SimulatedUsbDevice> devices = new List<SimulatedUsbDevice>();

        /// <summary>
        /// Raised after a device was plugged in / pulled out, on the thread that did it.
        /// </summary>
        public static event Action<SimulatedUsbDevice> DeviceAttached;
        public static event Action<SimulatedUsbDevice> DeviceDetached;

        public static SimulatedUsbDevice[] Devices
        {
            get { lock (busLock) return devices.ToArray(); }
        }

        public static void Attach(SimulatedUsbDevice device)
        {
            lock (busLock)
            {
                if (devices.Contains(device)) return;
                devices.Add(device);
            }
            DeviceAttached?.Invoke(device);
        }

        /// <summary>
        /// Every handle still open on the device loses it: its reads and writes fail from now on.
        /// </summary>
        public static void Detach(SimulatedUsbDevice device)
        {
            List<HIDInterface> lost = new List<HIDInterface>();
            lock (busLock)
            {
                if (!devices.Remove(device)) return;
                foreach (SimulatedHidInterface hid in device.Interfaces)
                {
                    lost.AddRange(hid.handles);
                    hid.handles.Clear();
                }
            }
            foreach (HIDInterface handle in lost) handle.Lost();
            DeviceDetached?.Invoke(device);
        }

        /// <summary>
        /// Paths are compared ignoring case, as Windows does.
        /// </summary>
        internal static SimulatedHidInterface Find(String devicePath)
        {
            return Devices.SelectMany(d => d.Interfaces).FirstOrDefault(hid => String.Equals(hid.Path, devicePath, StringComparison.OrdinalIgnoreCase));
        }

        internal static SimulatedHidInterface Open(String devicePath, HIDInterface handle)
        {
            lock (busLock)
            {
                SimulatedHidInterface hid = Find(devicePath);
                if (hid == null) throw new IOException("Cannot open HID device " + devicePath);
                hid.handles.Add(handle);
                return hid;
            }
        }

        internal static void Close(SimulatedHidInterface hid, HIDInterface handle)
        {
            lock (busLock) hid.handles.Remove(handle);
        }

        internal static HIDInterface[] OpenHandles(SimulatedHidInterface hid)
        {
            lock (busLock) return hid.handles.ToArray();
        }
    }
}
