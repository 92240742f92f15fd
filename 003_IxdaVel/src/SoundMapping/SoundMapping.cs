using System.Collections.Generic;

namespace IxdaVel.SoundMapping
{
    /// <summary>
    /// A device's key sound mapping, kept as the raw bytes it is given.
    /// </summary>
    public class SoundMapping
    {
        private byte[] _SoundMappingBytes;

        /// <summary>
        /// The mapping holds ByteCount bytes; those not given by ParseData stay zero.
        /// </summary>
        public SoundMapping(int ByteCount)
        {
            _SoundMappingBytes = new byte[ByteCount];
        }

        public void ParseData(List<byte> SoundMappingBytes)
        {
            SoundMappingBytes.CopyTo(0, _SoundMappingBytes, 0, SoundMappingBytes.Count);
        }

        public IEnumerable<byte> GetKeySoundMappingBytes()
        {
            return _SoundMappingBytes;
        }
    }
}
