// Stand-in for the HIDP_CAPS struct of the Windows HID API (hid.dll, HidP_GetCaps): the capabilities
// of one HID interface, with only the fields 002's callers read.
using System;

namespace WellaVan
{
    public struct HIDP_CAPS
    {
        public UInt16 Usage;
        public UInt16 UsagePage;
        public UInt16 InputReportByteLength;
        public UInt16 OutputReportByteLength;
        public UInt16 NumberInputDataIndices;
    }
}
