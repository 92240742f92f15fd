// Stand-in for the WinIoT UART tester on its serial line (no device here), on a pty (see
// PtyDevice). Frames are 64 bytes both ways: command, length (3 + payload), payload, CRC byte, zero
// padding; a reply puts ACK 0xBA / NAK 0xB9 in front and carries the test status as first payload
// byte. Connect 0x71 starts a test (status Init_Done 1); until then every other command is refused.
// GetStatus 0x72, SetStatus 0x73 (new status), GetParameter 0x74 (status, then the device info
// block), SetParameter 0x75 (device info block), Disconnect 0x70. The CRC byte of a request is not
// checked (the program sends 0 there); a reply carries CRC-8 of the bytes before it. It answers
// after 20 ms (Latency); a 64-byte request and its reply alone take 11 ms at 115200 baud.
using System.Collections.Generic;
using System.Linq;
using WellaVan.Util;

namespace Stubs.Serial
{
    public class WinIoTTester : PtyDevice
    {
        byte status;
        public byte[] InfoBlock { get; private set; } = new byte[0];

        bool connected;

        public WinIoTTester() { Latency = 20; }

        protected override void Run()
        {
            var f = new byte[64];
            while (true)
            {
                for (int i = 0; i < f.Length; i++) f[i] = ReadByte();
                byte cmd = f[0];
                byte[] payload = f.Skip(2).Take(f[1] - 3).ToArray(), extra = new byte[0];
                bool ok = cmd == 0x71 || connected && cmd >= 0x70 && cmd <= 0x75;
                if (ok)
                    switch (cmd)
                    {
                        case 0x70: connected = false; break;
                        case 0x71: connected = true; status = 1; break;
                        case 0x73: status = payload[0]; break;
                        case 0x74: extra = InfoBlock; break;
                        case 0x75: InfoBlock = payload; break;
                    }
                var reply = new List<byte> { (byte)(ok ? 0xBA : 0xB9), cmd, (byte)(4 + extra.Length), status };
                reply.AddRange(extra);
                reply.Add(CRC.GetCRC(reply));
                Send(reply.Concat(new byte[64 - reply.Count]).ToArray());
            }
        }
    }
}
