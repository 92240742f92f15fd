// Stand-in for the C5580 Peltebex rotary knob on its serial line (no device here), on a pty (see
// PtyDevice). Commands are single bytes: RequestData 0x91 (echo, then a data frame),
// SetZeroPosition 0x92 (echo; the present angle becomes 0), AutoDataOn 0x93 (answered by a data
// frame; from then on a frame follows each change of angle or button), AutoDataOff 0x94 (echo).
// Data frame: 0x96, angle from the zero position as int32 big-endian, button (1 pressed).
// Angle and Button are how the caller turns and presses it. It answers after 20 ms (Latency).
namespace Stubs.Serial
{
    public class PeltebexRotaryKnob : PtyDevice
    {
        public int Angle { get; set; }
        public bool Button { get; set; }

        public PeltebexRotaryKnob() { Latency = 20; }

        int zero, sentAngle;
        bool auto, sentButton;

        protected override void Run()
        {
            while (true)
            {
                byte? cmd = ReadByte(10);
                if (cmd == null)
                {
                    if (auto && (Angle - zero != sentAngle || Button != sentButton)) Frame();
                    continue;
                }
                switch (cmd)
                {
                    case 0x91: Send(0x91); Frame(); break;
                    case 0x92: zero = Angle; Send(0x92); break;
                    case 0x93: auto = true; Frame(); break;
                    case 0x94: auto = false; Send(0x94); break;
                }
            }
        }

        void Frame()
        {
            int a = sentAngle = Angle - zero;
            bool b = sentButton = Button;
            Send(0x96, (byte)(a >> 24), (byte)(a >> 16), (byte)(a >> 8), (byte)a, (byte)(b ? 1 : 0));
        }
    }
}
