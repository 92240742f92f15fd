// Stand-ins for the IO device (VID 0x2225, IO-control interface mi_04 with 5-byte reports) that
// Welvonix_USB_IODevice opens and the SpinWarrior (VID 0x07C0) that Welvonix_USB_CM_SPW_Device opens.
// Their product names do not end in "P", so the licence check of both classes refuses them.
using System;

namespace WellaVan.Simulation.Usb
{
    public static class SimulatedLicensedDevices
    {
        public static SimulatedUsbDevice IODevice(String serialNumber)
        {
            return new SimulatedUsbDevice(0x2225, 0x3220, serialNumber, "WELVONIX", "IO Device", new SimulatedHidInterface(4, 1, 0, 5, 5, 32));
        }

        public static SimulatedUsbDevice SpinWarrior(String serialNumber)
        {
            return new SimulatedUsbDevice(0x07C0, 0x1200, serialNumber, "Code Mercenaries", "SpinWarrior24R4", new SimulatedHidInterface(0, 0xFF00, 1, 8, 8, 0));
        }
    }
}
