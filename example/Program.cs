// Does what OptiSet does without its window, on the stand-ins: plugs the simulated optical switch into
// the simulated USB bus, finds it, opens a Decoder32 session on its command interface, reads the device
// settings with a progress form showing the receive progress, then reads and prints the switch's config.
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using IxvoLia.WelvonixDecoder32_Communication;
using IxvoLia.WelvonixDecoder32_Communication.CMD;
using IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface;
using RenbeRen;
using WellaVan;
using WellaVan.Simulation.Usb;

class Program
{
    static void Main()
    {
        var device = new SimulatedOpticalSwitch("OS-EXAMPLE01");
        // What the switch holds, as if set before: the example reads it back through the handler.
        device[SimulatedDecoder32.Config, 0] = new WELVONIX_OptSwitch_DeviceConfig_V2 { TriggerOn_mm = 40, TriggerOff_mm = 60, TimerOn_10ms = 50 }.GetBytes();
        SimulatedUsbBus.Attach(device);

        HIDInterfaceDetails info = HIDInterface.getConnectedDevices().First(d => d.VID == 0x2225 && d.PID == 0x3212);
        using (var handler = new WelvonixDecoder32CommunicationHandler(new Welvonix_USB_Device(info, eWELVONIX_USB_Device_TargetInterface.IF_Command)))
        using (var progress = new WelvonixProgressForm(0, "Reading device settings", "OptiSet example", false))
        {
            handler.Command_InterfaceType = eCommandInterfaceType.WELVONIX_OptSwitch;
            var settingsRead = new ManualResetEvent(false);
            var configRead = new ManualResetEvent(false);
            WELVONIX_OptSwitch_DeviceConfig_V2 config = null;
            handler.OnTargetReceiving += (s, frame, count) =>
                progress.Invoke((Action)(() => progress.ProgressFormUpdate(100 * (frame + 1) / count, "Receiving")));
            handler.OnTargetConfigReceiveDone += s => settingsRead.Set();
            handler.Command_Interface.OnSettingsChanged += (s, e) =>
            {
                config = e.Parameter as WELVONIX_OptSwitch_DeviceConfig_V2 ?? config;
                if (config != null) configRead.Set();
            };

            progress.Show();
            handler.Configuration_Interface.GetDeviceSettings();
            while (!settingsRead.WaitOne(10)) Application.DoEvents();
            progress.CloseProgressForm();
            Console.WriteLine("Serial {0}, firmware {1} {2}, version {3:X4}", handler.DeviceConfig.SerialNumber,
                handler.DeviceConfig.TimeStamp_Date.TrimEnd('\0'), handler.DeviceConfig.TimeStamp_Time.TrimEnd('\0'), handler.DeviceConfig.VersionNr);

            handler.Command_Interface.GetConfig();
            if (!configRead.WaitOne(5000)) throw new TimeoutException("no config from the switch");
            Console.WriteLine("Trigger on {0} mm, off {1} mm, clean clearance {2} mm, timer on {3} x10 ms, off {4} x10 ms",
                config.TriggerOn_mm, config.TriggerOff_mm, config.CleanClearance_mm, config.TimerOn_10ms, config.TimerOff_10ms);
        }
        SimulatedUsbBus.Detach(device);
    }
}
