/*
 * Builds an 18-byte "BOOT" request with the BOOT_StartBootLoader command code: the 8-byte
 * marshalled header, a 16-bit PID and a fixed eight-byte sequence. The object keeps no state
 * beyond its constructor arguments, so GetBytes returns the same bytes on every call. Replies are
 * accepted without inspection within 200 ms.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD
{
    public class CMD_Boot_StartBootloader: STM32_Command_Base
    {
        private STM32CommandHeader _header;
        private const int _defaultTimeout_ms = 200; // ms
        private ushort _TargetPID = 0x00;

        /// <summary>
        /// These bytes are copied unchanged into the end of every frame, and their eight entries
        /// fill offsets 10 to 17.
        /// </summary>
        private static byte[] _BootLoaderCmd = { 0xCA, 0x11, 0x10, 0xAD, 0xDE, 0xAD, 0xC0, 0xDE };

        public CMD_Boot_StartBootloader(UInt16 PID):base()
        {
            _header.Header = BitConverter.ToUInt32(Encoding.ASCII.GetBytes("BOOT"), 0);
            _header.Command = (ushort)eSTM32Commands.BOOT_StartBootLoader;
            _header.Length =  0x0012; // 18 byte total
            _TargetPID = PID;
        }

		public override byte[] GetBytes()
        {
            byte[] buffer = new byte[_header.Length];
            IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
            System.Runtime.InteropServices.Marshal.StructureToPtr(_header, ptr, true);
            System.Runtime.InteropServices.Marshal.Copy(ptr, buffer, 0, 8);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);

            // Offsets 8 and 9 (Length minus 10 and minus 9) take the PID high byte first, just
            // ahead of the fixed sequence.
            buffer[_header.Length - 10] = (byte)((_TargetPID >> 8) & 0xFF);
            buffer[_header.Length - 9] = (byte)((_TargetPID) & 0xFF);

            for (int i = 0; i < 8 ; i++)
            {
                buffer[_header.Length - 8 + i] = _BootLoaderCmd[i];
            }

            return buffer;
        }

        public override bool ValidateResponse(byte[] Data)
        {
            return true;
        }

        public override STM32CommandHeader Header
        {
            get { return _header; }
        }

        public override bool ResponseExpected
        {
            get { return true; }        
        }

        public override int ResponseTimeout_ms
        {
            get { return _defaultTimeout_ms; }
        }
    }
}
