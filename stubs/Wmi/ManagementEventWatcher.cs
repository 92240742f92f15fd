// Stand-in for System.Management's event watcher (WMI), which does not run off Windows: a watcher on
// Win32_DeviceChangeEvent raises EventArrived when a device is attached to (EventType 2) or detached
// from (EventType 3) the SimulatedUsbBus. Only the members USB_Observer uses.
using System;
using System.Text.RegularExpressions;
using System.Threading;
using WellaVan.Simulation.Usb;

namespace System.Management
{
    public class WqlEventQuery
    {
        public WqlEventQuery(String queryString)
        {
            QueryString = queryString;
        }

        public String QueryString { get; private set; }
    }

    public class EventArrivedEventArgs : EventArgs
    {
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class ManagementEventWatcher : IDisposable
    {
        private Action<SimulatedUsbDevice> busHandler;

        public WqlEventQuery Query { get; set; }
        public event EventArrivedEventHandler EventArrived;

        /// <summary>
        /// Knows "SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2" (or 3) only.
        /// </summary>
        public void Start()
        {
            Match m = Regex.Match(Query.QueryString, @"FROM\s+Win32_DeviceChangeEvent\s+WHERE\s+EventType\s*=\s*([23])\s*$", RegexOptions.IgnoreCase);
            if (!m.Success) throw new NotSupportedException("Not simulated: " + Query.QueryString);

            Stop();
            // WMI delivers events on a thread of its own.
            busHandler = device => ThreadPool.QueueUserWorkItem(_ => EventArrived?.Invoke(this, new EventArrivedEventArgs()));
            if (m.Groups[1].Value == "2") SimulatedUsbBus.DeviceAttached += busHandler;
            else SimulatedUsbBus.DeviceDetached += busHandler;
        }

        public void Stop()
        {
            SimulatedUsbBus.DeviceAttached -= busHandler;
            SimulatedUsbBus.DeviceDetached -= busHandler;
            busHandler = null;
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
