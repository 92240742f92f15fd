/*
 * Splits the drift-sync byte into PDRIFT (bits 0-2) and the 5-bit SSYNC (bits 3-7, range 0 to 31),
 * with masked setters that keep the other field.
 */
namespace WellaVan.Driver.ATMEL_AT42QT1244
{
    public class DriftSyncParameter
    {
        private byte _value;

        public DriftSyncParameter()
        {
            _value = 0x00;
        }

        public byte Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public byte PDRIFT
        {
            get { return (byte)(_value &0x07); }
            set 
            {
                _value &= 0xF8;
                _value |= (byte)(value & 0x07);
            }
        }
        
        /// <summary>
        /// A number indicating the number of consecutive samples required to force a key sync.
        /// </summary>
        public byte SSYNC
        {
            get { return (byte)((_value >> 3) & 0x1F); }
            set
            {
                // Keeping only 0x07 preserves PDRIFT, so with PDRIFT 5, SSYNC 0x1F gives 0xF8 |
                // 0x05 = 0xFD.
                _value &= 0x07;
                _value |= (byte)((value & 0x1F) << 3);
            }
        }
        
    }
}
