// Stand-in for the Windows HID access class WellaVan.HIDInterface (hid.dll/setupapi), which cannot run
// here. It lists and opens the HID interfaces of the devices attached to the SimulatedUsbBus. Reports
// carry the report ID at [0] as on Windows; input reports reach dataReceived on a reader thread.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WellaVan.Simulation.Usb;

namespace WellaVan
{
    public class HIDInterface
    {
        public delegate void dataReceivedEvent(byte[] message);
        public event dataReceivedEvent dataReceived;

        public HIDInterfaceDetails productInfo;
        public HIDP_CAPS capabilities;
        public bool deviceConnected;

        private readonly SimulatedHidInterface target;
        private readonly BlockingCollection<Tuple<byte[], TaskCompletionSource<bool>>> inputReports = new BlockingCollection<Tuple<byte[], TaskCompletionSource<bool>>>();

        /// <summary>
        /// One HIDInterfaceDetails per attached device, listing the paths of all its interfaces.
        /// </summary>
        public static HIDInterfaceDetails[] getConnectedDevices()
        {
            return SimulatedUsbBus.Devices.Select(d => d.GetDetails()).ToArray();
        }

        /// <summary>
        /// Throws IOException for a path that no attached device has, as opening it fails on Windows.
        /// </summary>
        public static HIDP_CAPS getTargetCapabilities(String devicePath)
        {
            SimulatedHidInterface hid = SimulatedUsbBus.Find(devicePath);
            if (hid == null) throw new IOException("Cannot open HID device " + devicePath);
            return hid.Capabilities;
        }

        public HIDInterface(String devicePath, bool useAsyncReads)
        {
            target = SimulatedUsbBus.Open(devicePath, this);
            capabilities = target.Capabilities;
            productInfo = target.Device.GetDetails();
            productInfo.devicePath = devicePath;
            productInfo.IN_reportByteLength = capabilities.InputReportByteLength;
            productInfo.OUT_reportByteLength = capabilities.OutputReportByteLength;
            deviceConnected = true;

            if (useAsyncReads)
                new Thread(ReadLoop) { Name = "HID read " + devicePath, IsBackground = true }.Start();
        }

        /// <summary>
        /// Sends data as one output report: report ID 0 at [0], data after it, zero-padded to
        /// OutputReportByteLength. Data longer than the report fails like a wrong-length WriteFile.
        /// </summary>
        public void write(byte[] data)
        {
            if (!deviceConnected) throw new IOException("HID device not connected");
            byte[] report = new byte[capabilities.OutputReportByteLength];
            Array.Copy(data, 0, report, 1, data.Length);
            target.Device.OnOutputReport(target, report);
        }

        /// <summary>
        /// Waits for the next input report. Throws once the handle is closed or the device is gone.
        /// </summary>
        public byte[] read()
        {
            Tuple<byte[], TaskCompletionSource<bool>> item = inputReports.Take();
            item.Item2.TrySetResult(true);
            return item.Item1;
        }

        public void close()
        {
            SimulatedUsbBus.Close(target, this);
            Lost();
        }

        /// <summary>
        /// Called when the handle is closed or its device detached: no report is delivered after it.
        /// </summary>
        internal void Lost()
        {
            deviceConnected = false;
            inputReports.CompleteAdding();
        }

        /// <summary>
        /// Queues an input report; the task ends when the report was handed to dataReceived or read,
        /// or dropped because nothing was subscribed or the handle was closed.
        /// </summary>
        internal Task Deliver(byte[] report)
        {
            TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
            try
            {
                inputReports.Add(Tuple.Create(report, done));
            }
            catch (InvalidOperationException)
            {
                done.TrySetResult(false);
            }
            return done.Task;
        }

        private void ReadLoop()
        {
            foreach (Tuple<byte[], TaskCompletionSource<bool>> item in inputReports.GetConsumingEnumerable())
            {
                try
                {
                    dataReceivedEvent handlers = dataReceived;
                    if (deviceConnected && handlers != null) handlers((byte[])item.Item1.Clone());
                    item.Item2.TrySetResult(true);
                }
                catch (Exception e)
                {
                    item.Item2.TrySetException(e);
                }
            }
        }
    }
}
