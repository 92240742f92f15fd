/*
 * Converts the touchpad device-settings struct to and from raw bytes by marshalling it through
 * unmanaged memory. The default constructor and the Parse error path set the same default values.
 * Parse resets to those defaults and then throws "ParserError" when the bytes cannot be turned
 * into a struct. GetBytes returns an empty array instead of throwing.
 */
using System;
using System.Runtime.InteropServices;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    public class WELVONIX_Touchpad_GetAzoteq_DeviceParameter : STM32_Parameter_Base
    {

        public tWELVONIX_Touchpad_GetDeviceSettingsParameter Settings;

        public WELVONIX_Touchpad_GetAzoteq_DeviceParameter()
        {
            Settings = new tWELVONIX_Touchpad_GetDeviceSettingsParameter
            {
                FW_Version = 0,
                MaxReadCount = 0,
                ReadAddress = 0x043F,
                ReadLength = 150
            };
        }

        public override byte[] GetBytes()
        {
            try
            {
                // The array length is the struct's marshalled size, which is set by its layout,
                // not by its field values.
                int rawsize = Marshal.SizeOf(Settings);


                byte[] arr = new byte[rawsize];


                // The struct is written into a freshly allocated unmanaged block, copied out byte
                // for byte, and the block is freed.
                IntPtr ptr = Marshal.AllocHGlobal(rawsize);
                Marshal.StructureToPtr(Settings, ptr, true);
                Marshal.Copy(ptr, arr, 0, rawsize);
                Marshal.FreeHGlobal(ptr);



                return arr;
            }
            catch (System.Exception ex)
            {

            }

            // Reached only when marshalling throws, so callers get zero bytes rather than an
            // exception.
            return new byte[0];
        }


        public override void Parse(byte[] Data)
        {
            if (Data == null)
                return;

            try
            {
                // Fewer bytes than the struct's marshalled size are padded with zeros up to it, so
                // the struct is never read past what was copied.
                byte[] buffer = new byte[Math.Max(Marshal.SizeOf(typeof(tWELVONIX_Touchpad_GetDeviceSettingsParameter)), Data.Length)];
                Array.Copy(Data, buffer, Data.Length);
                IntPtr ptr = Marshal.AllocHGlobal(buffer.Length);
                Marshal.Copy(buffer, 0, ptr, buffer.Length);
                // Data longer than the struct is accepted. Only its leading bytes fill the fields.
                Settings = (tWELVONIX_Touchpad_GetDeviceSettingsParameter)Marshal.PtrToStructure(ptr, typeof(tWELVONIX_Touchpad_GetDeviceSettingsParameter));
                Marshal.FreeHGlobal(ptr);

            }
            catch (System.Exception ex)
            {
                // Settings is reset before the throw, so after a failed parse it holds the
                // defaults rather than older values.
                Settings = new tWELVONIX_Touchpad_GetDeviceSettingsParameter
                {
                    FW_Version = 0,
                    MaxReadCount = 0,
                    ReadAddress = 0x043F,
                    ReadLength = 150
                };

                throw new Exception("ParserError");
            }
        }
    }

}
