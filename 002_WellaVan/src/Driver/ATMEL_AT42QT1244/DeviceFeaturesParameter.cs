/*
 * Splits the device-features byte into SLEEP (bits 0-2), MSYNC (bit 3), NHYST (bits 4-5) and DEBUG
 * (bits 6-7). Each setter clears its own bits and masks the input so the other fields keep their
 * values.
 */
namespace WellaVan.Driver.ATMEL_AT42QT1244
{
    public class DeviceFeaturesParameter
    {
        private byte _value;

        /// <summary>
        /// Device Features 
        /// </summary>
        public DeviceFeaturesParameter()
        {
            _value = 0x00;
        }

        public byte Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public byte SLEEP
        {
            get { return (byte)(_value &0x07); }
            set 
            {
                _value &= 0xF8;
                _value |= (byte)(value & 0x07);
            }
        }

        public byte MSYNC
        {
            get { return (byte)((_value >> 3) & 0x01); }
            set
            {
                _value &= 0xF7;
                _value |= (byte)((value & 0x01)  << 3);
            }
        }

        public byte NHYST
        {
            get { return (byte)((_value >> 4) & 0x03); }
            set
            {
                _value &= 0xCF;
                // On Value 0x00, NHYST 2 gives 0x20, and values above 3 wrap through the mask.
                _value |= (byte)((value & 0x03) << 4);
            }
        }

        public byte DEBUG
        {
            get { return (byte)(_value >> 6); }
            set
            {
                _value &= 0x3F;
                // DEBUG 3 sets 0xC0 while the lower six bits stay.
                _value |= (byte)((value & 0x03) << 6);
            }
        }
    }
}
