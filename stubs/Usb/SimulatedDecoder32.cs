// Stand-in for the firmware of a Decoder32 device (STM32/APM32, VID 0x2225) on the SimulatedUsbBus: its
// command interface (usage page 0xFFFF, 65-byte reports) answers the BOOT, CONF and ICMD frames that
// IxvoLia's WelvonixDecoder32CommunicationHandler sends, from the device's own state: what a Set writes,
// the matching Get returns; samples, device state, calibration state and chip info are set by the caller.
// The families (optical switch, C7083/C7507 Wolf, C7374, C7483, Touchpad, Decoder) differ in PID, version
// and the sizes of the blocks their Set commands carry.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WellaVan.Simulation.Usb
{
    public class SimulatedDecoder32 : SimulatedUsbDevice
    {
        /// <summary>
        /// Keys of the stored blocks: the ICMD Get commands (the Set command is one more) and CONF
        /// GetParameter, whose index is the target (0 device settings, 3 keymap, 4 sounds).
        /// </summary>
        public const UInt16 Settings = 0x01, Config = 0x03, Samples = 0x05, LEDConfig = 0x0C, State = 0x0E, LEDState = 0x0F, ConfParameter = 0x0C01;

        private const int FramePayload = 52;
        private static readonly byte[] BootloaderKey = { 0xCA, 0x11, 0x10, 0xAD, 0xDE, 0xAD, 0xC0, 0xDE };

        private readonly object firmwareLock = new object();
        private readonly Dictionary<int, int> setSizes = new Dictionary<int, int>();
        private readonly Dictionary<int, byte[]> values = new Dictionary<int, byte[]>();
        private List<byte[]> readFrames = new List<byte[]>();
        private byte[] afterLastFrame;
        private int uploadKey = -1;
        private List<byte> upload = new List<byte>();

        /// <summary>
        /// settingsSize, configSize and ledConfigSize are the bytes a SetSettings, SetConfig or
        /// SetLEDConfig of this family carries after its 12-byte header; 0 means the block follows in
        /// data frames instead (with SetLEDConfig's index at 12). Without interfaces the device has
        /// one, the command interface.
        /// </summary>
        public SimulatedDecoder32(UInt16 pid, UInt16 version, String serialNumber, String product, int settingsSize, int configSize, int ledConfigSize, params SimulatedHidInterface[] interfaces)
            : base(0x2225, pid, serialNumber, "WELVONIX", product, interfaces.Length > 0 ? interfaces : new[] { new SimulatedHidInterface(0, 0xFFFF, 1, 65, 65, 0) })
        {
            VersionNumber = version;
            setSizes[Settings] = settingsSize;
            setSizes[Config] = configSize;
            setSizes[LEDConfig] = ledConfigSize;
            setSizes[LEDState] = 2;
            FactoryDefaults();
        }

        public SimulatedHidInterface Command { get { return Interfaces.First(hid => hid.Capabilities.UsagePage == 0xFFFF); } }

        /// <summary>
        /// Chip info for BOOT GetTargetInfo: the ID register (low 12 bits the chip, 0x448 STM32F072),
        /// the flash size in bytes and the three UID words.
        /// </summary>
        const UInt32 ChipId = 0x10006448;
        public UInt32 FlashSize { get; set; } = 0x20000;
        public UInt32[] Uid { get; set; } = new UInt32[3];

        /// <summary>
        /// Build date ("Mmm dd yyyy") and time ("hh:mm:ss") of the firmware, reported in the device
        /// settings with the serial number and the version.
        /// </summary>
        public String FirmwareDate { get; set; } = "Jan 15 2024";
        const String FirmwareTime = "12:00:00";

        /// <summary>
        /// The block a Get command (see the keys above) answers for this index; the Set writes it.
        /// </summary>
        public byte[] this[UInt16 command, UInt16 index]
        {
            get { lock (firmwareLock) return values.TryGetValue(Key(command, index), out byte[] v) ? (byte[])v.Clone() : new byte[0]; }
            set { lock (firmwareLock) values[Key(command, index)] = (byte[])value.Clone(); }
        }

        /// <summary>
        /// The first two bytes of the device state (0 none, 1 step 1 done, 2 calibrated), which
        /// SetCalibration_1/_2 set.
        /// </summary>
        public UInt16 CalibrationState
        {
            get { byte[] state = this[State, 0]; return state.Length < 2 ? (UInt16)0 : BitConverter.ToUInt16(state, 0); }
            set
            {
                byte[] state = this[State, 0];
                if (state.Length < 2) state = new byte[2];
                BitConverter.GetBytes(value).CopyTo(state, 0);
                this[State, 0] = state;
            }
        }

        protected internal override void OnOutputReport(SimulatedHidInterface hid, byte[] report)
        {
            if (hid == Command) OnCommandReport(report);
        }

        /// <summary>
        /// Receives each output report written to the command interface and queues the answers on it.
        /// </summary>
        protected virtual void OnCommandReport(byte[] report)
        {
            foreach (byte[] reply in Answer(report.Skip(1).ToArray())) Command.SendInputReport(reply);
        }

        private static int Key(int command, int index)
        {
            return (command << 16) | index;
        }

        private void FactoryDefaults()
        {
            values.Clear();
            foreach (KeyValuePair<int, int> size in setSizes) values[Key(size.Key, 0)] = new byte[size.Value];
        }

        /// <summary>
        /// The firmware: header little-endian (tag, command, Length counted from the frame's start),
        /// FrameNr and FrameCount at 8 and 10 on ICMD and data frames, payload at 12.
        /// </summary>
        private IEnumerable<byte[]> Answer(byte[] frame)
        {
            String tag = Encoding.ASCII.GetString(frame, 0, 4);
            int command = BitConverter.ToUInt16(frame, 4), length = Math.Min((int)BitConverter.ToUInt16(frame, 6), frame.Length);
            int nr = BitConverter.ToUInt16(frame, 8), count = BitConverter.ToUInt16(frame, 10);
            lock (firmwareLock)
            {
                if (tag == "BOOT")
                {
                    if (((frame[8] << 8) | frame[9]) != PID) return new byte[0][];
                    if (command == 0xD1F0)
                        return new[] { Report(tag, 0xD1F0, new[] { ChipId, 0u, Uid[0], Uid[1], Uid[2], FlashSize, 0u, 0u }.SelectMany(BitConverter.GetBytes)) };
                    // The jump to the bootloader: the device leaves the bus.
                    if (command == 0xC0DE && frame.Skip(10).Take(8).SequenceEqual(BootloaderKey)) SimulatedUsbBus.Detach(this);
                    return new byte[0][];
                }
                if (tag != "CONF" && tag != "ICMD") return new byte[0][];

                if (command == 0x0CDF)
                {
                    // A frame of the host's upload: each is acknowledged, the last stores the block.
                    upload.AddRange(frame.Skip(12).Take(length - 12));
                    if (nr + 1 == count && uploadKey >= 0) values[uploadKey] = upload.ToArray();
                    return new[] { Framed(tag, 0x8CDF, nr, count, new byte[0]) };
                }
                if (command == 0x8CDF)
                {
                    // The host confirms a frame of a read: the next frame follows; the last one's
                    // confirm is answered by CONF 0x8C01 or by the ICMD confirm itself.
                    return new[] { nr + 1 < readFrames.Count ? readFrames[nr + 1] : afterLastFrame ?? Framed(tag, 0x8CDF, nr, count, new byte[0]) };
                }
                if (tag == "CONF")
                {
                    if (command == 0x0C01)
                        return Read(tag, 0x0CDF, frame[8] == 0 ? DeviceSettings() : this[ConfParameter, frame[8]], Report(tag, 0x8C01, new[] { frame[8] }));
                    if (command != 0x0C02) return new byte[0][];
                    StartUpload(Key(ConfParameter, frame[8]));
                    return new[] { Report(tag, 0x8C02, new[] { frame[8] }) };
                }

                int index = length >= 14 ? BitConverter.ToUInt16(frame, 12) : 0;
                switch (command)
                {
                    case Settings: case Config: case Samples: case LEDConfig: case State: case LEDState:
                        return Read(tag, 0x8000 | command, this[(UInt16)command, (UInt16)index], null);
                    case Settings + 1: case Config + 1: case LEDConfig + 1: case LEDState + 1:
                        if (setSizes[command - 1] > 0) values[Key(command - 1, 0)] = frame.Skip(12).Take(setSizes[command - 1]).ToArray();
                        else StartUpload(Key(command - 1, index));
                        break;
                    case 0x06: values[Key(Samples, 0)] = new byte[0]; break;
                    case 0x11: CalibrationState = 1; break;
                    case 0x12: CalibrationState = 2; break;
                    case 0xFA: FactoryDefaults(); break;
                    case 0x07: case 0x08: case 0x09: case 0x0A: case 0x0B: break;
                    default: return new[] { Framed(tag, 0x4000 | command, nr, count, new byte[0]) };
                }
                // Done: frame 1 of 1, echoing what the request carried.
                return new[] { Framed(tag, 0x8000 | command, 1, 1, frame.Skip(12).Take(length - 12)) };
            }
        }

        private void StartUpload(int key)
        {
            uploadKey = key;
            upload = new List<byte>();
        }

        /// <summary>
        /// Sends the first of the data's frames (52 bytes each, at least one) as the answer; the
        /// others, data frames of the device's own, answer the host's confirms.
        /// </summary>
        private IEnumerable<byte[]> Read(String tag, int command, byte[] data, byte[] afterLast)
        {
            int count = Math.Max(1, (data.Length + FramePayload - 1) / FramePayload);
            readFrames = Enumerable.Range(0, count).Select(nr => Framed(tag, nr == 0 ? command : 0x0CDF, nr, count, data.Skip(nr * FramePayload).Take(FramePayload))).ToList();
            afterLastFrame = afterLast;
            return new[] { readFrames[0] };
        }

        /// <summary>
        /// 12 date, 9 time and 12 serial bytes, the version big-endian, flags, level and CRC.
        /// </summary>
        private byte[] DeviceSettings()
        {
            byte[] block = new byte[41];
            Encoding.ASCII.GetBytes(FirmwareDate.PadRight(12, '\0').Substring(0, 12)).CopyTo(block, 0);
            Encoding.ASCII.GetBytes(FirmwareTime.PadRight(9, '\0').Substring(0, 9)).CopyTo(block, 12);
            Encoding.ASCII.GetBytes(SerialNumber.PadRight(12, '\0').Substring(0, 12)).CopyTo(block, 21);
            block[33] = (byte)(VersionNumber >> 8);
            block[34] = (byte)VersionNumber;
            return block;
        }

        private static byte[] Framed(String tag, int command, int nr, int count, IEnumerable<byte> payload)
        {
            return Report(tag, command, BitConverter.GetBytes((UInt16)nr).Concat(BitConverter.GetBytes((UInt16)count)).Concat(payload));
        }

        /// <summary>
        /// One input report: report ID 0, then tag, command, Length and body.
        /// </summary>
        private static byte[] Report(String tag, int command, IEnumerable<byte> body)
        {
            byte[] frame = Encoding.ASCII.GetBytes(tag).Concat(BitConverter.GetBytes((UInt16)command)).Concat(new byte[2]).Concat(body).ToArray();
            BitConverter.GetBytes((UInt16)frame.Length).CopyTo(frame, 6);
            return new byte[] { 0 }.Concat(frame).ToArray();
        }
    }
}
