/*
 * Builds a 10-byte "BOOT" request carrying the BOOT_GetDeviceInfos command code and a 16-bit PID.
 * The first 8 bytes are the header struct in its marshalled layout, and the PID follows it. The
 * command waits up to 200 ms for a reply and accepts any reply without inspecting it.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD
{
    public class CMD_Boot_GetTargetInfoSet: STM32_Command_Base
    {
        private STM32CommandHeader _header;
        private const int _defaultTimeout_ms = 200; // ms

        private UInt16 _TargetPID = 0x00;

        public CMD_Boot_GetTargetInfoSet(UInt16 PID): base()
        {
            _header.Header = BitConverter.ToUInt32(Encoding.ASCII.GetBytes("BOOT"), 0);
            _header.Command = (ushort)eSTM32Commands.BOOT_GetDeviceInfos;
            _header.Length =  0x000A; // 10 byte total
            _TargetPID = PID;
        }

		public override byte[] GetBytes()
        {
            // The buffer size equals the header's Length of 10, so the marshalled header fills
            // bytes 0 to 7 and the PID takes the last two.
            byte[] buffer = new byte[_header.Length];
            IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
            System.Runtime.InteropServices.Marshal.StructureToPtr(_header, ptr, true);
            System.Runtime.InteropServices.Marshal.Copy(ptr, buffer, 0, 8);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);

            // The PID is written high byte first, so PID 0x1234 gives byte 0x12 at offset 8 and
            // 0x34 at offset 9.
            buffer[_header.Length - 2] = (byte)((_TargetPID >> 8) & 0xFF);
            buffer[_header.Length - 1] = (byte)((_TargetPID) & 0xFF);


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
