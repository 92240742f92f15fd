/*
 * Splits one detect-integrator byte into NDIL (bits 0-2), FDIL (bits 3-5), AKS (bit 6) and WAKE
 * (bit 7). Each setter clears only its own bits and masks its input, so neighbouring fields stay
 * intact.
 */
namespace WellaVan.Driver.ATMEL_AT42QT1244
{
    /// <summary>
    /// Detect Intergral Value
    /// </summary>
    public class DetectIntegratorParameter
    {
        private byte _value;

        public DetectIntegratorParameter()
        {
            _value = 0;
        }

        public byte Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        public byte NDIL
        {
            get
            {
                return (byte)(_value & 0x07);
            }
            set
            {
                _value &= 0xF8;
                // From Value 0xFF, setting NDIL to 2 gives 0xF8 | 0x02 = 0xFA.
                _value |= (byte)(value & 0x07);
            }
        }

        public byte FDIL
        {
            get
            {
                return (byte)((_value >> 3) & 0x07);
            }
            set
            {
                _value &= 0xC7;
                // The input is masked to three bits first, so FDIL 9 stores as 1, adding 0x08.
                _value |= (byte)((value & 0x07) << 3);
            }
        }

        public byte AKS
        {
            get
            {
                return (byte)((_value >> 6) & 0x01);
            }
            set
            {
                _value &= 0xBF;
                // Only bit 0 of value counts, so 2 clears AKS.
                _value |= (byte)((value & 0x01) << 6);
            }
        }

        public byte WAKE
        {
            get
            {
                // A shift by 7 leaves just the top bit, so no mask is needed.
                return (byte)(_value >> 7);
            }
            set
            {
                _value &= 0x7F;
                _value |= (byte)((value & 0x01) << 7);
            }
        }
    }
}
