/*
 * Drives WelvonixDecoder32CommunicationHandler against simulated devices on SimulatedUsbBus, with
 * one handler per device. Open attaches a device, finds it by serial number among
 * HIDInterface.getConnectedDevices, wraps it in a handler and feeds the command interface's
 * settings, executed and failed events into three blocking queues that every handler of the test
 * shares. Tests issue calls and take the answers through Next, which throws away queued items that
 * do not match, so a test must take its answers in the order they arrive. Run first empties the
 * executed queue and then waits for one exact command. Dispose closes the handlers before it
 * detaches their devices.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using IxdaVel.KeyMapping;
using IxdaVel.SoundMapping;
using IxvoLia.WelvonixDecoder32_Communication;
using IxvoLia.WelvonixDecoder32_Communication.CMD;
using IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface;
using WellaVan;
using WellaVan.Simulation.Usb;
using Xunit;

namespace OptiSet.Tests
{
    // The Decoder32 jobs of IxvoLia's handler, joined as OptDeviceHandler joins it, on simulated devices.
    [Collection("Simulated USB bus")]
    public class Decoder32Tests : IDisposable
    {
        /// <summary>
        /// Gets every parameter that any handler opened by this test reports. Next&lt;T&gt; takes
        /// items from the front and drops any that are not a T, so an answer that has been passed
        /// over is lost.
        /// </summary>
        private readonly BlockingCollection<STM32_Parameter_Base> parameters = new BlockingCollection<STM32_Parameter_Base>();
        /// <summary>
        /// Gets the commands that any opened handler reports as executed; Run empties this queue
        /// before each call.
        /// </summary>
        private readonly BlockingCollection<eSTM32Commands> executed = new BlockingCollection<eSTM32Commands>();
        /// <summary>
        /// Gets the commands that any handler reports as failed; tests that end with
        /// Assert.Empty(failed) require that no failure has come in by then.
        /// </summary>
        private readonly BlockingCollection<eSTM32Commands> failed = new BlockingCollection<eSTM32Commands>();
        /// <summary>
        /// Dispose closes every handler in this list, including one that a test has already
        /// disposed or disconnected, so a second Dispose must not throw.
        /// </summary>
        private readonly List<WelvonixDecoder32CommunicationHandler> opened = new List<WelvonixDecoder32CommunicationHandler>();
        private readonly List<SimulatedUsbDevice> attached = new List<SimulatedUsbDevice>();
        /// <summary>
        /// Bounds every wait in these tests, for events, joins and busy polling alike.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

        /// <summary>
        /// The device must be attached before getConnectedDevices is called, or Single finds
        /// nothing and throws. Single also throws when two attached devices share a serial number,
        /// which is why each test uses its own serials. The events are hooked on the
        /// Command_Interface that the handler exposes after its type has been set.
        /// </summary>
        private WelvonixDecoder32CommunicationHandler Open(SimulatedDecoder32 device, eCommandInterfaceType type)
        {
            attached.Add(device);
            SimulatedUsbBus.Attach(device);
            HIDInterfaceDetails info = HIDInterface.getConnectedDevices().Single(d => d.serialNumber == device.SerialNumber);
            var handler = new WelvonixDecoder32CommunicationHandler(new Welvonix_USB_Device(info, eWELVONIX_USB_Device_TargetInterface.IF_Command));
            opened.Add(handler);
            handler.Command_InterfaceType = type;
            handler.Command_Interface.OnSettingsChanged += (s, e) => parameters.Add(e.Parameter);
            handler.Command_Interface.OnCommandExecuted += (s, e) => executed.Add(e.Parameter);
            handler.Command_Interface.OnCommandFailed += (s, e) => failed.Add(e.Parameter);
            return handler;
        }

        /// <summary>
        /// Computes the deadline once, so the whole search, not each take, is limited to Timeout.
        /// Each TryTake waits only for the time that remains, clamped to zero because TryTake
        /// rejects a negative span other than -1 ms. For example, if a non-matching item arrives
        /// 4.9 s in, it is thrown away and the next take waits about 0.1 s. When a take comes back
        /// empty the loop ends and a TimeoutException names what was awaited.
        /// </summary>
        private static T Next<T>(BlockingCollection<T> events, Func<T, bool> wanted, object what)
        {
            var until = DateTime.UtcNow + Timeout;
            while (events.TryTake(out T e, until - DateTime.UtcNow > TimeSpan.Zero ? until - DateTime.UtcNow : TimeSpan.Zero))
                if (wanted(e)) return e;
            throw new TimeoutException("no " + what + " within " + Timeout);
        }

        /// <summary>
        /// Filters the shared parameter queue by runtime type. The type's name goes into the
        /// timeout message.
        /// </summary>
        private T Next<T>() where T : STM32_Parameter_Base
        {
            return (T)Next(parameters, p => p is T, typeof(T).Name);
        }

        /// <summary>
        /// Calls the command and waits until the handler reports it executed.
        /// </summary>
        private void Run(Action call, eSTM32Commands command)
        {
            // Empties the queue first, so that an earlier execution of the same command cannot
            // satisfy this wait. Because the call is made only after that, each Run makes the
            // device finish one command before the test goes on.
            while (executed.TryTake(out _)) { }
            call();
            Next(executed, c => c == command, command);
        }

        /// <summary>
        /// Handlers are closed while their devices are still attached, and devices are detached
        /// afterwards so the next test in the collection starts with an empty bus.
        /// </summary>
        public void Dispose()
        {
            foreach (var handler in opened) handler.Dispose();
            foreach (var device in attached) SimulatedUsbBus.Detach(device);
        }

        [Fact]
        public void OptSwitchLedConfig_SetThenGet_GivesTheColours()
        {
            var h = Open(new SimulatedOpticalSwitch("OS-LED-00001"), eCommandInterfaceType.WELVONIX_OptSwitch);
            // Fifteen bytes, 11, 22 … 165. The assertion on GetColor(1) below reads 44, 55, 66,
            // which are the 4th to 6th bytes, so colour 1 is the second three-byte group.
            byte[] colours = Enumerable.Range(1, 15).Select(i => (byte)(i * 11)).ToArray();

            // The set is awaited through Run, so the get that follows cannot overtake it.
            Run(() => h.Command_Interface.SetLEDConfig(new WELVONIX_OptSwitch_LED_Config(colours)), eSTM32Commands.ICMD_SetLEDConfig);
            h.Command_Interface.GetLEDConfig();

            var read = Next<WELVONIX_OptSwitch_LED_Config>();
            Assert.Equal(colours, read.GetBytes());
            Assert.Equal(new byte[] { 44, 55, 66 }, new[] { read.GetColor(1).R, read.GetColor(1).G, read.GetColor(1).B });
        }

        [Fact]
        public void OptSwitchCalibration_StatusCarriesIt_StepsChangeIt()
        {
            // Starts at state 2, so the first status shows 2 before any calibration step has been
            // taken.
            var sw = new SimulatedOpticalSwitch("OS-CAL-00001") { CalibrationState = 2 };
            var h = Open(sw, eCommandInterfaceType.WELVONIX_OptSwitch);

            h.Command_Interface.GetStatus();
            Assert.Equal(2, Next<WELVONIX_OptSwitch_DeviceState>().Status);

            Run(h.Command_Interface.SetCalibration_1, eSTM32Commands.ICMD_SetCalibration_1);
            h.Command_Interface.GetStatus();
            // After step 1 the device reports state 1. After step 2 the device object itself holds
            // 2 again, and that is checked directly on sw.
            Assert.Equal(1, Next<WELVONIX_OptSwitch_DeviceState>().Status);

            Run(h.Command_Interface.SetCalibration_2, eSTM32Commands.ICMD_SetCalibration_2);
            Assert.Equal(2, sw.CalibrationState);
            Assert.Empty(failed);
        }

        [Fact]
        public void Session_ReadsTheChipInfoAndTheDeviceSettings()
        {
            var sw = new SimulatedOpticalSwitch("OS-SESS-0001") { FlashSize = 0x10000, Uid = new uint[] { 0x11, 0x22, 0x33 }, VersionNumber = 0x0207, FirmwareDate = "Mar 14 2024" };
            var h = Open(sw, eCommandInterfaceType.WELVONIX_OptSwitch);
            // An AutoResetEvent shared by both completion events. Each WaitOne uses up one Set, so
            // the second wait needs a second completion.
            var done = new AutoResetEvent(false);
            h.OnTargetInfoChanged += s => done.Set();
            h.OnTargetConfigReceiveDone += s => done.Set();

            h.Bootloader_Interface.GetTargetInfo();
            Assert.True(done.WaitOne(Timeout));
            h.Configuration_Interface.GetDeviceSettings();
            Assert.True(done.WaitOne(Timeout));

            // The target ID string comes from the simulated chip, not from anything this test sets
            // on sw.
            Assert.Equal("STM32F072RBT", h.TargetInfo.TargetIDString);
            Assert.Equal(0x10000u, h.TargetInfo.FlashSize_byte);
            Assert.Equal(sw.Uid, h.TargetInfo.DeviceUID);
            Assert.Equal("OS-SESS-0001", h.DeviceConfig.SerialNumber);
            // The date is compared with its trailing NUL padding removed.
            Assert.Equal("Mar 14 2024", h.DeviceConfig.TimeStamp_Date.TrimEnd('\0'));
            Assert.Equal(0x0207, h.DeviceConfig.VersionNr);
        }

        [Fact]
        public void KeymapAndSounds_WrittenThenRead_AreEqual()
        {
            var h = Open(new SimulatedOpticalSwitch("OS-MAPS-0001"), eCommandInterfaceType.WELVONIX_OptSwitch);
            var done = new AutoResetEvent(false);
            h.OnTargetConfigTransmitDone += s => done.Set();
            h.OnTargetConfigReceiveDone += s => done.Set();
            // Two-byte levels: a letter key, and a modifier on every second level.
            byte[] keys = Enumerable.Range(0, 8 * 32 * 3 * 2).Select(i => (byte)(i % 2 == 0 ? 0x04 + i / 2 % 26 : i / 2 % 2 == 0 ? 0 : 0xE1)).ToArray();
            // 100 bytes of i·7, which wraps on the byte cast; i = 37 gives 259, stored as 3.
            byte[] sounds = Enumerable.Range(0, 100).Select(i => (byte)(i * 7)).ToArray();
            h.Keymap = new KeyMap(8, 32, 3, 2);
            h.Keymap.ParseKeyMap(keys.ToList());
            h.Sounds = new SoundMapping(sounds.Length);
            h.Sounds.ParseData(sounds.ToList());

            h.Configuration_Interface.SetKeyMap();
            Assert.True(done.WaitOne(Timeout));
            h.Configuration_Interface.SetSounds();
            Assert.True(done.WaitOne(Timeout));
            // With both maps cleared, the final assertions can only pass on maps the handler
            // builds again from the device's answers; an untouched null would throw there.
            h.Keymap = null;
            h.Sounds = null;
            // A second switch is opened while the keymap's frames come in.
            var reading = new ManualResetEvent(false);
            var secondOpen = new ManualResetEvent(false);
            // When frame 1 of the keymap read is reported, reading is signalled. The thread that
            // raised the event is then blocked for up to Timeout until the second switch has been
            // opened, so the transfer is held mid-way while another handler starts.
            h.OnTargetReceiving += (s, nr, count) => { if (nr == 1 && reading.Set()) secondOpen.WaitOne(Timeout); };
            h.Configuration_Interface.GetKeyMap();
            Assert.True(reading.WaitOne(Timeout));
            // The second handler joins opened and the shared queues as well, but nothing from it
            // is awaited here.
            Open(new SimulatedOpticalSwitch("OS-MAPS-0002"), eCommandInterfaceType.WELVONIX_OptSwitch);
            secondOpen.Set();
            Assert.True(done.WaitOne(Timeout));
            h.Configuration_Interface.GetSounds();
            Assert.True(done.WaitOne(Timeout));

            Assert.Equal(keys, h.Keymap.GetKeyMapBytes());
            Assert.Equal(sounds, h.Sounds.GetKeySoundMappingBytes());
        }

        [Fact]
        public void CheckConnectionStatus_KeepsAPresentDevice_ReportsOnceOneThatJumpedToTheBootloader()
        {
            var sw = new SimulatedOpticalSwitch("OS-CONN-0001");
            var h = Open(sw, eCommandInterfaceType.WELVONIX_OptSwitch);
            int lost = 0;
            // Incremented with Interlocked because the event may be raised on a thread other than
            // the test's.
            h.OnConnectionLost += s => Interlocked.Increment(ref lost);

            h.CheckConnectionStatus();
            Assert.True(h.IsConnected);
            // The switch leaves for its bootloader. The two checks that follow must together raise
            // OnConnectionLost exactly once.
            h.Bootloader_Interface.StartBootLoader(sw.PID);
            h.CheckConnectionStatus();
            h.CheckConnectionStatus();

            Assert.Equal(1, lost);
            Assert.False(h.IsConnected);
        }

        [Fact]
        public void Request_ToASwitchThatLeftTheBus_ReportsTheLoss_AndTheHandlerGoesIdle()
        {
            var sw = new SimulatedOpticalSwitch("OS-GONE-0001");
            var h = Open(sw, eCommandInterfaceType.WELVONIX_OptSwitch);
            var lost = new ManualResetEvent(false);
            h.OnConnectionLost += s => lost.Set();

            // Detached before the request, so GetStatus goes to a device that is no longer on the
            // bus.
            SimulatedUsbBus.Detach(sw);
            h.Command_Interface.GetStatus();

            Assert.True(lost.WaitOne(Timeout));
            var watch = Stopwatch.StartNew();
            while (h.isBusy && watch.Elapsed < Timeout) Thread.Sleep(1);
            Assert.False(h.isBusy);
        }

        [Fact]
        public void DisconnectAndDispose_EndTheWorkerThread()
        {
            var disconnected = Open(new SimulatedOpticalSwitch("OS-END-00001"), eCommandInterfaceType.WELVONIX_OptSwitch);
            var disposed = Open(new SimulatedOpticalSwitch("OS-END-00002"), eCommandInterfaceType.WELVONIX_OptSwitch);
            // Reads the private worker thread by reflection. If the field were renamed, GetField
            // would return null and the test would fail with a NullReferenceException.
            FieldInfo worker = typeof(WelvonixDecoder32CommunicationHandler).GetField("_CommunicationControlThread", BindingFlags.NonPublic | BindingFlags.Instance);

            disconnected.Disconnect();
            disposed.Dispose();

            // Join returning true within Timeout shows that the worker ended after Disconnect and
            // after Dispose alike.
            Assert.True(((Thread)worker.GetValue(disconnected)).Join(Timeout));
            Assert.True(((Thread)worker.GetValue(disposed)).Join(Timeout));
        }

        [Fact]
        public void EveryFamilysCommands_RunOnTheDevice()
        {
            var wolf = new C7083_DeviceConfig();
            // A config parsed from zero bytes is written as it comes out.
            wolf.Parse(new byte[0]);
            var c7374Leds = new C7374_LED_Config();
            c7374Leds.Parse(new byte[60]); // parsed again below, as when the map is read anew
            c7374Leds.Parse(Enumerable.Range(0, 60).Select(i => (byte)i).ToArray());
            // Two of the devices are kept in variables so their stored bytes and calibration state
            // can be checked after the loop.
            var c7374 = new SimulatedDecoder32(0x3202, 0x0100, "C7374-000001", "C7374", 0, 0, 0);
            var c7483 = new SimulatedDecoder32(0x3204, 0x0100, "C7483-000001", "C7483", 0, 0, 3);
            // Each entry lists a device, the interface type to open it with, and the calls to make
            // in order, each paired with the command that must be reported as executed.
            var calls = new (SimulatedDecoder32, eCommandInterfaceType, (Action<ITargetInterface_Command>, eSTM32Commands)[])[]
            {
                (new SimulatedDecoder32(0x3201, 0x0100, "C7083-000001", "C7083", 24, 0, 0), eCommandInterfaceType.C7083_Wolf, new (Action<ITargetInterface_Command>, eSTM32Commands)[]
                {
                    (c => c.GetStatus(), eSTM32Commands.ICMD_GetDeviceState), (c => c.SetSettings(new C7083_DeviceSettings()), eSTM32Commands.ICMD_SetDeviceSettings),
                    (c => c.GetSettings(), eSTM32Commands.ICMD_GetDeviceSettings), (c => c.SetConfig(wolf), eSTM32Commands.ICMD_SetDeviceConfig),
                    (c => c.GetConfig(), eSTM32Commands.ICMD_GetDeviceConfig), (c => c.ClearSamples(), eSTM32Commands.ICMD_ClearSamples),
                    (c => c.StartSampling(), eSTM32Commands.ICMD_StartSampling), (c => c.StopSampling(), eSTM32Commands.ICMD_StopSampling),
                    (c => c.StartSamplingSequence(), eSTM32Commands.ICMD_StartSamplingSequence), (c => c.StopSamplingSequence(), eSTM32Commands.ICMD_StopSamplingSequence),
                    (c => c.StartZeroSequence(), eSTM32Commands.ICMD_StartZeroSequence),
                }),
                (new SimulatedDecoder32(0x3203, 0x0100, "C7507-000001", "C7507", 24, 0, 0), eCommandInterfaceType.C7507_Wolf, new (Action<ITargetInterface_Command>, eSTM32Commands)[]
                {
                    (c => c.SetSettings(new C7507_DeviceSettings()), eSTM32Commands.ICMD_SetDeviceSettings), (c => c.GetSamples(), eSTM32Commands.ICMD_GetSamples),
                }),
                (c7374, eCommandInterfaceType.C7374_JALVOTRO, new (Action<ITargetInterface_Command>, eSTM32Commands)[]
                {
                    (c => c.GetStatus(), eSTM32Commands.ICMD_GetDeviceState), (c => c.GetSettings(), eSTM32Commands.ICMD_GetDeviceSettings),
                    (c => c.SetLEDConfig(c7374Leds), eSTM32Commands.ICMD_SetLEDConfig), (c => c.GetLEDConfig(), eSTM32Commands.ICMD_GetLEDConfig),
                }),
                (c7483, eCommandInterfaceType.C7483_Alvira, new (Action<ITargetInterface_Command>, eSTM32Commands)[]
                {
                    (c => c.SetLEDConfig(new C7483_LED_Config(new byte[] { 10, 20, 30 })), eSTM32Commands.ICMD_SetLEDConfig),
                    (c => c.SetCalibration_1(), eSTM32Commands.ICMD_SetCalibration_1), (c => c.GetStatus(), eSTM32Commands.ICMD_GetDeviceState),
                    (c => c.SetCalibration_2(), eSTM32Commands.ICMD_SetCalibration_2),
                }),
                (new SimulatedDecoder32(0x3205, 0x0100, "TOUCH-000001", "Touchpad", 8, 0, 0), eCommandInterfaceType.WELVONIX_Touchpad, new (Action<ITargetInterface_Command>, eSTM32Commands)[]
                {
                    (c => c.StartSampling(), eSTM32Commands.ICMD_StartSampling), (c => c.StopSampling(), eSTM32Commands.ICMD_StopSampling),
                    (c => c.GetSamples(), eSTM32Commands.ICMD_GetSamples),
                }),
            };

            foreach (var (device, type, commands) in calls)
            {
                var h = Open(device, type);
                // Each call goes through Run, so the commands on a device execute one at a time
                // and in the listed order, and the next device is opened only after the last
                // command of the one before has been reported.
                foreach (var (call, command) in commands) Run(() => call(h.Command_Interface), command);
            }

            // The queue still holds every parameter from all the families, in order. This take
            // skips up to C7374's LED read, and the C7483 take after it continues from that point,
            // so the two asserts must stay in this order.
            Assert.Equal(c7374Leds.GetBytes(), Next<C7374_LED_Config>().GetBytes());
            // The device holds the second parse of the config, bytes 0 to 59, not the 60 zeros of
            // the first.
            Assert.Equal(Enumerable.Range(0, 60).Select(i => (byte)i), c7374[SimulatedDecoder32.LEDConfig, 0]);
            // The status was read after calibration step 1, so it shows 1, while the device itself
            // ends at 2 after step 2.
            Assert.Equal(1, Next<C7483_DeviceState>().Status);
            Assert.Equal(2, c7483.CalibrationState);
            Assert.Equal(new byte[] { 10, 20, 30 }, c7483[SimulatedDecoder32.LEDConfig, 0]);
            Assert.Empty(failed);
        }

        /// <summary>
        /// A C7083 whose firmware answers the host's confirm of a read's frame with the next frame
        /// under the read's own reply word (0x8000 | command), not as a data frame of its own.
        /// </summary>
        private class ReplyWordFrames : SimulatedDecoder32
        {
            /// <summary>
            /// The last command word seen that was not 0x8CDF, which is the read whose data the
            /// later frames carry.
            /// </summary>
            private UInt16 read;

            public ReplyWordFrames(String serialNumber) : base(0x3201, 0x0100, serialNumber, "C7083", 24, 0, 0) { }

            protected override void OnCommandReport(byte[] report)
            {
                UInt16 command = BitConverter.ToUInt16(report, 5), nr = (UInt16)(BitConverter.ToUInt16(report, 9) + 1), count = BitConverter.ToUInt16(report, 11);
                if (command != 0x8CDF) read = command;
                // Reports other than 0x8CDF, and a 0x8CDF report for the last frame, go to the
                // normal device code.
                if (command != 0x8CDF || nr == count) { base.OnCommandReport(report); return; }
                // Frame nr carries bytes nr·52 onward of the stored block. With 80 bytes of
                // samples, frame 0 holds bytes 0–51 and frame 1 holds the remaining 28.
                byte[] payload = this[read, 0].Skip(nr * 52).Take(52).ToArray();
                // The length is 12 + payload, the 12 being "ICMD" plus four 16-bit words; for the
                // 28-byte frame it is 40. The word is 0x8000 | read instead of a data frame's.
                Command.SendInputReport(new byte[] { 0 }.Concat(Encoding.ASCII.GetBytes("ICMD")).Concat(new[] { (UInt16)(0x8000 | read), (UInt16)(12 + payload.Length), nr, count }.SelectMany(BitConverter.GetBytes)).Concat(payload).ToArray());
            }
        }

        [Fact]
        public void C7083Samples_ComeScaledWithMeanAndSigma()
        {
            var wolf = new SimulatedDecoder32(0x3201, 0x0100, "C7083-SAMPLE", "C7083", 24, 0, 0);
            // Twenty 4-byte integers, 100000 to 2000000, which the handler delivers as 1 to 20.
            wolf[SimulatedDecoder32.Samples, 0] = Enumerable.Range(1, 20).SelectMany(i => BitConverter.GetBytes(i * 100000)).ToArray();
            var h = Open(wolf, eCommandInterfaceType.C7083_Wolf);

            h.Command_Interface.GetSamples();

            var samples = Next<C7083_Samples>().Values;
            Assert.Equal(Enumerable.Range(1, 20).Select(i => (double)i), samples.Select(v => v.Value));
            // Mean and Sigma are taken over the samples up to the current one. At index 2 the
            // values are 1, 2, 3: the mean is 2, and the spread with n − 1 is √((1 + 0 + 1)/2) =
            // 1.
            Assert.Equal(2, samples[2].Mean);
            Assert.Equal(1, samples[2].Sigma);
            Assert.Equal(10.5, samples[19].Mean);
            // Over 1 to 20 the variance with n − 1 is n(n+1)/12 = 20·21/12 = 35, and the handler
            // rounds to five places.
            Assert.Equal(Math.Round(Math.Sqrt(35), 5), samples[19].Sigma);

            // The same samples from a firmware that sends the later frames under the read's reply word.
            var words = new ReplyWordFrames("C7083-WORDS1");
            // The same 80 bytes as before, which come back in two frames, the second one under the
            // reply word.
            words[SimulatedDecoder32.Samples, 0] = wolf[SimulatedDecoder32.Samples, 0];
            Open(words, eCommandInterfaceType.C7083_Wolf).Command_Interface.GetSamples();
            Assert.Equal(samples.Select(v => v.Value), Next<C7083_Samples>().Values.Select(v => v.Value));

            // A block ending in a part of a word: the whole words are still taken.
            wolf[SimulatedDecoder32.Samples, 0] = BitConverter.GetBytes(300000).Concat(new byte[] { 1, 2 }).ToArray();
            // The handler stays open while the device's stored block is replaced. The 6 bytes hold
            // one whole word, 300000, which comes back as 3.0, and the 2 trailing bytes are
            // dropped.
            h.Command_Interface.GetSamples();
            Assert.Equal(new[] { 3.0 }, Next<C7083_Samples>().Values.Select(v => v.Value));
        }

        [Fact]
        public void C7507Config_OfVersion0102_IsWrittenAndReadAsV102()
        {
            // A C7507 of version 0x0102, for which the handler must use the V102 config layout.
            var wolf = new SimulatedDecoder32(0x3203, 0x0102, "C7507-V102-1", "C7507", 24, 0, 0);
            var h = Open(wolf, eCommandInterfaceType.C7507_Wolf);
            var config = new C7507_DeviceConfig_V102();
            config.Parse(new byte[0]);
            config.SilvacInstrumentID = 0x1234;
            config.Speed_1 = 1500;
            config.DeviceName_String = "Wolf 7507";
            config.DisplayBrightness = 7;

            h.Command_Interface.SetConfig(config);
            h.Command_Interface.GetConfig();

            var read = Next<C7507_DeviceConfig_V102>();
            // The write left 214 bytes in the device's config slot.
            Assert.Equal(214, wolf[SimulatedDecoder32.Config, 0].Length);
            Assert.Equal(config.GetBytes(), read.GetBytes());
            Assert.Equal("Wolf 7507", read.DeviceName_String);
            Assert.Equal(7, read.DisplayBrightness);
        }

        [Fact]
        public void DecoderLedParameterAndLedState_SetThenGet()
        {
            // The LED config is written and read at configuration index 2, and that index comes
            // back in the read parameter.
            var h = Open(new SimulatedDecoder32(0x3206, 0x0100, "DECODER-LED1", "Decoder", 0, 0, 0), eCommandInterfaceType.WELVONIX_Decoder);
            var leds = Enumerable.Range(0, 60).Select(i => (byte)(200 - i)).ToList();

            h.Command_Interface.SetLEDConfig(new WELVONIX_Decoder_LED_Parameter(2, leds));
            h.Command_Interface.GetLEDConfig(2);
            var read = Next<WELVONIX_Decoder_LED_Parameter>();
            // Sets groups 0 and 2 as one bit mask. The set's answer is itself an LED status, so it
            // is taken before the status that the get returns.
            h.Command_Interface.SetLEDState((UInt16)(eLEDTargets.LED_Group_0 | eLEDTargets.LED_Group_2));
            var set = Next<WELVONIX_Decoder_LED_Status>();
            h.Command_Interface.GetLEDState();
            var state = Next<WELVONIX_Decoder_LED_Status>();

            Assert.Equal(2, read.ConfigurationIndex);
            Assert.Equal(leds, read.GetBytes());
            Assert.Equal(set.GetBytes(), state.GetBytes());
            Assert.True(state.isEnabled(eLEDTargets.LED_Group_2));
            Assert.False(state.isEnabled(eLEDTargets.LED_Group_1));
        }

        [Fact]
        public void TouchpadSettings_SetThenGet()
        {
            var h = Open(new SimulatedDecoder32(0x3205, 0x0100, "TOUCH-SETT01", "Touchpad", 8, 0, 0), eCommandInterfaceType.WELVONIX_Touchpad);
            var settings = new WELVONIX_Touchpad_GetAzoteq_DeviceParameter();
            // The values are set on a new parameter and must survive the write and read byte for
            // byte.
            settings.Settings.MaxReadCount = 12;
            settings.Settings.ReadLength = 200;

            Run(() => h.Command_Interface.SetSettings(settings), eSTM32Commands.ICMD_SetDeviceSettings);
            h.Command_Interface.GetSettings();

            var read = Next<WELVONIX_Touchpad_GetAzoteq_DeviceParameter>();
            Assert.Equal(settings.GetBytes(), read.GetBytes());
            Assert.Equal(200, read.Settings.ReadLength);
        }

        /// <summary>
        /// An optical switch that loses the first command report, or answers it as if it were GetConfig.
        /// </summary>
        private class FirstReportFault : SimulatedOpticalSwitch
        {
            private readonly bool lose;
            /// <summary>
            /// Counted with Interlocked because reports arrive on the device's side, not the test's
            /// thread.
            /// </summary>
            public int Reports;

            public FirstReportFault(String serialNumber, bool lose) : base(serialNumber)
            {
                this.lose = lose;
                CalibrationState = 1;
            }

            protected override void OnCommandReport(byte[] report)
            {
                // Only the first report is affected: it is dropped, or byte 5, where the command
                // word starts, is overwritten so that the answer comes back as GetDeviceConfig's.
                if (Interlocked.Increment(ref Reports) == 1)
                {
                    if (lose) return;
                    report[5] = (byte)eSTM32Commands.ICMD_GetDeviceConfig;
                }
                base.OnCommandReport(report);
            }
        }

        [Fact]
        public void Request_AnsweredForAnotherCommandOrNotAtAll_IsSentAgain()
        {
            foreach (bool lose in new[] { false, true })
            {
                var sw = new FirstReportFault(lose ? "OS-LOST-0001" : "OS-WRONG-001", lose);
                var h = Open(sw, eCommandInterfaceType.WELVONIX_OptSwitch);
                var watch = Stopwatch.StartNew();

                // Run waits until GetStatus itself has executed, which happens only after the
                // handler has sent the request again.
                Run(h.Command_Interface.GetStatus, eSTM32Commands.ICMD_GetDeviceState);

                Assert.Equal(1, Next<WELVONIX_OptSwitch_DeviceState>().Status);
                // Two reports mean exactly one resend in both cases.
                Assert.Equal(2, sw.Reports);
                // When the report is lost, the resend comes after at least 190 ms, not at once.
                if (lose) Assert.InRange(watch.ElapsedMilliseconds, 190, 5000);
            }

            // An upload whose command is lost goes out again ahead of its data frames.
            var up = new FirstReportFault("OS-LOST-0002", true);
            var hu = Open(up, eCommandInterfaceType.WELVONIX_OptSwitch);
            var sent = new AutoResetEvent(false);
            hu.OnTargetConfigTransmitDone += s => sent.Set();
            byte[] sounds = Enumerable.Range(0, 100).Select(i => (byte)(i * 3)).ToArray();
            hu.Sounds = new SoundMapping(sounds.Length);
            hu.Sounds.ParseData(sounds.ToList());
            hu.Configuration_Interface.SetSounds();
            Assert.True(sent.WaitOne(Timeout));
            // Slot 4 of the ConfParameter data holds what arrived, so all 100 bytes reached the
            // device after the lost command was sent again.
            Assert.Equal(sounds, up[SimulatedDecoder32.ConfParameter, 4]);

            // A request the device never answers (another PID's) does not hold back the one behind it.
            var hn = Open(new SimulatedOpticalSwitch("OS-NEVER-001"), eCommandInterfaceType.WELVONIX_OptSwitch);
            // Asks as if for another PID; the device never answers this, and the GetStatus behind
            // it must still execute within Timeout.
            hn.Bootloader_Interface.GetTargetInfo(0x3205);
            Run(hn.Command_Interface.GetStatus, eSTM32Commands.ICMD_GetDeviceState);
        }

        /// <summary>
        /// An optical switch whose firmware refuses calibration step 1: it answers 0x4000 | command.
        /// </summary>
        private class RefusingSwitch : SimulatedOpticalSwitch
        {
            public int Reports;

            public RefusingSwitch(String serialNumber) : base(serialNumber) { CalibrationState = 2; }

            protected override void OnCommandReport(byte[] report)
            {
                Interlocked.Increment(ref Reports);
                // Every other command goes to the normal device code.
                if (report[5] != (byte)eSTM32Commands.ICMD_SetCalibration_1) base.OnCommandReport(report);
                else
                {
                    // Sets bit 0x40 of byte 6, the high byte of the command word, which makes the
                    // word 0x4000 | command, and echoes the report back.
                    report[6] |= 0x40;
                    Command.SendInputReport(report);
                }
            }
        }

        [Fact]
        public void Request_RefusedByTheDevice_FailsOnce_AndTheCommandBehindItRuns()
        {
            var sw = new RefusingSwitch("OS-REFUSE-01");
            var h = Open(sw, eCommandInterfaceType.WELVONIX_OptSwitch);

            h.Command_Interface.SetCalibration_1();
            h.Command_Interface.GetStatus();

            // The refused step changes nothing, so the status still shows 2.
            Assert.Equal(2, Next<WELVONIX_OptSwitch_DeviceState>().Status);
            Assert.Equal(eSTM32Commands.ICMD_SetCalibration_1, Next(failed, c => true, "refusal"));
            // Two reports, the refused one and GetStatus, show that the refused request was not
            // sent again. The empty queue afterwards shows it failed only once.
            Assert.Equal(2, sw.Reports);
            Assert.Empty(failed);
        }

        /// <summary>
        /// An optical switch that answers each command report 100 ms late.
        /// </summary>
        private class SlowSwitch : SimulatedOpticalSwitch
        {
            public SlowSwitch(String serialNumber) : base(serialNumber) { CalibrationState = 1; }

            protected override void OnCommandReport(byte[] report)
            {
                // The answer is sent on a thread-pool task 100 ms later, after GetStatus has
                // returned.
                System.Threading.Tasks.Task.Delay(100).ContinueWith(t => base.OnCommandReport(report));
            }
        }

        [Fact]
        public void Reply_ArrivingWhileIsBusyIsPolled_IsStillTaken()
        {
            var h = Open(new SlowSwitch("OS-SLOW-0001"), eCommandInterfaceType.WELVONIX_OptSwitch);
            h.Command_Interface.GetStatus();
            while (h.isBusy) Thread.Sleep(1);

            Assert.Equal(1, Next<WELVONIX_OptSwitch_DeviceState>().Status);
        }
    }
}
