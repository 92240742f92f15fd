// Stand-in for the KT18600 medical touch controller on its serial line (no device here), on a pty
// (see PtyDevice). Raw commands: 0xAA identify (two bytes back, upper nibble of the first 0xF),
// 0x55 position (X, Y; 0 0 = no touch). Framed commands 0x02 cmd [data] 0x03 are answered
// 0x02 cmd 0x06 0x03 (0x15 in place of 0x06 refuses): 0x4E starts calibration, 0x42 / 0x4D / 0x54
// take the touch point as top / middle / bottom calibration point, 0x57 stores the calibration set
// (date 8, serial 9, firmware 3 characters; only while calibrating), 0x52 reads the points and the
// set, 0x53 the set alone. X and Y are where the caller touches. It answers after 20 ms (Latency).
using System.Collections.Generic;
using System.Linq;

namespace Stubs.Serial
{
    public class Kt18600TouchController : PtyDevice
    {
        const byte ACK = 0x06, NAK = 0x15;

        public Kt18600TouchController() { Latency = 20; }

        public byte X { get; set; }
        public byte Y { get; set; }

        bool calibrating;
        readonly byte[] points = new byte[6];
        byte[] set = Enumerable.Repeat((byte)'0', 20).ToArray();

        protected override void Run()
        {
            while (true)
            {
                byte b = ReadByte();
                if (b == 0xAA) Send(0xF1, 0x86);
                else if (b == 0x55) Send(X, Y);
                else if (b == 0x02) Frame(ReadByte());
            }
        }

        void Frame(byte cmd)
        {
            var data = new List<byte>();
            for (byte b = ReadByte(); b != 0x03; b = ReadByte()) data.Add(b);
            bool ok = true;
            switch (cmd)
            {
                case 0x4E: calibrating = true; break;
                case 0x42: Point(0); break;
                case 0x4D: Point(2); break;
                case 0x54: Point(4); break;
                case 0x57:
                    ok = calibrating && data.Count == set.Length;
                    if (ok) { set = data.ToArray(); calibrating = false; }
                    break;
                case 0x52: Send(new byte[] { 0x02, cmd }.Concat(points).Concat(set).Concat(new byte[] { 0x03 }).ToArray()); return;
                case 0x53: Send(new byte[] { 0x02, cmd }.Concat(set).Concat(new byte[] { 0x03 }).ToArray()); return;
                default: ok = false; break;
            }
            Send(0x02, cmd, ok ? ACK : NAK, 0x03);
        }

        void Point(int i)
        {
            points[i] = X;
            points[i + 1] = Y;
        }
    }
}
