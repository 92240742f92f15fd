/*
 * Converts one device-settings structure to and from raw bytes by marshalling through unmanaged
 * memory. GetBytes writes Settings with StructureToPtr and copies the block into a byte array.
 * Parse copies received bytes into unmanaged memory and reads a new Settings back with
 * PtrToStructure. The constructor and the failure path of Parse both set all listed fields to
 * zero.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

using RenbeRen;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    public class C7507_DeviceSettings : STM32_Parameter_Base
    {
        /// <summary>
        /// Each Parse call that gets non-null data replaces this. GetBytes serialises the value it
        /// holds when called.
        /// </summary>
        public tC7507_DeviceSettings Settings;

        public C7507_DeviceSettings()
        {
            // DeviceID gets three zero entries and every other listed field is 0, the same state
            // Parse sets before rethrowing.
            Settings = new tC7507_DeviceSettings();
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
                // The marshalled size of the declared layout decides the length of every array
                // GetBytes returns on success.
                int size = Marshal.SizeOf(Settings);
                byte[] arr = new byte[size];

                IntPtr ptr = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(Settings, ptr, true);
                Marshal.Copy(ptr, arr, 0, size);
                Marshal.FreeHGlobal(ptr);
                return arr;
            }
            catch (Exception ) { }

            // Exceptions are swallowed here, so an empty array is the only sign that marshalling
            // failed.
            return new byte[0];
        }

        public override void Parse(byte[] Data)
        {
            // Null input keeps the current Settings and raises nothing.
            if (Data == null) return;
            try
            {
                // A short buffer is padded with zeros up to the structure size, so PtrToStructure
                // never reads past what was copied and missing fields read as 0.
                byte[] buffer = new byte[Math.Max(Marshal.SizeOf(typeof(tC7507_DeviceSettings)), Data.Length)];
                // Bytes past the structure size are copied too, but PtrToStructure reads only the
                // structure's size.
                Array.Copy(Data, buffer, Data.Length);
                IntPtr ptr = Marshal.AllocHGlobal(buffer.Length);
                //copy received bytes into moemory
                Marshal.Copy(buffer, 0, ptr, buffer.Length);
                //Convert all the bytes from memory into a structure
                Settings = (tC7507_DeviceSettings)Marshal.PtrToStructure(ptr, typeof(tC7507_DeviceSettings));
                //Free allocated memory
               Marshal.FreeHGlobal(ptr);
            }
            catch (Exception ) 
            {
                Settings = new tC7507_DeviceSettings();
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

                // The reset runs before the rethrow, so a caller that catches this sees an
                // all-zero Settings.
                throw new Exception("ParserError");
            }
        }
    }
}
