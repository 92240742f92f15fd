// Stand-in for the optical switch (VID 0x2225, PID 0x3212), a Decoder32 device on the SimulatedUsbBus:
// mi_00 game control sends the readings the caller sets, mi_01 command interface (65-byte reports)
// answers the Decoder32 frames with the switch's config (38 bytes), LED colours (15 bytes) and
// calibration state.
using System;
using System.Threading.Tasks;

namespace WellaVan.Simulation.Usb
{
    public class SimulatedOpticalSwitch : SimulatedDecoder32
    {
        public SimulatedOpticalSwitch(String serialNumber)
            : base(0x3212, 0x0100, serialNumber, "Optical Switch", 0, 38, 15,
                   new SimulatedHidInterface(0, 1, 5, 11, 0, 0),
                   new SimulatedHidInterface(1, 0xFFFF, 1, 65, 65, 0))
        {
        }

        public SimulatedHidInterface GameControl { get { return Interfaces[0]; } }

        /// <summary>
        /// Sends one game-control input report with these readings: after the report ID, distance
        /// at byte 0, brightness at 3-4 and buttons at 6-9, low byte first.
        /// </summary>
        public Task SetReadings(byte distance, UInt16 brightness, UInt32 buttons)
        {
            byte[] report = new byte[GameControl.Capabilities.InputReportByteLength];
            report[1] = distance;
            BitConverter.GetBytes(brightness).CopyTo(report, 4);
            BitConverter.GetBytes(buttons).CopyTo(report, 7);
            return GameControl.SendInputReport(report);
        }
    }
}
