/*
 * Holds the device status record as one marshalled structure and converts it to and from its raw
 * byte image, the same way the device configuration does. The constructor and a failed Parse both
 * reset Status, LastCommand and ErrorCode to 0.
 */
using System;
using System.Runtime.InteropServices;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    public class C7083_DeviceState : STM32_Parameter_Base
    {
        /// <summary>
        /// A public field, so callers can read and change the status members directly; Parse
        /// replaces the whole value.
        /// </summary>
        public tC7083_DeviceState   Status;

        public C7083_DeviceState()
            :base()
        {
            Status      = new tC7083_DeviceState();
#region Default Values 
            Status.Status       = 0;       // Uninitialized
            Status.LastCommand  = 0;
            Status.ErrorCode    = 0;
#endregion
        }

        public override byte[] GetBytes()
        {
            try
            {
                int sizeOfdata      = Marshal.SizeOf(Status);
                byte[] tmp          = new byte[sizeOfdata];
                IntPtr unmanagedPtr = Marshal.AllocHGlobal(sizeOfdata);

                Marshal.StructureToPtr(Status, unmanagedPtr, true);
                Marshal.Copy(unmanagedPtr, tmp, 0, sizeOfdata);
                Marshal.FreeHGlobal(unmanagedPtr);

                return tmp;
            }
            catch (Exception ex)
            {
            	
            }
            return new byte[0];
        }

        public override void Parse(byte[] Data)
        {
            if (Data == null)
                return;
            try
            {
                int    sizeOfdata   = Marshal.SizeOf(typeof(tC7083_DeviceState));
                byte[] buffer       = new byte[sizeOfdata];
                // Short input is zero-padded to the structure size and longer input is cut, as in
                // the configuration parser.
                Array.Copy(Data, buffer, Math.Min(Data.Length, sizeOfdata));
                IntPtr unmanagedPtr = Marshal.AllocHGlobal(sizeOfdata);
                Marshal.Copy(buffer, 0, unmanagedPtr, sizeOfdata);
                Status = (tC7083_DeviceState)Marshal.PtrToStructure(unmanagedPtr, typeof(tC7083_DeviceState));

                Marshal.FreeHGlobal(unmanagedPtr);
            }
            catch (Exception ex)
            {
                // Unlike the configuration parser, a failure here discards the previous state and
                // resets it to zeros before reporting ParserError.
                Status      = new tC7083_DeviceState();
#region Default Values 
                Status.Status       = 0;       // Uninitialized
                Status.LastCommand  = 0;
                Status.ErrorCode    = 0;
#endregion
                throw new Exception("ParserError");
            }
        }
    }
}
