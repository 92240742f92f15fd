// Stand-in for the STM32 system bootloader on the chip's UART (no device here): it keeps a flash
// image and answers by the bootloader's serial protocol on a pty (see PtyDevice): 0x7F sync,
// each command byte followed by its complement, ACK 0x79, NAK 0x1F; Read Memory 0x11,
// Write Memory 0x31, Extended Erase 0x44, Go 0x21. With ReadProtected set, Read and Write NAK;
// with WriteProtected set, the mass erase is NAKed after its code and a data block after its checksum.
using System.Linq;

namespace Stubs.Serial
{
    public class Stm32UartBootloader : PtyDevice
    {
        const byte ACK = 0x79, NAK = 0x1F;
        public const uint FlashBase = 0x08000000;

        public byte[] Flash { get; } = Enumerable.Repeat((byte)0xFF, 128 * 1024).ToArray();
        public bool ReadProtected { get; set; }
        public bool WriteProtected { get; set; }
        public bool Synced { get; private set; }
        public int MassErases { get; private set; }
        public uint? JumpAddress { get; private set; }

        protected override void Run()
        {
            while (true)
            {
                byte cmd = ReadByte();
                if (cmd == 0x7F) { Synced = true; Send(ACK); continue; }
                if ((byte)~cmd != ReadByte() || !Synced) { Send(NAK); continue; }
                switch (cmd)
                {
                    case 0x11: ReadMemory(); break;
                    case 0x31: WriteMemory(); break;
                    case 0x44: ExtendedErase(); break;
                    case 0x21: Go(); break;
                    default: Send(NAK); break;
                }
            }
        }

        // Four address bytes, MSB first, then their XOR; null (after a NAK) when invalid.
        int? ReadAddress()
        {
            var a = new[] { ReadByte(), ReadByte(), ReadByte(), ReadByte() };
            uint addr = (uint)(a[0] << 24 | a[1] << 16 | a[2] << 8 | a[3]);
            if ((byte)(a[0] ^ a[1] ^ a[2] ^ a[3]) != ReadByte() || addr < FlashBase || addr >= FlashBase + Flash.Length)
            {
                Send(NAK);
                return null;
            }
            Send(ACK);
            return (int)(addr - FlashBase);
        }

        void ReadMemory()
        {
            if (ReadProtected) { Send(NAK); return; }
            Send(ACK);
            int? offset = ReadAddress();
            if (offset == null) return;
            byte n = ReadByte();
            if ((byte)~n != ReadByte()) { Send(NAK); return; }
            Send(ACK);
            Send(Flash.Skip(offset.Value).Take(n + 1).ToArray());
        }

        void WriteMemory()
        {
            if (ReadProtected) { Send(NAK); return; }
            Send(ACK);
            int? offset = ReadAddress();
            if (offset == null) return;
            byte n = ReadByte(), check = n;
            var data = new byte[n + 1];
            for (int i = 0; i <= n; i++) check ^= data[i] = ReadByte();
            if (check != ReadByte() || (n + 1) % 4 != 0 || WriteProtected) { Send(NAK); return; }
            data.CopyTo(Flash, offset.Value);
            Send(ACK);
        }

        void ExtendedErase()
        {
            Send(ACK);
            byte hi = ReadByte(), lo = ReadByte();
            // Only the global (mass) erase code 0xFFFF with its checksum is served.
            if (hi != 0xFF || lo != 0xFF || ReadByte() != (byte)(hi ^ lo) || WriteProtected) { Send(NAK); return; }
            for (int i = 0; i < Flash.Length; i++) Flash[i] = 0xFF;
            MassErases++;
            Send(ACK);
        }

        void Go()
        {
            Send(ACK);
            int? offset = ReadAddress();
            if (offset != null) JumpAddress = FlashBase + (uint)offset.Value;
        }
    }
}
