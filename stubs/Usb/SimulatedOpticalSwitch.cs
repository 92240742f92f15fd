// Stand-in for the optical switch (VID 0x2225, PID 0x3212) on the SimulatedUsbBus: mi_00 game control
// sends the readings the caller sets, mi_01 command interface (65-byte reports) hands each report
// written to it to OnCommandReport, where the Decoder32 responder answers.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WellaVan.Simulation.Usb
{
    public class SimulatedOpticalSwitch : SimulatedUsbDevice
    {
        public SimulatedOpticalSwitch(String serialNumber)
            : base(0x2225, 0x3212, serialNumber, "WELVONIX", "Optical Switch",
                   new SimulatedHidInterface(0, 1, 5, 11, 0, 0),
                   new SimulatedHidInterface(1, 0xFFFF, 1, 65, 65, 0))
        {
        }

        public SimulatedHidInterface GameControl { get { return Interfaces[0]; } }
        public SimulatedHidInterface Command { get { return Interfaces[1]; } }

        /// <summary>
        /// Answers a report written to the command interface (report ID at [0], frame after it)
        /// with the reports it returns, each sent on the command interface. Used by OnCommandReport.
        /// </summary>
        public Func<byte[], IEnumerable<byte[]>> CommandResponder { get; set; }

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

        protected internal override void OnOutputReport(SimulatedHidInterface hid, byte[] report)
        {
            if (hid == Command) OnCommandReport(report);
        }

        /// <summary>
        /// Receives each output report written to the command interface and queues the answers on
        /// it. Override it, or set CommandResponder, to answer a protocol.
        /// </summary>
        protected virtual void OnCommandReport(byte[] report)
        {
            if (CommandResponder == null) return;
            foreach (byte[] reply in CommandResponder(report)) Command.SendInputReport(reply);
        }
    }
}
