/*
 * Holds the descriptive data of one USB HID device and exposes it to COM clients: its string
 * descriptors, vendor and product IDs, report byte lengths, version number and interface paths.
 * The public fields are filled in from outside. The explicit interface methods only read them
 * back, and the path list is copied into a new array on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace WellaVan
{
    [Guid("69F0AF4D-7A92-40B3-A159-A49C1F8C8792")]
    [ComVisible(true)]
    public class HIDInterfaceDetails : IHIDInterfaceDetailsClass
    {
        #region Members

        /// <summary>
        /// Strings start empty rather than null, so ToString and the serial number length checks in
        /// Welvonix_USB_Device can read them before they are filled.
        /// </summary>
        public String manufacturer = "";
        public String product = "";
        public String serialNumber = "";
        public String configuration = "";
        public UInt16 VID = 0;
        public UInt16 PID = 0;
        public String devicePath = "";
        /// <summary>
        /// Counts the entries in interfacePaths, so it follows that list whenever paths are added
        /// or removed.
        /// </summary>
        public int Device_EP_Count { get { return interfacePaths.Count; } }
        public int IN_reportByteLength = 0;
        public int OUT_reportByteLength = 0;
        public UInt16 versionNumber = 0;
        /// <summary>
        /// One entry per HID interface path. Welvonix_USB_Device uses the count to decide whether a
        /// path must carry an &amp;mi_ interface suffix.
        /// </summary>
        public List<String> interfacePaths = new List<String>();
        
        #endregion

        #region Methodes

        /// <summary>
        /// Joins manufacturer, configuration, both IDs as four upper-case hex digits and the serial
        /// number. For example, manufacturer M, configuration C, VID 8741, PID 0x3201 and serial S
        /// give "M: C [2225 - 3201] - S".
        /// </summary>
        public override String ToString()
        {
            String outStr = "";

            if (manufacturer.Length > 8)
                outStr = manufacturer + ": " + configuration + " [" + VID.ToString("X4") + " - " + PID.ToString("X4") + "] - " + serialNumber;
            else
                outStr = manufacturer + ": " + configuration + " [" + VID.ToString("X4") + " - " + PID.ToString("X4") + "] - " + serialNumber;

            return outStr;
        }

        #region Interface Support
        String IHIDInterfaceDetailsClass.getDevicePath()
        {
            return devicePath;
        }

        int IHIDInterfaceDetailsClass.getDevice_EP_Count()
        {
            return Device_EP_Count;
        }

        String[] IHIDInterfaceDetailsClass.getInterfacePaths()
        {
            // ToArray hands the COM caller its own array, so changing the returned array leaves
            // interfacePaths untouched.
            return interfacePaths.ToArray();
        }

        int IHIDInterfaceDetailsClass.getIN_ReportByteLength()
        {
            return IN_reportByteLength;
        }

        String IHIDInterfaceDetailsClass.getManufacturer()
        {
            return manufacturer;
        }

        String IHIDInterfaceDetailsClass.getConfiguration()
        {
            return configuration;
        }

        int IHIDInterfaceDetailsClass.getOUT_ReportByteLength()
        {
            return OUT_reportByteLength;
        }

        UInt16 IHIDInterfaceDetailsClass.getPID()
        {
            return PID;
        }

        String IHIDInterfaceDetailsClass.getProduct()
        {
            return product;
        }

        String IHIDInterfaceDetailsClass.getSerialNumber()
        {
            return serialNumber;
        }

        UInt16 IHIDInterfaceDetailsClass.getVersionNumber()
        {
            return versionNumber;
        }

        UInt16 IHIDInterfaceDetailsClass.getVID()
        {
            return VID;
        }

        /// <summary>
        /// COM clients get the same text as the class's own ToString override.
        /// </summary>
        String IHIDInterfaceDetailsClass.ToString()
        {
            String outStr = "";

            if (manufacturer.Length > 8)
                outStr = manufacturer + ": " + configuration + " [" + VID.ToString("X4") + " - " + PID.ToString("X4") + "] - " + serialNumber;
            else
                outStr = manufacturer + ": " + configuration + " [" + VID.ToString("X4") + " - " + PID.ToString("X4") + "] - " + serialNumber;

            return outStr;
        }
        #endregion

        #endregion
    }
}
