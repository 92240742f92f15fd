namespace WellaVan.Driver.ATMEL_AT42QT1244
{
    /// <summary>
    /// One packed byte: NSTHR in the low nibble and NIL in the high nibble.
    /// </summary>
    public class NoiseParameter
    {
        private byte _value;

        /// <summary>
        /// Noise Parameters
        /// </summary>
        public NoiseParameter()
        {
            _value = 0x00;
        }

        /// <summary>
        /// Reference Calculation Parameters
        /// </summary>
        public byte Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// When noise detected, Output the last output state, or
        /// behave normally
        /// </summary>
        public byte NSTHR
        {
            get { return (byte)(_value & 0x0F); }
            set 
            {
                _value &= 0xF0;
                _value |= (byte)(value & 0x0F);
            }
        }

        /// <summary>
        /// 4bit binary number to limit the movement Reference
        /// to counter rapid environmental change Minimum movement
        /// of the reference is equal to 1024
        /// </summary>
        public byte NIL
        {
            get { return (byte)(_value >> 4); }
            set
            {
                // Keeps NSTHR. For example, setting NIL 0x1A stores 0xA in the high nibble.
                _value &= 0x0F;
                _value |= (byte)((value & 0x0F) << 4);
            }
        }
    }
}
