/*
 * Splits one per-channel threshold byte into NTHR_PTHR (bits 0-2), NDRIFT (bits 3-5) and BL (bits
 * 6-7). The configuration keeps 24 of these and copies Value to and from its raw block.
 */
namespace WellaVan.Driver.ATMEL_AT42QT1244
{
    public class ThresholdParameter
    {
        private byte _value = 0x00;

        public ThresholdParameter()
        {
        }

        public byte Value
        {
            
            get { return _value; }
            set { _value = value; }
        }

        public byte NTHR_PTHR
        {
            get 
            { 
            return (byte)(_value & 0x07);
            }
            set
            {
                _value &= 0xF8;
                _value |= (byte)(value & 0x07);
            }
        }

        public byte NDRIFT
        {
            get
            {
                return (byte)((_value >> 3) & 0x07);
            }
            set
            {
                _value &= 0xC7;
                // On Value 0x03, NDRIFT 4 gives 0x03 | 0x20 = 0x23.
                _value |= (byte)((value & 0x07) << 3);
            }
        }

        public byte BL
        {
            get
            {
                return (byte)(_value >> 6);
            }
            set
            {
                _value &= 0x3F;
                // BL is two bits, so 3 sets 0xC0 and 4 wraps to 0.
                _value |= (byte)((value & 0x03) << 6);
            }
        }
    }
}
