using System.Collections.Generic;
using System.Linq;

namespace WellaVan.Util
{
    /// <summary>
    /// Frame checksum of the RS232 devices and the simulation: the last byte of a frame is the CRC
    /// of all bytes before it: CRC-8 with polynomial 0x07, initial value 0, MSB first, no final XOR.
    /// </summary>
    public static class CRC
    {
        public static byte GetCRC(List<byte> Data)
        {
            byte crc = 0x00;
            foreach (byte b in Data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (byte)((crc & 0x80) != 0 ? (crc << 1) ^ 0x07 : crc << 1);
            }
            return crc;
        }

        public static bool isCRCValid(byte[] Data)
        {
            return Data[Data.Length - 1] == GetCRC(Data.Take(Data.Length - 1).ToList());
        }
    }
}
