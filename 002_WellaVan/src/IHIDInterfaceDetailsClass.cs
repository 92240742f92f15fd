using System;
using System.Runtime.InteropServices;

namespace WellaVan
{
    /// <summary>
    /// COM view of HIDInterfaceDetails: the details of one attached USB HID device.
    /// </summary>
    [Guid("2E0C4B7A-5D31-4F6E-9A82-7C14D3B95E60")]
    [ComVisible(true)]
    public interface IHIDInterfaceDetailsClass
    {
        String getDevicePath();
        int getDevice_EP_Count();
        String[] getInterfacePaths();
        int getIN_ReportByteLength();
        String getManufacturer();
        String getConfiguration();
        int getOUT_ReportByteLength();
        UInt16 getPID();
        String getProduct();
        String getSerialNumber();
        UInt16 getVersionNumber();
        UInt16 getVID();
        String ToString();
    }
}
