// Stand-in for one HID interface (one "&mi_NN" top-level collection) of a USB device on the
// SimulatedUsbBus: its Windows device path, its capabilities and the input reports it sends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WellaVan.Simulation.Usb
{
    public class SimulatedHidInterface
    {
        internal readonly List<HIDInterface> handles = new List<HIDInterface>();

        public SimulatedHidInterface(byte number, UInt16 usagePage, UInt16 usage, UInt16 inputReportByteLength, UInt16 outputReportByteLength, UInt16 numberInputDataIndices)
        {
            Number = number;
            Capabilities = new HIDP_CAPS
            {
                UsagePage = usagePage,
                Usage = usage,
                InputReportByteLength = inputReportByteLength,
                OutputReportByteLength = outputReportByteLength,
                NumberInputDataIndices = numberInputDataIndices
            };
        }

        public byte Number { get; private set; }
        public HIDP_CAPS Capabilities { get; private set; }
        public SimulatedUsbDevice Device { get; internal set; }

        /// <summary>
        /// Like \\?\hid#vid_2225&amp;pid_3212&amp;mi_01#7&amp;0000002a&amp;0&amp;0000#{4d1e55b2-f16f-11cf-88cb-001111000030};
        /// "&amp;mi_NN" only on a device with several interfaces or on an interface other than 0.
        /// </summary>
        public String Path
        {
            get
            {
                String mi = (Device.Interfaces.Count > 1 || Number != 0) ? "&mi_" + Number.ToString("x2") : "";
                return @"\\?\hid#vid_" + Device.VID.ToString("x4") + "&pid_" + Device.PID.ToString("x4") + mi + "#7&" + Device.Instance.ToString("x8") + "&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}";
            }
        }

        /// <summary>
        /// Sends an input report (report ID at [0], zero-padded to InputReportByteLength) to every
        /// handle open on this interface. The task ends when each handle has delivered or dropped it.
        /// </summary>
        public Task SendInputReport(byte[] report)
        {
            byte[] full = new byte[Capabilities.InputReportByteLength];
            Array.Copy(report, full, report.Length);
            return Task.WhenAll(SimulatedUsbBus.OpenHandles(this).Select(handle => handle.Deliver(full)));
        }
    }
}
