using System;
namespace WellaVan.Driver.ATMEL_AT42QT1244
{
    /// <summary>
    /// Two-byte little-endian word: LSL in bits 0-10 and KGTT in bits 12-15. Bit 11 has no
    /// accessor.
    /// </summary>
    public class LowerSignalLimitParameter
    {
        private byte[] _value;

        /// <summary>
        /// Lower Limit parameters 
        /// </summary>
        public LowerSignalLimitParameter()
        {
            _value = new byte[2];
        }

        /// <summary>
        /// byte[2]
        /// High and Low Byte
        /// </summary>
        public byte[] Value
        {
            get { return _value; }
            // The setter replaces the array itself; the other accessors assume it holds at least 2
            // bytes.
            set { _value = value; }
        }

        /// <summary>
        /// [0-7] lower byte
        /// [8-15] upper byte
        /// </summary>
        public UInt16 WordValue
        {
            // Little-endian: bytes {0x34, 0x12} give 0x1234.
            get { return (UInt16)((_value[1] << 8) | _value[0]); }
            set
            {
                _value[0] = (byte)(value & 0xFF);
                _value[1] = (byte)((value >> 8) & 0xFF);
            }
        }

        /// <summary>
        /// Lower Signal Limit
        /// 11bits
        /// </summary>
        public UInt16 LSL
        {
            get { return (UInt16)(((_value[1] & 0x07) << 8) | _value[0]); }
            // Writes the full low byte but only bits 0-2 of the high byte, so KGTT survives. For
            // example, 0x0ABC stores 0xBC and 0x02.
            set
            {
                _value[0] = (byte)(value & 0xFF);
                _value[1] &= ( 0xF8);
                _value[1] |= (byte)((value >> 8) & 0x07);
            }
        }

        /// <summary>
        /// Number of consecutive Signal Sample where Signal is
        /// lower then Lower Signal Limit
        /// </summary>
        public byte KGTT
        {
            get { return (byte)(_value[1] >> 4); }
            // value is not masked, so anything above 15 overflows, and the cast silently drops the
            // extra high bits.
            set { _value[1] &= 0x0F;
                  _value[1] |= (byte)(value << 4); 
            }
        }
    }
}
