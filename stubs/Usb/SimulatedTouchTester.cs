// Stand-in for the touch tester KC20600 (VID 0x0EEF, PID 0x0001) that Welvonix_USB_TouchTester_KC20600
// opens: three interfaces; the third (65-byte reports) returns each report written to it.
using System;

namespace WellaVan.Simulation.Usb
{
    public class SimulatedTouchTester : SimulatedUsbDevice
    {
        public SimulatedTouchTester(String serialNumber)
            : base(0x0EEF, 0x0001, serialNumber, "KC20600", "Touch Tester",
                   new SimulatedHidInterface(0, 0x0D, 4, 8, 0, 0),
                   new SimulatedHidInterface(1, 1, 2, 8, 0, 0),
                   new SimulatedHidInterface(2, 0xFF00, 1, 65, 65, 0))
        {
        }

        protected internal override void OnOutputReport(SimulatedHidInterface hid, byte[] report)
        {
            if (hid == Interfaces[2]) hid.SendInputReport(report);
        }
    }
}
