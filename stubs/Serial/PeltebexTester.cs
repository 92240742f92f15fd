// Stand-in for the C5580 Peltebex tester rig on its serial line (no device here), on a pty (see
// PtyDevice). A request comes as 0x02, command, data, CRC-8, 0x03 (lengths from
// PeltebexTestCommand.GetLength); the reply, in the same framing, is ACK 0xBA or NAK 0xB9, the
// command, the value (the data written, as long as GetResponseLength leaves room for) and CRC-8.
// It keeps what is written: rotation angle 0xAA (refused outside the calibrated min/max angle
// 0x63/0x64), push position 0xAB, test angles 0x9D-0x9F (0xAD-0xAF move there), cycle count 0x91,
// cycle parameters 0x92, test cycles run 0xA0 / stop 0xA1, calibration 0x60-0x6D, saved by 0x6F. It answers after 20 ms (Latency);
// with Split set, the first Split bytes of a reply go out alone and the rest one Latency later.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using WellaVan.Device.RS232.C5580_Peltebex_Tester;
using WellaVan.Util;

namespace Stubs.Serial
{
    public class PeltebexTester : PtyDevice
    {
        const byte ACK = 0xBA, NAK = 0xB9;

        public PeltebexTester() { Latency = 20; }

        public sbyte Angle { get; private set; }
        public bool Running { get; private set; }
        public int Split { get; set; }
        /// <summary>Data last written per command; cycle parameters under 0x9200 + cycle index.</summary>
        public ConcurrentDictionary<int, byte[]> Values { get; } = new ConcurrentDictionary<int, byte[]>();
        /// <summary>Calibration (0x60-0x6D) as saved by 0x6F.</summary>
        public Dictionary<int, byte[]> Saved { get; private set; } = new Dictionary<int, byte[]>();

        protected override void Run()
        {
            while (true)
            {
                if (ReadByte() != 0x02) continue;
                var frame = new List<byte> { ReadByte() };
                byte cmd = frame[0];
                for (int i = 1; i < PeltebexTestCommand.GetLength(cmd); i++) frame.Add(ReadByte());
                if (ReadByte() != 0x03) continue;
                byte[] data = frame.Skip(1).Take(frame.Count - 2).ToArray();
                bool ok = frame.Count > 1 && CRC.isCRCValid(frame.ToArray()) && Apply(cmd, ref data);
                var reply = new List<byte> { ok ? ACK : NAK, cmd };
                reply.AddRange(data.Concat(new byte[8]).Take(PeltebexTestCommand.GetResponseLength(cmd) - 3));
                reply.Add(CRC.GetCRC(reply));
                byte[] bytes = new byte[] { 0x02 }.Concat(reply).Concat(new byte[] { 0x03 }).ToArray();
                if (Split > 0) Send(bytes.Take(Split).ToArray());
                Send(bytes.Skip(Split).ToArray());
            }
        }

        bool Apply(byte cmd, ref byte[] data)
        {
            switch (cmd)
            {
                case 0xAA:
                    sbyte a = (sbyte)data[0];
                    if (a < Limit(0x63, sbyte.MinValue) || a > Limit(0x64, sbyte.MaxValue))
                    {
                        data = new[] { (byte)Angle };
                        return false;
                    }
                    Angle = a;
                    break;
                case 0xAD: case 0xAE: case 0xAF:
                    Angle = Limit(cmd - 0x10, 0);
                    data = new[] { (byte)Angle };
                    break;
                case 0xA0: Running = true; break;
                case 0xA1: Running = false; break;
                case 0x92: Values[0x9200 + data[0]] = data; break;
                case 0x6F: Saved = Values.Where(v => v.Key >= 0x60 && v.Key <= 0x6D).ToDictionary(v => v.Key, v => v.Value); break;
                default: Values[cmd] = data; break;
            }
            return true;
        }

        sbyte Limit(int key, sbyte none)
        {
            byte[] v;
            return Values.TryGetValue(key, out v) ? (sbyte)v[0] : none;
        }
    }
}
