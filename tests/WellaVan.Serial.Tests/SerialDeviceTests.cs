/*
 * Tests the RS232 device layer against simulated devices on pseudo-terminals. It covers the
 * framing done by WelvonixSerialDevice and the handlers for the KT18600 touch controller, the
 * Peltebex tester rig, the Peltebex rotary knob and the WinIoT UART tester. Port builds a serial
 * device for a simulator with a chosen minimum frame size and STX/ETX mode. Each handler test
 * turns the handler's events into short strings or values and queues them into a Line. It then
 * takes whole sequences in order and compares them.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using Stubs.Serial;
using WellaVan.Descriptor;
using WellaVan.Device.Communication;
using WellaVan.Device.Communication.DeviceEventArgs;
using WellaVan.Device.RS232.C5580_Peltebex;
using WellaVan.Device.RS232.C5580_Peltebex_Tester;
using WellaVan.Device.RS232.C5580_Peltebex_Tester.CMD;
using WellaVan.Device.RS232.KT18600_Medical_Touchcontroller;
using WellaVan.Device.RS232.WinIoT_Tester;
using WellaVan.Device.RS232.WinIoT_Tester.CMD;
using WellaVan.Interface.RS232;
using Xunit;
using TC = WellaVan.Device.RS232.KT18600_Medical_Touchcontroller.eMedicalTouchControlCommands;

namespace WellaVan.Serial.Tests
{
    /// <summary>What a handler reports, taken in order with a timeout.</summary>
    class Line<T> : BlockingCollection<T>
    {
        /// <summary>
        /// This waits up to five seconds for the next item. On timeout it fails the test with the
        /// item type's name.
        /// </summary>
        public T Next()
        {
            Assert.True(TryTake(out T item, 5000), "timed out waiting for " + typeof(T).Name);
            return item;
        }

        /// <summary>
        /// This takes count items one after another, each with its own five second wait.
        /// </summary>
        public T[] Next(int count) => Enumerable.Range(0, count).Select(i => Next()).ToArray();
    }

    /// <summary>
    /// Events a handler raises while it takes a received frame, handed on only once it is done with
    /// that frame (this device subscriber runs after the handler's own).
    /// </summary>
    class Settled : Line<object>
    {
        /// <summary>
        /// These are the events that were raised but not yet handed on.
        /// </summary>
        readonly ConcurrentQueue<object> raised = new ConcurrentQueue<object>();

        public Settled(WelvonixSerialDevice dev)
        {
            // Everything raised so far is moved into the collection in the order it was raised.
            dev.OnDataReceived += (s, e) => { while (raised.TryDequeue(out object o)) Add(o); };
        }

        public void Raise(object o) => raised.Enqueue(o);
    }

    public class SerialDeviceTests
    {
        internal static WelvonixSerialDevice Port(PtyDevice device, uint frame, bool stx)
        {
            // Handlers' tasks and the port's DataReceived calls take pool threads; on a two-core
            // machine the pool grows too slowly for them, and for the reply timers, before the
            // first reply comes.
            ThreadPool.SetMinThreads(16, 16);
            // Only the minimum frame size and the STX/ETX flag change between tests. The line is
            // always 115200 baud, 8N1, with a maximum input frame size of 64.
            return new WelvonixSerialDevice(new WelvonixSerialDeviceDescriptor
            {
                Port = device.PortName, BaudRate = 115200, Parity = Parity.None, DataBits = 8, StopBits = StopBits.One,
                MinInputFrameSize = frame, MaxInputFrameSize = 64, UseSTX_ETX_Byte = stx,
            });
        }

        [Fact]
        public void SerialDevice_RaisesOneEventPerStxEtxFrameAndPerFixedSizeChunk()
        {
            var frames = new Line<byte[]>();
            // The device must join the two pieces of each split reply into a single STX/ETX frame
            // event.
            using (var rig = new PeltebexTester { Split = 5 })
            {
                var dev = Port(rig, 5, true);
                dev.OnDataReceived += (s, e) => frames.Add(e.Data);
                dev.Connect();
                var pwm = new CMD_Calib_SetPushPWMValue(3); // reply 02 BA 6A 03 00 CRC 03, split after 5 bytes
                var turn = new CMD_Test_SetRotationAngle(-5);
                // Both commands go out before either reply is taken, and each reply still arrives
                // as its own frame, in send order.
                pwm.Send(dev);
                turn.Send(dev);
                Assert.Equal(eCommunicationErrors.None, pwm.ValidateResponse(frames.Next()));
                Assert.Equal(eCommunicationErrors.None, turn.ValidateResponse(frames.Next()));
                dev.Disconnect();
            }
            using (var iot = new WinIoTTester())
            {
                // Without STX/ETX, a minimum frame size of 64 makes each 64-byte reply a single
                // event.
                var dev = Port(iot, 64, false);
                dev.OnDataReceived += (s, e) => frames.Add(e.Data);
                dev.Connect();
                new CMD_IoT_RS232_Connect().Send(dev);
                new CMD_IoT_RS232_GetStatus().Send(dev);
                Assert.Equal(new byte[] { 0xBA, 0x71 }, frames.Next().Take(2));
                byte[] status = frames.Next();
                Assert.Equal(64, status.Length);
                Assert.Equal(new byte[] { 0xBA, 0x72, 4, 1 }, status.Take(4));
                // The two commands give exactly two chunks and nothing more.
                Assert.Empty(frames);
                dev.Disconnect();
            }
        }

        /// <summary>
        /// Builds the touch handler on a port with a one-byte minimum frame. Calibration point
        /// events go through Settled, so they come out only after the frame that raised them has
        /// been fully handled.
        /// </summary>
        static MedicalTouchControl_CommunicationHandler Connect(Kt18600TouchController kt, out WelvonixSerialDevice dev, out Settled seen)
        {
            dev = Port(kt, 1, false);
            var h = new MedicalTouchControl_CommunicationHandler(dev);
            var settled = seen = new Settled(dev);
            h.OnCalibrationPointSet += (s, c) => settled.Raise(c);
            return h;
        }

        [Fact]
        public void Kt18600_IdentifiesReadsTouchSetsCalibrationPoints_ReadsBackTheWrittenSet_AndConnectsAgain()
        {
            using var kt = new Kt18600TouchController();
            var h = Connect(kt, out _, out Settled seen);
            // Only the CONNECTED and DEVICE_IDENTIFIED states are recorded, because other state
            // changes would break the expected sequence.
            h.OnDeviceStateChangedEvent += (s, e) => { if (e == eDeviceStates.CONNECTED || e == eDeviceStates.DEVICE_IDENTIFIED) seen.Raise(e); };
            h.OnTouchDetected += (s, t) => seen.Raise(t);
            h.OnTouchPositionChanged += (s, p) => seen.Raise(p);

            h.Connect();
            h.ReadDeviceParameter();
            Assert.Equal(new object[] { eDeviceStates.CONNECTED, eDeviceStates.DEVICE_IDENTIFIED }, seen.Next(2));
            // Before any calibration set is written, the simulator reports nine zeros as its
            // serial.
            Assert.Equal("000000000", h.GetTouchControlInfo().Serial);
            kt.X = 120; kt.Y = 45;
            // A nonzero position is reported first as a touch (true) and then as the position.
            // With both coordinates at zero, only the touch event false follows.
            h.ReadTouchPosition();
            Assert.Equal(true, seen.Next());
            Assert.Equal(new Point(120, 45), seen.Next());
            kt.X = kt.Y = 0;
            h.ReadTouchPosition();
            Assert.Equal(false, seen.Next());

            h.StartCalibration();
            Assert.Equal(TC.StartCalibration, seen.Next());
            // Each step first moves the simulated finger, so the point stored is that position,
            // and the three pairs come back in order below.
            foreach (var (x, y, set, cmd) in new (byte, byte, Func<bool>, TC)[] {
                (10, 12, h.SetCalibrationTop, TC.SetCalibrationMinMin),
                (128, 130, h.SetCalibrationMiddle, TC.SetCalibrationMidMid),
                (240, 250, h.SetCalibrationBottom, TC.SetCalibrationMaxMax) })
            {
                kt.X = x; kt.Y = y;
                set();
                Assert.Equal(cmd, seen.Next());
            }
            h.WriteCalibrationSet("KT1860042");
            Assert.Equal(TC.WriteCalibrtionSet, seen.Next());

            h.ReadDeviceSignature();
            Assert.Equal(eDeviceStates.DEVICE_IDENTIFIED, seen.Next());
            var info = h.GetTouchControlInfo();
            // The signature read returns the written serial, today's date as year-month-day, and
            // firmware 0.00.
            Assert.Equal(("KT1860042", DateTime.Now.ToString("yyyy-MM-dd"), "0.00"), (info.Serial, info.CalibrationTimeStamp, info.FirmwareVersion));
            h.ReadDeviceParameter();
            Assert.Equal(eDeviceStates.DEVICE_IDENTIFIED, seen.Next());
            info = h.GetTouchControlInfo();
            Assert.Equal(new byte[] { 10, 12, 128, 130, 240, 250 }, new[] { info.CalibrationPoint_Top_X, info.CalibrationPoint_Top_Y,
                info.CalibrationPoint_Middle_X, info.CalibrationPoint_Middle_Y, info.CalibrationPoint_Bottom_X, info.CalibrationPoint_Bottom_Y });
            Assert.Equal("KT1860042", info.Serial);
            h.Disconnect();

            // Connecting again after Disconnect must raise CONNECTED once more.
            var again = new Line<object>();
            h.OnDeviceStateChangedEvent += (s, e) => { if (e == eDeviceStates.CONNECTED) again.Add(e); };
            h.Connect();
            Assert.Equal(eDeviceStates.CONNECTED, again.Next());
            h.Disconnect();

            // On a port that cuts 4-byte chunks, the identify and touch replies come in one chunk.
            var h4 = new MedicalTouchControl_CommunicationHandler(Port(kt, 4, false));
            var both = new Line<object>();
            h4.OnDeviceStateChangedEvent += (s, e) => { if (e == eDeviceStates.CONNECTED) both.Add(e); };
            h4.OnTouchPositionChanged += (s, p) => both.Add(p);
            h4.Connect();
            h4.ReadTouchPosition();
            // The touch reply gives 240, 250, the coordinates still set from the last calibration
            // step.
            Assert.Equal(new object[] { eDeviceStates.CONNECTED, new Point(240, 250) }, both.Next(2));
            h4.Disconnect();
        }

        [Fact]
        public void Kt18600_RefusedWrite_RaisesNoCalibrationEvent()
        {
            using var kt = new Kt18600TouchController();
            var h = Connect(kt, out WelvonixSerialDevice dev, out Settled seen);
            var bytes = new Line<byte>();
            // With a one-byte minimum frame each received byte is its own event, so this line sees
            // the reply byte by byte.
            dev.OnDataReceived += (s, e) => bytes.Add(e.Data[0]);
            h.Connect();
            // This skips the two bytes that Connect brings in.
            bytes.Next(); bytes.Next();
            h.WriteCalibrationSet("KT1860042"); // calibration not started
            // The refused write is answered with four bytes and raises no calibration event, since
            // the next event seen is the one for StartCalibration.
            Assert.Equal(new byte[] { 0x02, 0x57, 0x15, 0x03 }, new[] { bytes.Next(), bytes.Next(), bytes.Next(), bytes.Next() });
            h.StartCalibration();
            Assert.Equal(TC.StartCalibration, seen.Next());
            h.WriteCalibrationSet("KT1860043");
            Assert.Equal(TC.WriteCalibrtionSet, seen.Next());
            h.Disconnect();
        }

        /// <summary>
        /// Builds the rig handler on a port with STX/ETX frames of at least five bytes. Acks,
        /// errors, angles and push positions are recorded as strings, with commands in hex.
        /// </summary>
        static PeltebexTester_CommunicationHandler Connect(PeltebexTester rig, out Line<object> seen)
        {
            var h = new PeltebexTester_CommunicationHandler(Port(rig, 5, true));
            var line = seen = new Line<object>();
            h.OnMessageReceivedEvent += (s, e) => line.Add("ack " + e.Command.ToString("X2"));
            h.OnMessageErrorEvent += (s, error, e) => line.Add(error + " " + e.Command.ToString("X2"));
            h.OnRotationAngleSet += (s, a) => line.Add("angle " + a);
            h.OnPushPositionSet += (s, p) => line.Add("push " + p);
            return h;
        }

        [Fact]
        public void Tester_SetsRotationAndPushPositions_TestAngles_RunsConfiguredTestCycles_AndAgainAfterReconnect()
        {
            using var rig = new PeltebexTester();
            using var h = Connect(rig, out Line<object> seen);
            h.SetPosition(-20);
            h.SetTouchPosition(ePeltebexTesterPush.Up);
            h.SetParameterMinPosition(-30);
            h.SetParameterMidPosition(5);
            h.SetParameterMaxPosition(40);
            h.SetMinPosition();
            h.SetMidPosition();
            // SetMinPosition moves to the stored minimum of -30 and reports it as an angle.
            // SetMidPosition is acknowledged without an angle event, yet the rig stands at the
            // stored middle of 5.
            Assert.Equal(new[] { "ack AA", "angle -20", "ack AB", "push Up", "ack 9D", "ack 9E", "ack 9F", "ack AD", "angle -30", "ack AE" }, seen.Next(10));
            Assert.Equal(5, rig.Angle);
            // A one-byte frame (02 00 03) is no push-position reply.
            Assert.Equal(eCommunicationErrors.InvalidFrame, new CMD_Test_SetPushPosition(ePeltebexTesterPush.Up).ValidateResponse(new byte[] { 0x00 }));
            h.SetMaxPosition();
            Assert.Equal(new[] { "ack AF", "angle 40" }, seen.Next(2));

            h.SetParameterTestCycleParam(1, 15, ePeltebexTesterPush.Up, 1500);
            h.SetParameterTestCylceCount(4);
            h.StartTestCycles();
            Assert.Equal(new[] { "ack 92", "ack 91", "ack A0" }, seen.Next(3));
            Assert.True(rig.Running);
            // The cycle parameters are stored under command 92 with sub-key 01, and 1500 is sent
            // big-endian as 05 DC.
            Assert.Equal(new byte[] { 1, 15, (byte)ePeltebexTesterPush.Up, 0x05, 0xDC }, rig.Values[0x9201]);
            Assert.Equal(new byte[] { 4 }, rig.Values[0x91]);
            h.StopTestCycles();
            Assert.Equal("ack A1", seen.Next());
            Assert.False(rig.Running);
            // After reconnecting, the handler must send and confirm commands again.
            h.Disconnect();
            h.Connect();
            h.SetPosition(7);
            Assert.Equal(new[] { "ack AA", "angle 7" }, seen.Next(2));
        }

        [Fact]
        public void Tester_CalibrationValuesAreWrittenAndSaved_AndAnAngleBeyondTheLimitIsReportedAsNak()
        {
            using var rig = new PeltebexTester();
            using var h = Connect(rig, out Line<object> seen);
            h.CalibrationSetRotationAnglePWMValue(1500);
            h.CalibrationSetRotationMinPWMValue(1000);
            h.CalibrationSetRotationMaxPWMValue(2000);
            h.CalibrationSetRotationMinAngle(-60);
            h.CalibrationSetRotationMaxAngle(60);
            h.CalibrationSetPushMinPositionPWMValue(20);
            h.CalibrationSetPushMidPositionPWMValue(3); // reply value 03 00
            h.CalibrationSetPushMaxPositionPWMValue(200);
            h.CalibrationSetPushPositonPWMValue(50);
            h.CalibrationWriteCalibrationSettings();
            // Each push PWM value is followed by its push position: minimum gives Down, middle
            // gives Middle and maximum gives Up. The plain push PWM value and the rotation values
            // raise no such event.
            Assert.Equal(new[] { "ack 60", "ack 61", "ack 62", "ack 63", "ack 64", "ack 6B", "push Down", "ack 6C", "push Middle",
                "ack 6D", "push Up", "ack 6A", "ack 6F" }, seen.Next(13));
            // Every value command is saved, but 6F, the command that writes the settings, is not.
            Assert.Equal(new[] { 0x60, 0x61, 0x62, 0x63, 0x64, 0x6A, 0x6B, 0x6C, 0x6D }, rig.Saved.Keys.OrderBy(k => k));
            // 1000 is saved big-endian as 03 E8, and -60 as its two's complement byte.
            Assert.Equal(new byte[] { 0x03, 0xE8 }, rig.Saved[0x61]);
            Assert.Equal(new byte[] { unchecked((byte)-60) }, rig.Saved[0x63]);
            Assert.Equal(new byte[] { 200 }, rig.Saved[0x6D]);

            // 61 is one past the calibrated maximum of 60, so the rig refuses it and the handler
            // reports CommandNAK for AA. The rig stays at angle 0.
            h.SetPosition(61);
            Assert.Equal("CommandNAK AA", seen.Next());
            Assert.Equal(0, rig.Angle);
            h.SetPosition(60);
            Assert.Equal(new[] { "ack AA", "angle 60" }, seen.Next(2));
        }

        [Fact]
        public void Tester_LateRepliesConfirmTheirOwnCommands()
        {
            // Each reply comes 150 ms late, after the next command has already gone out, yet every
            // ack must still match its own angle.
            using var rig = new PeltebexTester { Latency = 150 };
            using var h = Connect(rig, out Line<object> seen);
            h.SetPosition(10);
            h.SetPosition(20);
            h.SetPosition(30);
            Assert.Equal(new[] { "ack AA", "angle 10", "ack AA", "angle 20", "ack AA", "angle 30" }, seen.Next(6));
        }

        /// <summary>
        /// Records knob events as strings: completed commands with their hex code, the button
        /// state, the position, and the combined update's position and button.
        /// </summary>
        static Line<object> Watch(PeltebexRotaryKnob_CommunicationHandler h)
        {
            var seen = new Line<object>();
            h.OnAsyncActionCompletedEvent += (s, e) => seen.Add("done " + e.Command.ToString("X2"));
            h.OnButtonStateChanged += (s, b) => seen.Add("button " + b);
            h.OnPositionChanged += (s, a) => seen.Add("position " + a);
            h.OnRotaryKnobUpdate += (s, a, b, e) => seen.Add("update " + a + " " + b);
            return seen;
        }

        [Fact]
        public void RotaryKnob_ZeroPosition_RequestData_AutoDataOnAndOff()
        {
            // The knob starts at raw angle 1000, which SetZeroPosition makes position 0.
            using var knob = new PeltebexRotaryKnob { Angle = 1000 };
            var dev = Port(knob, 1, false);
            using var h = new PeltebexRotaryKnob_CommunicationHandler(dev);
            var seen = Watch(h);
            h.SetZeroPosition();
            Assert.Equal("done 92", seen.Next());
            // Raw 1090 then reads as position 1090 - 1000 = 90.
            knob.Angle = 1090;
            knob.Button = true;
            h.RequestData();
            Assert.Equal(new[] { "done 91", "button True", "position 90", "update 90 True" }, seen.Next(4));

            h.AutoDataOn();
            // With automatic data on, a data frame comes before the command's completion. After
            // that, every change is sent without a request.
            Assert.Equal(new[] { "button True", "position 90", "update 90 True", "done 93" }, seen.Next(4));
            knob.Angle = 955;
            // 955 - 1000 gives position -45.
            Assert.Equal(new[] { "button True", "position -45", "update -45 True" }, seen.Next(3));
            knob.Button = false;
            Assert.Equal(new[] { "button False", "position -45", "update -45 False" }, seen.Next(3));

            h.AutoDataOff();
            Assert.Equal("done 94", seen.Next());
            knob.Angle = 1000;
            h.RequestData();
            Assert.Equal(new[] { "done 91", "button False", "position 0", "update 0 False" }, seen.Next(4));
            // With automatic data off, nothing more arrives unrequested within 200 ms.
            Assert.False(seen.TryTake(out _, 200));

            // Frame bytes read four at a time: each frame is taken once its sixth byte is in.
            h.OnNewDataReceived(dev, new DataEventArgs(new byte[] { 0x96, 0, 0, 0 }));
            h.OnNewDataReceived(dev, new DataEventArgs(new byte[] { 7, 1, 0x96, 0 }));
            h.OnNewDataReceived(dev, new DataEventArgs(new byte[] { 0, 0, 9, 0 }));
            Assert.Equal(new[] { "button True", "position 7", "update 7 True", "button False", "position 9", "update 9 False" }, seen.Next(6));

            // SetZeroPosition queued while the writer sends RequestData goes out at once, and
            // RequestData's frame leaves it waiting for its own echo.
            h.OnMessageSendEvent += (s, e) => { seen.Add("send " + e.Command.ToString("X2")); if (e.Command == 0x91) h.SetZeroPosition(); };
            h.RequestData();
            // 92 goes out right after 91, before 91's echo. Each command then completes on its own
            // echo in order, with 91 bringing its data.
            Assert.Equal(new[] { "send 91", "send 92", "done 91", "button False", "position 0", "update 0 False", "done 92" }, seen.Next(7));
        }

        [Fact]
        public void RotaryKnob_CommandNotEchoedInTime_IsSentAgain_AndTheLateEchoIsDropped()
        {
            // An echo latency of 250 ms is longer than the handler waits, so it sends the command
            // again.
            using var knob = new PeltebexRotaryKnob { Latency = 250 };
            using var h = new PeltebexRotaryKnob_CommunicationHandler(Port(knob, 1, false));
            var seen = Watch(h);
            h.OnMessageReceivedEvent += (s, e) => seen.Add("echo " + e.Command.ToString("X2"));
            h.SetZeroPosition();
            // The first echo completes the command. The second echo, from the resend, is reported
            // as an echo but completes nothing.
            Assert.Equal(new[] { "echo 92", "done 92", "echo 92" }, seen.Next(3));
            // At 20 ms latency RequestData is echoed only once.
            knob.Latency = 20;
            h.RequestData();
            Assert.Equal(new[] { "echo 91", "done 91", "button False", "position 0", "update 0 False" }, seen.Next(5));

            // Also after a reconnect.
            knob.Latency = 250;
            h.Disconnect();
            h.Connect();
            h.SetZeroPosition();
            Assert.Equal(new[] { "echo 92", "done 92", "echo 92" }, seen.Next(3));
        }

        /// <summary>
        /// Opens a handler on a port with 64-byte frames. State changes are recorded as the
        /// handler's TargetStatus, and each received chunk as ack or nak depending on whether its
        /// first byte is 0xBA.
        /// </summary>
        static (WinIoT_Uart_Tester_CommunicationHandler, Line<object>) Session(WinIoTTester iot, Action<WinIoT_Uart_Tester_CommunicationHandler> queued = null)
        {
            var dev = Port(iot, 64, false);
            var h = new WinIoT_Uart_Tester_CommunicationHandler(dev);
            var seen = new Line<object>();
            h.OnDeviceStateChangedEvent += (s, e) => seen.Add(h.TargetStatus);
            dev.OnDataReceived += (s, e) => seen.Add(e.Data[0] == 0xBA ? "ack" : "nak");
            queued?.Invoke(h);
            h.Connect();
            return (h, seen);
        }

        [Fact]
        public void WinIoT_RunsTestStepsSentBackToBack_BesideAnotherTester_KeepsInfoBlock_AndALaterSessionReadsTheStatus()
        {
            using var iot = new WinIoTTester();
            using var other = new WinIoTTester();
            // A second simulated tester runs its own open session alongside the one under test.
            var (beside, _) = Session(other);
            // Queued before the port opens, all sent once it is open.
            var (h, seen) = Session(iot, q => { q.StartTest(); q.SetDeviceInfoBlock("SN 4711 HW 2"); q.GetStatus(); });
            // There are three acks for the three queued commands, then the status read by
            // GetStatus.
            Assert.Equal(new object[] { "ack", "ack", "ack", eWinIoT_UART_TargetStatus.Init_Done }, seen.Next(4));
            Assert.Equal("SN 4711 HW 2", Encoding.ASCII.GetString(iot.InfoBlock));
            // A block longer than one frame's 61 bytes is refused to the caller; the sender goes on.
            Assert.Throws<ArgumentOutOfRangeException>(() => h.SetDeviceInfoBlock(new string('x', 62)));
            foreach (var (step, status) in new (Action, eWinIoT_UART_TargetStatus)[] {
                (h.SetNextTestStep, (eWinIoT_UART_TargetStatus)2),
                (h.SetTestDone, eWinIoT_UART_TargetStatus.Test_Passed),
                (h.SetTestFailed, eWinIoT_UART_TargetStatus.Test_Failed) })
            {
                step();
                h.GetStatus();
                // Each step is acknowledged and the status read then shows its result: 2 after the
                // next step, then Test_Passed, then Test_Failed.
                Assert.Equal(new object[] { "ack", "ack", status }, seen.Next(3));
            }
            h.Disconnect();
            beside.Disconnect();

            // The simulator keeps its state between sessions, so a new handler reads Test_Failed.
            var (h2, seen2) = Session(iot);
            h2.GetStatus();
            Assert.Equal(new object[] { "ack", eWinIoT_UART_TargetStatus.Test_Failed }, seen2.Next(2));
            h2.Disconnect();
        }

        [Fact]
        public void WinIoT_RefusedStatusReply_LeavesTheStatus_AndAnAbortedTestRefusesItUntilTheNextStart()
        {
            using var iot = new WinIoTTester();
            var (h, seen) = Session(iot);
            h.ResetTest(); // refused, like the status read after it: no test started
            // Connect's state change comes first with Init_Done, then the nak for the refused
            // reset.
            Assert.Equal(new object[] { eWinIoT_UART_TargetStatus.Init_Done, "nak" }, seen.Next(2));
            h.GetStatus();
            Assert.Equal("nak", seen.Next());
            h.StartTest();
            Assert.Equal("ack", seen.Next());
            h.SetNextTestStep();
            Assert.Equal("ack", seen.Next());
            h.GetStatus();
            Assert.Equal(new object[] { "ack", (eWinIoT_UART_TargetStatus)2 }, seen.Next(2));
            h.AbortTest();
            h.GetStatus(); // refused: the test is aborted
            Assert.Equal(new object[] { "ack", "nak" }, seen.Next(2));
            h.StartTest();
            h.GetStatus();
            // A new StartTest clears the abort, so the status read is accepted again and shows
            // Init_Done.
            Assert.Equal(new object[] { "ack", "ack", eWinIoT_UART_TargetStatus.Init_Done }, seen.Next(3));
            h.Disconnect();
        }
    }
}
