/*
 * Drives OptDeviceHandler against one simulated optical switch. Connect attaches the switch, picks
 * it from HIDInterface.getConnectedDevices by VID and PID, feeds the handler's input, config,
 * connection and calibration events into blocking queues, reads the config and turns input mapping
 * on. Because Connect's ReadConfig queues a config, many tests take that one first so that their
 * own read is the next item. Next waits up to Timeout for one item. Dispose disposes the handler,
 * detaches the switch and deletes the temporary export file.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface;
using WellaVan;
using WellaVan.Simulation.Usb;
using Xunit;

namespace OptiSet.Tests
{
    // OptiSet's device jobs through OptDeviceHandler, found and subscribed as MainWindow.CheckConnection does.
    [Collection("Simulated USB bus")]
    public class OptDeviceHandlerTests : IDisposable
    {
        // MainWindow's private WELVONIX_VID and OPT_Device_PID.
        private const ushort WELVONIX_VID = 0x2225, OPT_Device_PID = 0x3212;
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);
        private readonly SimulatedOpticalSwitch sw = new SimulatedOpticalSwitch("OS-OPTI-0001");
        private readonly BlockingCollection<string> inputs = new BlockingCollection<string>();
        private readonly BlockingCollection<WELVONIX_OptSwitch_DeviceConfig_V2> configs = new BlockingCollection<WELVONIX_OptSwitch_DeviceConfig_V2>();
        private readonly BlockingCollection<ushort> calibration = new BlockingCollection<ushort>();
        private readonly BlockingCollection<bool> connected = new BlockingCollection<bool>();
        /// <summary>
        /// A fresh file name per test instance, so exports from different tests do not collide;
        /// Dispose deletes it.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ocfg");
        private OptDeviceHandler h;

        private OptDeviceHandler Connect()
        {
            SimulatedUsbBus.Attach(sw);
            // Picks the first device whose VID and PID match.
            h = new OptDeviceHandler(HIDInterface.getConnectedDevices().FirstOrDefault(dev => (dev.VID == WELVONIX_VID) && (dev.PID == OPT_Device_PID)));
            h.OnTOFEvent += (s, v) => inputs.Add("distance " + v[0]);
            h.OnButtonEvent += (s, v) => inputs.Add("buttons " + v);
            h.OnLUXEvent += (s, v) => inputs.Add("brightness " + v);
            h.OnConfigChangedEvent += (s, c) => configs.Add(c);
            h.OnStatusChangedEvent += s => connected.Add(((OptDeviceHandler)s).isConnected);
            h.OnCalibrationStatusChangedEvent += (s, v) => calibration.Add(v);
            h.ReadConfig();
            h.isInputMappingEnabled = true;
            return h;
        }

        private static T Next<T>(BlockingCollection<T> events)
        {
            // Fails the test with a message, rather than throwing, when nothing arrives within
            // Timeout.
            Assert.True(events.TryTake(out T e, Timeout), "no event within " + Timeout);
            return e;
        }

        public void Dispose()
        {
            h?.Dispose();
            SimulatedUsbBus.Detach(sw);
            File.Delete(file);
        }

        [Fact]
        public void Connect_OpensBothInterfaces_ReadConfigRaisesTheDeviceConfig()
        {
            var config = new WELVONIX_OptSwitch_DeviceConfig_V2 { TriggerOn_mm = 40, TimerOn_10ms = 30, CleanModeFeature = true };
            // Stored in the device before Connect, so the config read that Connect starts returns
            // exactly these bytes.
            sw[SimulatedDecoder32.Config, 0] = config.GetBytes();

            Connect();

            Assert.Equal(config.GetBytes(), Next(configs).GetBytes());
            Assert.True(Next(connected));
        }

        [Fact]
        public void LiveReadings_RaiseDistanceBrightnessAndButtons_AnUnchangedReadingRaisesNothing()
        {
            Connect();

            sw.SetReadings(30, 0x1234, 0x80000001);
            // The repeated reading must raise nothing. The third changes only the buttons, so it
            // raises one "buttons 0".
            sw.SetReadings(30, 0x1234, 0x80000001);
            sw.SetReadings(30, 0x1234, 0);

            // 0x1234 is 4660 and 0x80000001 is 2147483649. The first reading raises distance,
            // brightness and buttons, in that order.
            Assert.Equal(new[] { "distance 30", "brightness 4660", "buttons 2147483649", "buttons 0" }, Enumerable.Range(0, 4).Select(_ => Next(inputs)));
        }

        [Fact]
        public void WriteConfig_ThenReadConfig_GivesWhatWasWritten()
        {
            Connect();
            Next(configs);
            h.Config.TriggerOff_mm = 55;
            h.Config.TimerOff_10ms = 25;
            h.Config.OutputInvert = true;
            byte[] written = h.Config.GetBytes();

            h.WriteConfig();
            h.ReadConfig();

            Assert.Equal(written, Next(configs).GetBytes());
        }

        [Fact]
        public void ExportThenImport_RestoresTheConfig_AChangedByteOrAShortFileIsRefused()
        {
            Connect();
            Next(configs);
            h.Config.TriggerOn_mm = 77;
            byte[] config = h.Config.GetBytes();

            Assert.True(h.ExportConfig(file));
            byte[] exported = File.ReadAllBytes(file);
            // The exported file is the config bytes followed by their 16-byte MD5 hash.
            Assert.Equal(config.Concat(MD5.Create().ComputeHash(config)), exported);
            h.Config.TriggerOn_mm = 1;
            Assert.True(h.ImportConfig(file));
            Assert.Equal(config, Next(configs).GetBytes());

            // Held so the test can show that none of the refused imports below replaces the
            // handler's config.
            var held = h.Config;
            // Flipping one bit of byte 3 makes the stored hash no longer match.
            exported[3] ^= 0x01;
            File.WriteAllBytes(file, exported);
            Assert.False(h.ImportConfig(file));
            File.WriteAllBytes(file, config);
            // Refused: the file has the config without its hash.
            Assert.False(h.ImportConfig(file));
            byte[] part = config.Take(30).ToArray();
            // Refused: the hash matches, but 30 bytes is not a whole config.
            File.WriteAllBytes(file, part.Concat(MD5.Create().ComputeHash(part)).ToArray());
            Assert.False(h.ImportConfig(file));
            Assert.Same(held, h.Config);
            // A refused import raises no config event.
            Assert.Empty(configs);
        }

        [Fact]
        public void FactoryReset_ClearsTheDeviceConfig()
        {
            // 38 bytes of 0x5A, so the reset has non-zero bytes to clear.
            sw[SimulatedDecoder32.Config, 0] = Enumerable.Repeat((byte)0x5A, 38).ToArray();
            Connect();
            Next(configs);

            h.FactoryReset();
            h.ReadConfig();

            // After the reset, the read gives RawSize zero bytes.
            Assert.Equal(new byte[h.Config.RawSize], Next(configs).GetBytes());
        }

        [Fact]
        public void LedColours_SetGoToTheDevice_ReadComeWithTheConfig()
        {
            Connect();
            Next(configs);
            var colours = new WELVONIX_OptSwitch_LED_Config(Enumerable.Range(1, 15).Select(i => (byte)(i * 11)).ToArray());

            // The colours go to the device directly, and also into the config that is then written
            // and read back.
            h.SetColor(colours);
            h.Config.LEDConfig = colours;
            h.WriteConfig();
            h.ReadConfig();

            Assert.Equal(colours.GetBytes(), Next(configs).LEDConfig.GetBytes());
            Assert.Equal(colours.GetBytes(), sw[SimulatedDecoder32.LEDConfig, 0]);
        }

        [Fact]
        public void CalibrationSteps_RaiseTheCalibrationState()
        {
            Connect();

            h.UpdateCalibrationState();
            h.TriggerCalibrationStep1();
            h.UpdateCalibrationState();
            // This expects Step1_OK to be the first value queued, so the update before step 1 must
            // not have queued a different one.
            Assert.Equal((ushort)eTOF_Element_CalibrationStatus.Step1_OK, Next(calibration));
            h.TriggerCalibrationStep2();
            h.UpdateCalibrationState();
            Assert.Equal((ushort)eTOF_Element_CalibrationStatus.Step2_OK, Next(calibration));
        }

        [Fact]
        public void Detach_StopsTheHandler_ASecondDisposeIsHarmless()
        {
            Connect();
            Next(configs);
            // Reads the private mapping thread by reflection, before the handler is stopped.
            var mapping = (Thread)typeof(OptDeviceHandler).GetField("mappingThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(h);

            SimulatedUsbBus.Detach(sw);
            h.Dispose();
            // The second Dispose must not throw, and the test's own Dispose calls it a third time
            // and detaches the switch again.
            h.Dispose();

            Assert.True(mapping.Join(Timeout));
            Assert.False(h.isConnected);
        }
    }
}
