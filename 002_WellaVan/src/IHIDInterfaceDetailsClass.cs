using System;
using System.Runtime.InteropServices;

namespace WellaVan
{
    /// <summary>
    /// COM view of HIDInterfaceDetails: the details of one attached USB HID device.
    /// </summary>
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
