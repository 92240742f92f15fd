/*
 * Converts one device-settings structure to and from raw bytes by marshalling it through unmanaged
 * memory. GetBytes lays Settings out with StructureToPtr and copies the block into an array. Parse
 * copies received bytes into unmanaged memory and reads a new Settings back with PtrToStructure.
 * The constructor and the failure path of Parse set the same all-zero state.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

using RenbeRen;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    public class C7083_DeviceSettings : STM32_Parameter_Base
    {
        /// <summary>
        /// Each Parse call that gets non-null data replaces this as a whole. GetBytes serialises
        /// whatever it holds at the moment of the call.
        /// </summary>
        public tC7083_DeviceSettings Settings;

        public C7083_DeviceSettings()
        {
            // Gives DeviceID three zero entries and every other listed field 0, the same state
            // Parse sets before it reports a failure.
            Settings = new tC7083_DeviceSettings();
            Settings.BufferSettings = 0;
            Settings.DeviceID = new uint[3];
            Settings.DeviceID[0] = 0;
            Settings.DeviceID[1] = 0;
            Settings.DeviceID[2] = 0;
            Settings.FW_Version = 0;
            Settings.JobNr = 0;
            Settings.MaxSamples = 0;
            Settings.SampleCount = 0;
            Settings.SampleNr = 0;
        }

        public override byte[] GetBytes()
        {
            try
            {
                // This is the marshalled size of the declared layout, so it fixes the length of
                // every array GetBytes returns on success.
                int size = Marshal.SizeOf(Settings);
                byte[] arr = new byte[size];

                IntPtr ptr = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(Settings, ptr, true);
                Marshal.Copy(ptr, arr, 0, size);
                Marshal.FreeHGlobal(ptr);
                return arr;
            }
            catch (Exception ) { }

            // Marshalling errors are swallowed, so an empty array is the only sign of failure.
            return new byte[0];
        }

        public override void Parse(byte[] Data)
        {
            // Null input leaves Settings as it was and raises nothing.
            if (Data == null) return;
            try
            {
                // Input shorter than the structure is padded with zeros up to its size, so
                // PtrToStructure never reads past what was copied and missing fields read as 0.
                byte[] buffer = new byte[Math.Max(Marshal.SizeOf(typeof(tC7083_DeviceSettings)), Data.Length)];
                // Bytes past the structure size are copied as well, but PtrToStructure reads only
                // the structure's own size.
                Array.Copy(Data, buffer, Data.Length);
                IntPtr ptr = Marshal.AllocHGlobal(buffer.Length);
                //copy received bytes into moemory
                Marshal.Copy(buffer, 0, ptr, buffer.Length);
                //Convert all the bytes from memory into a structure
                Settings = (tC7083_DeviceSettings)Marshal.PtrToStructure(ptr, typeof(tC7083_DeviceSettings));
                //Free allocated memory
               Marshal.FreeHGlobal(ptr);
            }
            catch (Exception ) 
            {
                Settings = new tC7083_DeviceSettings();
                Settings.BufferSettings = 0;
                Settings.DeviceID = new uint[3];
                Settings.DeviceID[0] = 0;
                Settings.DeviceID[1] = 0;
                Settings.DeviceID[2] = 0;
                Settings.FW_Version = 0;
                Settings.JobNr = 0;
                Settings.MaxSamples = 0;
                Settings.SampleCount = 0;
                Settings.SampleNr = 0;

                // Settings is zeroed before the rethrow, so a caller that catches this still finds
                // a defined, all-zero state.
                throw new Exception("ParserError");
            }
        }
    }
}
