namespace WellaVan.Driver.ATMEL_AT42QT1244
{
    /// <summary>
    /// One packed byte: DWELL bits 0-2, RIB bit 3, THRM bits 4-5, FHM bits 6-7.
    /// </summary>
    public class AcquisitionParameter
    {
        private byte _value;

        /// <summary>
        /// Acquisition Parameter 
        /// </summary>
        public AcquisitionParameter()
        {
            _value = 0x00;
        }

        public byte Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Dwell Time in ms
        /// </summary>
        public byte DWELL
        {
            // The field holds a 3-bit code from 0 to 7, not a raw millisecond count.
            get { return (byte)(_value &0x07); }
            set 
            {
                _value &= 0xF8;
                _value |= (byte)(value & 0x07);
            }
        }

        /// <summary>
        /// Response Interval (!= 0)
        /// </summary>
        public byte RIB
        {
            get { return (byte)((_value >> 3) & 0x01); }
            set
            {
                // Single bit; only the lowest bit of value is used.
                _value &= 0xF7;
                _value |= (byte)((value & 0x01)  << 3);
            }
        }

        /// <summary>
        /// Number of consecutive samples required for 
        /// the buffered output to change state
        /// </summary>
        public byte THRM
        {
            get { return (byte)((_value >> 4) & 0x03); }
            set
            {
                _value &= 0xCF;
                _value |= (byte)((value & 0x03) << 4);
            }
        }

        /// <summary>
        /// Number of consecutive samples required to 
        /// force a rest of an individual key
        /// </summary>
        public byte FHM
        {
            // Upper two bits; for example, Value 0xC0 gives FHM 3.
            get { return (byte)(_value >> 6); }
            set
            {
                _value &= 0x3F;
                _value |= (byte)((value & 0x03) << 6);
            }
        }
    }
}
