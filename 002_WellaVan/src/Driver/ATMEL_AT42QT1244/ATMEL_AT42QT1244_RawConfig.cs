using System;
using System.Runtime.InteropServices;

namespace WellaVan.Driver.ATMEL_AT42QT1244
{
    /// <summary>
    /// The chip's 110-byte setups block as ATMEL_AT42QT1244_Config marshals it, fields in the order
    /// the Config class reads them; words are little-endian, HCRC is the last two bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ATMEL_AT42QT1244_RawConfig
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public byte[] Threshold;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public byte[] DetectIntegrator;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public byte[] CalibratedFrequencyOffset_1;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public byte[] CalibratedFrequencyOffset_0;
        public byte NegativeRecalDelay;
        public byte DeviceFeatures;
        public byte AwakeTimeout;
        public byte DriftHoldTime;
        public byte DriftSync;
        public UInt16 LowerSignalLimit;
        public byte Acquisition;
        public byte Frequency0;
        public byte Frequency1;
        public byte Frequency2;
        public byte Noise;
        public UInt16 HCRC;
    }
}
