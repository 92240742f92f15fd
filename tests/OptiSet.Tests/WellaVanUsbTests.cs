/*
 * Exercises the USB HID layer on a simulated USB bus shared by the whole process. It covers device
 * listing and interface lookup, report writes and replies through a command interface, dropping
 * input before Connect, connection loss on unplug, the attach and detach observer, license checks,
 * and the touch tester's third interface. Each test plugs simulated devices in through Attach and
 * finds them again through HIDInterface.getConnectedDevices by vendor ID and serial number. It
 * then opens a device class on what it found. Replies and observer events arrive on other threads,
 * so they are gathered in blocking collections and taken with a five second timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WellaVan;
using WellaVan.Device.Communication.DeviceEventArgs;
using WellaVan.Interface.USB;
using WellaVan.Simulation.Usb;
using Xunit;

namespace OptiSet.Tests
{
    /// <summary>
    /// The USB jobs of WellaVan on the simulated USB bus. Tests sharing the static bus join this collection.
    /// </summary>
    [Collection("Simulated USB bus")]
    public class WellaVanUsbTests : IDisposable
    {
        /// <summary>
        /// This is the limit for every wait on a reply or an observer event.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);
        /// <summary>
        /// This list holds the devices the test plugged in, so Dispose can unplug them even after a
        /// failed assert and the next test starts with an empty bus.
        /// </summary>
        private readonly List<SimulatedUsbDevice> attached = new List<SimulatedUsbDevice>();

        private T Attach<T>(T device) where T : SimulatedUsbDevice
        {
            attached.Add(device);
            SimulatedUsbBus.Attach(device);
            return device;
        }

        private static HIDInterfaceDetails Listed(SimulatedUsbDevice device)
        {
            // Single fails if the device is missing or listed twice, so every test gives its
            // devices serial numbers of their own.
            return HIDInterface.getConnectedDevices().Single(d => d.VID == device.VID && d.serialNumber == device.SerialNumber);
        }

        public void Dispose()
        {
            foreach (SimulatedUsbDevice device in attached) SimulatedUsbBus.Detach(device);
        }

        [Fact]
        public void IsInterfaceAvailable_OnlyForInterfacesTheVendorDeviceHas()
        {
            var sw = Attach(new SimulatedOpticalSwitch("OS-AVAIL-001"));
            var spw = Attach(SimulatedLicensedDevices.SpinWarrior("SPW-AVAIL"));
            var generic = Attach(new SimulatedUsbDevice(0x2225, 0x3230, "GEN-AVAIL", "WELVONIX", "Generic", new SimulatedHidInterface(0, 1, 0, 8, 8, 448)));

            Assert.True(Welvonix_USB_Device.isInterfaceAvailable(Listed(sw), eWELVONIX_USB_Device_TargetInterface.IF_GameControl));
            Assert.True(Welvonix_USB_Device.isInterfaceAvailable(Listed(sw), eWELVONIX_USB_Device_TargetInterface.IF_Command));
            // The optical switch has game control and command interfaces but no LED status
            // interface. The SpinWarrior has no command interface.
            Assert.False(Welvonix_USB_Device.isInterfaceAvailable(Listed(sw), eWELVONIX_USB_Device_TargetInterface.IF_LED_Status));
            Assert.False(Welvonix_USB_Device.isInterfaceAvailable(Listed(spw), eWELVONIX_USB_Device_TargetInterface.IF_Command));
            // A single-interface device's path has no "&mi_NN".
            Assert.True(Welvonix_USB_Device.isInterfaceAvailable(Listed(generic), eWELVONIX_USB_Device_TargetInterface.IF_Generic_Report));
        }

        [Fact]
        public void CommandInterface_WritesReport_AndPassesReplyWithoutReportId()
        {
            var sw = Attach(new SimulatedOpticalSwitch("OS-CMD-00001"));
            // The simulated switch sends this value back in byte 12 of its GetState reply.
            sw.CalibrationState = 2;

            using (var dev = new Welvonix_USB_Device(Listed(sw), eWELVONIX_USB_Device_TargetInterface.IF_Command))
            {
                var received = new BlockingCollection<DataEventArgs>();
                DataEventArgs sent = null;
                dev.OnDataReceived += (s, e) => received.Add(e);
                dev.OnDataSend += (s, e) => sent = e;
                Assert.True(dev.Connect());

                // A Decoder32 ICMD GetState frame: header, command 0x0E, length 12, frame 0 of 1.
                byte[] frame = { (byte)'I', (byte)'C', (byte)'M', (byte)'D', 0x0E, 0x00, 0x0C, 0x00, 0x00, 0x00, 0x01, 0x00 };
                // The frame goes out without a report ID: the send event carries exactly the
                // twelve bytes given.
                dev.Write(frame);

                Assert.Equal(eWELVONIX_USB_Device_TargetHardware.STM32, dev.Target_Hardware);
                Assert.Equal(frame, sent.Data);
                Assert.True(received.TryTake(out DataEventArgs reply, Timeout));
                // Replies are full 64-byte reports with the report ID taken off. They echo the
                // header and the command, with 0x80 in the next byte.
                Assert.Equal(64, reply.Data.Length);
                Assert.Equal(new byte[] { (byte)'I', (byte)'C', (byte)'M', (byte)'D', 0x0E, 0x80 }, reply.Data.Take(6));
                Assert.Equal(2, reply.Data[12]);
            }
        }

        [Fact]
        public async Task Receiving_DropsReportsBeforeConnect()
        {
            var sw = Attach(new SimulatedOpticalSwitch("OS-DROP-0001"));
            using (var dev = new Welvonix_USB_Device(Listed(sw), eWELVONIX_USB_Device_TargetInterface.IF_GameControl))
            {
                var received = new BlockingCollection<DataEventArgs>();
                dev.OnDataReceived += (s, e) => received.Add(e);

                // Waiting for the SetReadings task makes sure the first report reached the device
                // class before Connect. A first received value of 2 then proves that the report
                // with 1 was dropped, not just delayed.
                Task dropped = sw.SetReadings(1, 0, 0);
                Assert.Same(dropped, await Task.WhenAny(dropped, Task.Delay(Timeout)));
                dev.Connect();
                sw.SetReadings(2, 0, 0);

                Assert.True(received.TryTake(out DataEventArgs first, Timeout));
                Assert.Equal(2, first.Data[0]);
            }
        }

        [Fact]
        public void Write_AfterDetach_RaisesConnectionLostAndThrows()
        {
            var sw = Attach(new SimulatedOpticalSwitch("OS-LOST-0001"));
            using (var dev = new Welvonix_USB_Device(Listed(sw), eWELVONIX_USB_Device_TargetInterface.IF_Command))
            {
                int lost = 0;
                dev.OnConnectionLost += s => lost++;
                dev.Connect();

                // The switch is unplugged from the bus while the device class still holds it open.
                SimulatedUsbBus.Detach(sw);

                // The failing write is what notices the loss. It raises OnConnectionLost exactly
                // once and leaves IsConnected false.
                Assert.ThrowsAny<Exception>(() => dev.Write(new byte[] { 1, 2, 3 }));
                Assert.Equal(1, lost);
                Assert.False(dev.IsConnected);
            }
        }

        [Fact]
        public void UsbObserver_ReportsAttachAndDetachOfObservedDevicesOnly_AndCountsThem()
        {
            var events = new BlockingCollection<string>();
            using (var observer = new USB_Observer())
            {
                observer.OnObservedDeviceAttached += (s, vid, pid) => events.Add("attached " + vid.ToString("X4") + " " + pid.ToString("X4"));
                observer.OnObservedDeviceDetached += (s, vid, pid) => events.Add("detached " + vid.ToString("X4") + " " + pid.ToString("X4"));
                observer.AddObservedDevice(0x2225, 0x3212);
                observer.AddObservedDevice(0x2225, 0x3204);
                // On timeout this returns "nothing", so a missing event shows up as a wrong value
                // in an assert instead of as an exception.
                string Next() => events.TryTake(out string e, Timeout) ? e : "nothing";

                // Of these four devices only the optical switch matches a watched pair, so a
                // single attach event is expected here.
                var spw = Attach(SimulatedLicensedDevices.SpinWarrior("SPW-OBS"));
                Attach(SimulatedLicensedDevices.IODevice("IO-OBS"));
                var tester = Attach(new SimulatedTouchTester("KC-OBS"));
                var sw = Attach(new SimulatedOpticalSwitch("OS-OBS-00001"));
                Assert.True(events.TryTake(out string e1, Timeout));
                Assert.Equal("attached 2225 3212", e1);
                Assert.Equal(1, observer.ConnectedDeviceCount(0x2225, 0x3212));

                // Two more while the first stays plugged in: each is reported.
                var c7483 = Attach(new SimulatedDecoder32(0x3204, 0x0100, "C7483-OBS-01", "C7483", 0, 0, 3));
                var sw2 = Attach(new SimulatedOpticalSwitch("OS-OBS-00002"));
                // The two attach events may arrive in either order, so both are sorted before the
                // comparison.
                Assert.Equal(new[] { "attached 2225 3204", "attached 2225 3212" }, new[] { Next(), Next() }.OrderBy(e => e));
                Assert.Equal(2, observer.ObservedDeviceCount(0x2225, 0x3212));

                // Unplugging the SpinWarrior raises nothing, while the switch gives one detach
                // event and one switch is still counted.
                SimulatedUsbBus.Detach(spw);
                SimulatedUsbBus.Detach(sw);
                Assert.True(events.TryTake(out string e2, Timeout));
                Assert.Equal("detached 2225 3212", e2);
                Assert.Equal(1, observer.ConnectedDeviceCount(0x2225, 0x3212));
                SimulatedUsbBus.Detach(c7483);
                SimulatedUsbBus.Detach(sw2);
                Assert.Equal(new[] { "detached 2225 3204", "detached 2225 3212" }, new[] { Next(), Next() }.OrderBy(e => e));
                Assert.Equal(0, observer.ConnectedDeviceCount(0x2225, 0x3212));
                // No stray events are left after all the unplugs.
                Assert.Empty(events);

                // With a second observer alive, each still takes its own signals; unwatching one
                // device keeps the others' state; counting needs no watched devices.
                observer.AddObservedDevice(0x2225, 0x3220);
                // Watching a device that is already plugged in reports it as attached at once.
                Assert.Equal("attached 2225 3220", Next());
                using (var other = new USB_Observer())
                {
                    // Watching by vendor ID alone reports the touch tester, which is still plugged
                    // in, with its product ID 0001.
                    observer.AddObservedDevice(0x0EEF);
                    Assert.Equal("attached 0EEF 0001", Next());
                    observer.RemoveObservedDevice(0x2225, 0x3220);
                    SimulatedUsbBus.Detach(tester);
                    Assert.Equal("detached 0EEF 0001", Next());
                    // The second observer watches nothing, yet it still counts the plugged-in
                    // device with these IDs.
                    Assert.Equal(1, other.ConnectedDeviceCount(0x2225, 0x3220));
                }
            }
        }

        [Fact]
        public void IODeviceAndSpinWarrior_WithoutPrototypeProduct_RefuseWithMissingLicense()
        {
            var io = Attach(SimulatedLicensedDevices.IODevice("IO-LIC"));
            var spw = Attach(SimulatedLicensedDevices.SpinWarrior("SPW-LIC"));

            // Both device classes refuse at construction with a message starting "Missing
            // license!".
            Assert.StartsWith("Missing license!", Assert.ThrowsAny<Exception>(() => new Welvonix_USB_IODevice(Listed(io))).Message);
            Assert.StartsWith("Missing license!", Assert.ThrowsAny<Exception>(() => new Welvonix_USB_CM_SPW_Device(Listed(spw))).Message);
        }

        [Fact]
        public void TouchTester_OpensThirdInterface_AndExchangesAReport()
        {
            var tester = Attach(new SimulatedTouchTester("KC-0001"));
            HIDInterfaceDetails details = Listed(tester);
            // The tester class opens the third of the device's interface paths, as the DeviceInfo
            // check below shows.
            var dev = new Welvonix_USB_TouchTester_KC20600(ref details);
            var received = new BlockingCollection<DataEventArgs>();
            dev.OnDataReceived += (s, e) => received.Add(e);
            dev.Connect();
            try
            {
                Assert.Equal(details.interfacePaths[2], dev.DeviceInfo.devicePath);
                dev.Write(new List<byte> { 0x10, 0x20, 0x30 });

                Assert.True(received.TryTake(out DataEventArgs reply, Timeout));
                // The simulated tester echoes the written bytes at the start of a 64-byte report.
                Assert.Equal(new byte[] { 0x10, 0x20, 0x30 }, reply.Data.Take(3));
                Assert.Equal(64, reply.Data.Length);
            }
            finally
            {
                // Disconnect runs in finally because this device is not in a using block.
                dev.Disconnect();
            }

            // Another device of the tester's vendor is refused.
            HIDInterfaceDetails other = Listed(Attach(new SimulatedUsbDevice(0x0EEF, 0x0002, "EG-0002", "eGalax", "Touch", new SimulatedHidInterface(0, 0x0D, 4, 8, 0, 0))));
            // A device of the same vendor with product ID 0002 is refused with "Unknown Device".
            Assert.Equal("Unknown Device", Assert.ThrowsAny<Exception>(() => new Welvonix_USB_TouchTester_KC20600(ref other)).Message);
        }
    }
}
