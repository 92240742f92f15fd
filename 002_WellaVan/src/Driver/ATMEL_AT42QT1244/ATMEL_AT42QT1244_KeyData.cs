/*
 * Unpacks a four-byte per-key reading into bit fields that read and write the array in place. A
 * 12-bit Signal shares bytes 0 and 1 with the 4-bit DI_Count, and a 12-bit Reference shares bytes
 * 2 and 3 with two failure flags.
 */
using System;
using System.Collections.Generic;

namespace WellaVan.Driver.ATMEL_AT42QT1244
{
    public class ATMEL_AT42QT1244_KeyData
    {
        private byte[] _value;
        
        /// <summary>
        /// Copies only the first four bytes; a longer list is cut, and a shorter one throws
        /// ArgumentOutOfRangeException from the list indexer.
        /// </summary>
        public ATMEL_AT42QT1244_KeyData(List<byte> RawData)
        {
            _value = new byte[4];
            _value[0] = RawData[0];
            _value[1] = RawData[1];
            _value[2] = RawData[2];
            _value[3] = RawData[3];
            
        }
        public byte[] Value
        {
            get { return _value; }
            // Every getter and setter indexes 0 to 3, so an array assigned here needs at least
            // four bytes.
            set { _value = value; }
        }

        public UInt16 Signal
        {
            get
            {
                // Bytes 0x34 and 0xA2 give Signal 0x234, with the upper nibble 0xA left for
                // DI_Count.
                return (UInt16)(((_value[1] & 0x0F) << 8) | _value[0]);
            }
            set
            {
                _value[0] = (byte)(value & 0xFF);
                // Only the low nibble takes the top 4 bits of the signal; DI_Count keeps the high
                // nibble.
                _value[1] = (byte)((_value[1] & 0xF0) | ((value >> 8) & 0x0F));
            }
        }

        public byte DI_Count
        {
            get
            {
                return (byte)((_value[1] & 0xF0) >> 4);
            }
            set
            {
                _value[1] &= 0x0F;
                // The shift is cast to byte, so only the low four bits of value survive; 0x13
                // stores DI_Count 3.
                _value[1] |= (byte)(value << 4);
            }
        }


        public UInt16 Reference
        {
            get
            {
                return (UInt16)(((_value[3] & 0x0F) << 8) | _value[2]);
            }
            set
            {
                _value[2] = (byte)(value & 0xFF);
                // Only the low nibble is replaced, so the LSL and FMEA failure flags in bits 4 and 5
                // stay.
                _value[3] = (byte)((_value[3] & 0xF0) | ((value >> 8) & 0x0F));
            }
        }

        public byte LSL_Failure
        {
            get
            {
                // Bit 4 of byte 3, reported as 0 or 1.
                if ((_value[3] & 0x10) > 0)
                    return 0x01;
                else
                    return 0x00;
            }
            set
            {
                // Any non-zero value sets the flag, and 0 clears only bit 4.
                if (value > 0)
                    _value[3] |= 0x10;
                else
                    _value[3] &= 0xEF;
            }
        }

        public byte FMEA_Failure
        {
            get
            {
                if ((_value[3] & 0x20) > 0)
                    return 0x01;
                else
                    return 0x00;
            }
            set
            {
                // Bit 5 of byte 3, set by any non-zero value; clearing leaves the LSL flag and the
                // Reference nibble untouched.
                if (value > 0)
                    _value[3] |= 0x20;
                else
                    _value[3] &= 0xDF;
            }
        }
    }
}
