/*
 * Opens one interface of a USB HID device with vendor ID 0x2225 or 0x12CB, and sends, reads and
 * dispatches reports through it. A constructor picks the interface path by testing each path's HID
 * capabilities and a vendor/product regex, records which hardware family matched, and opens an
 * HIDInterface on that path. Connect subscribes to incoming reports and marks the device connected
 * and idle. Write and Read share a static lock and a busy flag, and a failed transfer marks the
 * device disconnected and raises OnConnectionLost. Received reports fan out to each handler on its
 * own task, and Disconnect or Dispose unsubscribes and closes the device.
 */
using System;
using System.Collections.Generic;
using WellaVan.Interface;
using WellaVan.Device.Communication.DeviceEventArgs;
using System.Text.RegularExpressions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WellaVan
{
    public class Welvonix_USB_Device : WelvonixDevice, IDisposable
    {
        /// <summary>
        /// Stays null when no matching path was found. In that case Connect returns false, and
        /// Write, Read and DeviceInfo cannot be used.
        /// </summary>
        private HIDInterface _device;
        /// <summary>
        /// Static, so capability queries made by isTargetInterfacePath run one at a time across all
        /// threads and instances.
        /// </summary>
        private static object isInterfaceAvailableLock = new Object();
        /// <summary>
        /// Static, so reads and writes of every instance in the process are serialized, not just
        /// those on the same device.
        /// </summary>
        private static object deviceReadWriteLock = new Object();


        /// <summary>
        /// Reports whether one path belongs to the requested interface type. It reads the path's
        /// HID capabilities, tests the usage page, usage and report sizes that type expects, then
        /// requires matchString to match the path text. Any exception, for example from a path
        /// whose capabilities cannot be read, yields false.
        /// </summary>
        private static Boolean isTargetInterfacePath(String devicePath, eWELVONIX_USB_Device_TargetInterface TargetInterface, UInt16 VendorID, String matchString)
        {
            try
            {
                HIDP_CAPS tCaps;

                lock (isInterfaceAvailableLock)
                {
                    tCaps = HIDInterface.getTargetCapabilities(devicePath);
                }

                switch (TargetInterface)
                {
                    case eWELVONIX_USB_Device_TargetInterface.IF_GameControl:
                        {
                            // Usage page 1 with usage 4 or 5; no report sizes are checked for this
                            // type.
                            if (tCaps.UsagePage == 1 && (tCaps.Usage == 4 || tCaps.Usage == 5))
                            {
                                // The regex is built on each call from matchString. IgnoreCase
                                // lets vid_2225 match an upper-case VID_2225 in the path.
                                Regex vidPIDRegex = new Regex(matchString, RegexOptions.IgnoreCase);
                                Match matchVPR = vidPIDRegex.Match(devicePath);

                                if (matchVPR.Success)
                                {
                                    return true;
                                }
                            }
                        }
                        break;

                    case eWELVONIX_USB_Device_TargetInterface.IF_Generic_Report:
                        {
                            // Example: a path with usage page 1, usage 0, 8-byte input and output
                            // reports and 448 input data indices passes. One with 5-byte reports
                            // fails here but may pass the IF_IO_Control case.
                            if (tCaps.UsagePage == 1 && tCaps.Usage == 0 && tCaps.InputReportByteLength == 8 && tCaps.OutputReportByteLength == 8 && tCaps.NumberInputDataIndices == 448)
                            {
                                Regex vidPIDRegex = new Regex(matchString, RegexOptions.IgnoreCase);
                                Match matchVPR = vidPIDRegex.Match(devicePath);

                                if (matchVPR.Success)
                                {
                                    return true;
                                }
                            }
                        }
                        break;

                    case eWELVONIX_USB_Device_TargetInterface.IF_IO_Control:
                        {
                            if (tCaps.UsagePage == 1 && tCaps.Usage == 0 && tCaps.InputReportByteLength == 5 && tCaps.OutputReportByteLength == 5 && tCaps.NumberInputDataIndices == 32)
                            {
                                Regex vidPIDRegex = new Regex(matchString, RegexOptions.IgnoreCase);
                                Match matchVPR = vidPIDRegex.Match(devicePath);

                                if (matchVPR.Success)
                                {
                                    return true;
                                }
                            }
                        }
                        break;

                    case eWELVONIX_USB_Device_TargetInterface.IF_Command:
                        {
                            // Usage page 65535 with 65-byte reports in both directions; the usage
                            // itself is not checked for this type.
                            if (tCaps.UsagePage == 65535 && tCaps.InputReportByteLength == 65 && tCaps.OutputReportByteLength == 65)
                            {
                                Regex vidPIDRegex = new Regex(matchString, RegexOptions.IgnoreCase);
                                Match matchVPR = vidPIDRegex.Match(devicePath);

                                if (matchVPR.Success)
                                {
                                    return true;
                                }
                            }
                        }
                        break;

                    case eWELVONIX_USB_Device_TargetInterface.IF_LED_Control:
                        {
                            if (tCaps.UsagePage == 8 && tCaps.Usage == 75)
                            {
                                // Accepts three size layouts: no input report with a 3- or 5-byte
                                // output report, or 3-byte reports both ways. A 5-byte input
                                // report is left to IF_LED_Status.
                                if ((tCaps.InputReportByteLength == 0 && (tCaps.OutputReportByteLength == 3 || tCaps.OutputReportByteLength == 5)) || (tCaps.InputReportByteLength == 3 && tCaps.OutputReportByteLength == 3))
                                {
                                    Regex vidPIDRegex = new Regex(matchString, RegexOptions.IgnoreCase);
                                    Match matchVPR = vidPIDRegex.Match(devicePath);

                                    if (matchVPR.Success)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                        break;

                    case eWELVONIX_USB_Device_TargetInterface.IF_ButtonControl:
                        {
                            // Only the input report length is checked; any output length is
                            // accepted.
                            if (tCaps.UsagePage == 9 && tCaps.Usage == 0 && tCaps.InputReportByteLength == 5)
                            {
                                Regex vidPIDRegex = new Regex(matchString, RegexOptions.IgnoreCase);
                                Match matchVPR = vidPIDRegex.Match(devicePath);

                                if (matchVPR.Success)
                                {
                                    return true;
                                }
                            }
                        }
                        break;

                    case eWELVONIX_USB_Device_TargetInterface.IF_LED_Status:
                        {
                            // Unlike IF_LED_Control, this type requires 5-byte input and output
                            // reports.
                            if (tCaps.UsagePage == 8 && tCaps.Usage == 75 && tCaps.InputReportByteLength == 5 && tCaps.OutputReportByteLength == 5)
                            {
                                Regex vidPIDRegex = new Regex(matchString, RegexOptions.IgnoreCase);
                                Match matchVPR = vidPIDRegex.Match(devicePath);

                                if (matchVPR.Success)
                                {
                                    return true;
                                }
                            }
                        }
                        break;

                    // An interface type without a case here is never reported as available.
                    default:
                        return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            // Reached when the capability test or the regex failed for a type that has a case.
            return false;
        }

        /// <summary>
        /// Checks whether a device exposes the given interface type without opening it. It builds
        /// the regex from the vendor ID and path count, and returns false at once for any other
        /// vendor. It then tries every interface path and finally the device path.
        /// </summary>
        public static Boolean isInterfaceAvailable(HIDInterfaceDetails USBInterface, eWELVONIX_USB_Device_TargetInterface TargetInterface)
        {
            Boolean isTargetInterfaceAvailable = false;
            String matchString = "";

            // Exactly one path needs only vid_XXXX&pid_XXXX. Zero or several paths also require
            // &mi_ and two digits, as in "vid_2225&pid_3201&mi_02".
            if (USBInterface.interfacePaths.Count == 1)
            {
                if (USBInterface.VID == 8741) // 0x2225
                {
                    // The escaped ampersand matches a literal &. \w{4} accepts any four word
                    // characters as the product ID, so every PID of this vendor matches.
                    matchString = @"vid_2225\&pid_\w{4}";
                }
                else
                {
                    if (USBInterface.VID == 4811) // 0x12cb
                    {
                        matchString = @"vid_12cb\&pid_\w{4}";
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                if (USBInterface.VID == 8741) // 0x2225
                {
                    matchString = @"vid_2225\&pid_\w{4}\&mi_\d{2}";
                }
                else
                {
                    if (USBInterface.VID == 4811) // 0x12cb
                    {
                        matchString = @"vid_12cb\&pid_\w{4}\&mi_\d{2}";
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            // Check all paths
            if (USBInterface.interfacePaths.Count > 0)
            {
                // Stops at the first matching path, so later paths are not queried.
                foreach (String devicePath in USBInterface.interfacePaths)
                {
                    isTargetInterfaceAvailable = isTargetInterfacePath(devicePath, TargetInterface, USBInterface.VID, matchString);
                    if (isTargetInterfaceAvailable)
                        break;
                }
            }

            // Special check, just if no path is available
            if (!isTargetInterfaceAvailable)
            {
                // Reached when no interface path matched or the list was empty. It applies the
                // same regex and capability tests to devicePath.
                if (!String.IsNullOrEmpty(USBInterface.devicePath))
                {
                    isTargetInterfaceAvailable = isTargetInterfacePath(USBInterface.devicePath, TargetInterface, USBInterface.VID, matchString);
                }
            }

            return isTargetInterfaceAvailable;
        }

        /// <summary>
        /// Set by whichever path lookup succeeded in the constructor; stays Unknown when none did.
        /// </summary>
        public eWELVONIX_USB_Device_TargetHardware Target_Hardware { get { return _target; } }

        public eWELVONIX_USB_Device_TargetInterface Target_IF_Type { get { return _interfaceType; } }

        private eWELVONIX_USB_Device_TargetHardware _target = eWELVONIX_USB_Device_TargetHardware.Unknown;
        /// <summary>
        /// IF_Command unless the constructor stores another requested type.
        /// </summary>
        private eWELVONIX_USB_Device_TargetInterface _interfaceType = eWELVONIX_USB_Device_TargetInterface.IF_Command;
        // Stores the device state (Busy / Idle)
        private Boolean _isBusy = false;
        /// <summary>
        /// Held by Disconnect and by the whole of DataReceived, so a disconnect waits until the
        /// handler tasks of a report in progress have finished.
        /// </summary>
        private object thisLock = new Object();
        private object _ConnectedStateLock = new Object();
        private object setBusyLock = new Object();
        private Boolean disposed = false;
        private String _devicePath = "";
        private Boolean _isTargetConnected = false;
        /// <summary>
        /// Checked together with _isTargetConnected before received reports are dispatched. Connect
        /// sets it and Disconnect clears it.
        /// </summary>
        private Boolean _rxEnabled = false;

        /// <summary>
        /// Opens the requested interface type of a device with vendor ID 0x2225 or 0x12CB; any
        /// other vendor throws "No WELVONIX Device!". Each type is looked up only when the serial
        /// number is longer than 10 characters or the PID lies between 0x3200 and 0x32FF.
        /// IF_LED_Control also accepts PID 0x1D00.
        /// </summary>
        public Welvonix_USB_Device(HIDInterfaceDetails USBInterface, eWELVONIX_USB_Device_TargetInterface TargetInterface)
        {
            if (USBInterface.VID == 0x2225 || USBInterface.VID == 0x12CB)
            {
                // Stored before the lookup; only the default case below replaces it with
                // IF_Command.
                _interfaceType = TargetInterface;

                switch (TargetInterface)
                {
                    case eWELVONIX_USB_Device_TargetInterface.IF_GameControl:
                        // Example: PID 0x3210 with a 6-character serial passes the range test. PID
                        // 0x3300 with the same serial does not, so no lookup is made.
                        if (USBInterface.serialNumber.Length > 10 || (USBInterface.PID > 0x31FF && USBInterface.PID < 0x3300)) _devicePath = GetDeviceInterfaceSTM32_GameController(USBInterface);
                        break;

                    case eWELVONIX_USB_Device_TargetInterface.IF_IO_Control:
                        if (USBInterface.serialNumber.Length > 10 || (USBInterface.PID > 0x31FF && USBInterface.PID < 0x3300)) _devicePath = GetDeviceInterfaceSTM32_IO_Control(USBInterface);
                        break;

                    case eWELVONIX_USB_Device_TargetInterface.IF_Generic_Report:
                        if (USBInterface.serialNumber.Length > 10 || (USBInterface.PID > 0x31FF && USBInterface.PID < 0x3300)) _devicePath = GetDeviceInterfaceSTM32_Generic_Report(USBInterface);
                        break;

                    case eWELVONIX_USB_Device_TargetInterface.IF_LED_Control:
                        if ((USBInterface.serialNumber.Length > 10 || (USBInterface.PID > 0x31FF && USBInterface.PID < 0x3300)) || USBInterface.PID == 0x1D00) _devicePath = GetDeviceInterfaceSTM32_LED_Control(USBInterface);
                        break;

                    case eWELVONIX_USB_Device_TargetInterface.IF_ButtonControl:
                        if (USBInterface.serialNumber.Length > 10 || (USBInterface.PID > 0x31FF && USBInterface.PID < 0x3300)) _devicePath = GetDeviceInterfaceSTM32_Button_Control(USBInterface);
                        break;

                    case eWELVONIX_USB_Device_TargetInterface.IF_LED_Status:
                        if (USBInterface.serialNumber.Length > 10 || (USBInterface.PID > 0x31FF && USBInterface.PID < 0x3300)) _devicePath = GetDeviceInterfaceSTM32_LED_Status(USBInterface);
                        break;

                    // Covers IF_Command and any type without its own case. When neither the serial
                    // nor the PID condition holds, it uses the lookup that marks the target
                    // ATMEL_ATMega instead of the STM32 one.
                    default:
                        _interfaceType = eWELVONIX_USB_Device_TargetInterface.IF_Command;
                        if (USBInterface.serialNumber.Length > 10 || (USBInterface.PID > 0x31FF && USBInterface.PID < 0x3300)) _devicePath = GetDeviceInterfaceSTM32(USBInterface);
                        else _devicePath = GetDeviceIOInterface(USBInterface);
                        break;
                }

                // A null path, returned when no interface matched, skips opening. _device stays
                // null and the constructor returns normally.
                if (_devicePath != null)
                {
                    try
                    {
                        // Failures while opening are rethrown as the generic "No WELVONIX Device!"
                        // exception, so the original exception is not passed on.
                        _device = new HIDInterface(_devicePath, true);
                        // The serial number and configuration from the enumerated details are
                        // copied onto the opened device's productInfo, which DeviceInfo later
                        // returns.
                        _device.productInfo.serialNumber = USBInterface.serialNumber;
                        _device.productInfo.configuration = USBInterface.configuration;
                        _rxEnabled = true;
                    }
                    catch (Exception)
                    {
                        throw new Exception("No WELVONIX Device!");
                    }

                    // An interface that opens without error but reports itself not connected is
                    // also rejected.
                    if (!_device.deviceConnected) throw new Exception("No WELVONIX Device!");
                }
            }
            else
            {
                throw new Exception("No WELVONIX Device!");
            }
        }

        /// <summary>
        /// Opens the command interface only. It uses the same vendor check and the same STM32 or
        /// ATmega choice as the default case of the other constructor.
        /// </summary>
        public Welvonix_USB_Device(HIDInterfaceDetails USBInterface)
        {
            if (USBInterface.VID == 0x2225 || USBInterface.VID == 0x12CB)
            {
                _interfaceType = eWELVONIX_USB_Device_TargetInterface.IF_Command;

                if (USBInterface.serialNumber.Length > 10 || (USBInterface.PID > 0x31FF && USBInterface.PID < 0x3300)) _devicePath = GetDeviceInterfaceSTM32(USBInterface);
                else _devicePath = GetDeviceIOInterface(USBInterface);

                if (_devicePath != null)
                {
                    try
                    {
                        _device = new HIDInterface(_devicePath, true);
                        _device.productInfo.serialNumber = USBInterface.serialNumber;
                        _device.productInfo.configuration = USBInterface.configuration;
                        _rxEnabled = true;
                    }
                    catch (Exception)
                    {
                        throw new Exception("No WELVONIX Device!");
                    }

                    if (!_device.deviceConnected) throw new Exception("No WELVONIX Device!");
                }
            }
            else
            {
                throw new Exception("No WELVONIX Device!");
            }
        }

        /// <summary>
        /// Returns the first path with usage page 65535 and 65-byte input and output reports whose
        /// text matches the vendor regex, and marks the target ATMEL_ATMega. Returns null when no
        /// path matches. Unlike the STM32 lookups, the regex runs on every path before the
        /// capability test.
        /// </summary>
        private String GetDeviceIOInterface(HIDInterfaceDetails USBInterface)
        {
            String matchString = "";

            // More than one path requires the &mi_ suffix; one path or none uses the plain vid/pid
            // pattern.
            if (USBInterface.interfacePaths.Count > 1)
            {
                if (USBInterface.VID == 8741) // 0x2225
                {
                    matchString = @"vid_2225\&pid_\w{4}\&mi_\d{2}";
                }
                else
                {
                    if (USBInterface.VID == 4811) // 0x12cb
                    {
                        matchString = @"vid_12cb\&pid_\w{4}\&mi_\d{2}";
                    }
                    else
                    {
                        // Only the constructors call this, and they reject other vendors first;
                        // here it returns the still-empty string.
                        return matchString;
                    }
                }
            }
            else
            {
                if (USBInterface.VID == 8741) // 0x2225
                {
                    matchString = @"vid_2225\&pid_\w{4}";
                }
                else
                {
                    if (USBInterface.VID == 4811) // 0x12cb
                    {
                        matchString = @"vid_12cb\&pid_\w{4}";
                    }
                    else
                    {
                        return matchString;
                    }
                }
            }

            foreach (String devicePath in USBInterface.interfacePaths)
            {
                HIDP_CAPS tCaps = HIDInterface.getTargetCapabilities(devicePath);

                Regex vidPIDRegex = new Regex(matchString, RegexOptions.IgnoreCase);
                Match matchVPR = vidPIDRegex.Match(devicePath);

                if (tCaps.UsagePage == 65535 && tCaps.InputReportByteLength == 65 && tCaps.OutputReportByteLength == 65)
                {
                    if (matchVPR.Success)
                    {
                        _target = eWELVONIX_USB_Device_TargetHardware.ATMEL_ATMega;
                        return devicePath;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same command-interface test as GetDeviceIOInterface, but marks the target STM32; returns
        /// null when no path matches.
        /// </summary>
        private String GetDeviceInterfaceSTM32(HIDInterfaceDetails USBInterface)
        {
            String matchString = "";

            if (USBInterface.interfacePaths.Count > 1)
            {
                if (USBInterface.VID == 8741) // 0x2225
                {
                    matchString = @"vid_2225\&pid_\w{4}\&mi_\d{2}";
                }
                else
                {
                    if (USBInterface.VID == 4811) // 0x12cb
                    {
                        matchString = @"vid_12cb\&pid_\w{4}\&mi_\d{2}";
                    }
                    else
                    {
                        return matchString;
                    }
                }
            }
            else
            {
                if (USBInterface.VID == 8741) // 0x2225
                {
                    matchString = @"vid_2225\&pid_\w{4}";
                }
                else
                {
                    if (USBInterface.VID == 4811) // 0x12cb
                    {
                        matchString = @"vid_12cb\&pid_\w{4}";
                    }
                    else
                    {
                        return matchString;
                    }
                }
            }

            foreach (String devicePath in USBInterface.interfacePaths)
            {
                HIDP_CAPS tCaps = HIDInterface.getTargetCapabilities(devicePath);

                if (tCaps.UsagePage == 65535 && tCaps.InputReportByteLength == 65 && tCaps.OutputReportByteLength == 65)
                {
                    Regex vidPIDRegex = new Regex(matchString, RegexOptions.IgnoreCase);
                    Match matchVPR = vidPIDRegex.Match(devicePath);

                    if (matchVPR.Success)
                    {
                        _target = eWELVONIX_USB_Device_TargetHardware.STM32;
                        return devicePath;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the first path with usage page 1 and usage 4 or 5 that matches the vendor regex,
        /// marking the target STM32. Returns null otherwise.
        /// </summary>
        private String GetDeviceInterfaceSTM32_GameController(HIDInterfaceDetails USBInterface)
        {
            String matchString = "";

            if (USBInterface.interfacePaths.Count > 1)
            {
                if (USBInterface.VID == 8741) // 0x2225
                {
                    matchString = @"vid_2225\&pid_\w{4}\&mi_\d{2}";
                }
                else
                {
                    if (USBInterface.VID == 4811) // 0x12cb
                    {
                        matchString = @"vid_12cb\&pid_\w{4}\&mi_\d{2}";
                    }
                    else
                    {
                        return matchString;
                    }
                }
            }
            else
            {
                if (USBInterface.VID == 8741) // 0x2225
                {
                    matchString = @"vid_2225\&pid_\w{4}";
                }
                else
                {
                    if (USBInterface.VID == 4811) // 0x12cb
                    {
                        matchString = @"vid_12cb\&pid_\w{4}";
                    }
                    else
                    {
                        return matchString;
                    }
                }
            }


            foreach (String devicePath in USBInterface.interfacePaths)
            {
                HIDP_CAPS tCaps = HIDInterface.getTargetCapabilities(devicePath);

                if (tCaps.UsagePage == 1 && (tCaps.Usage == 4 || tCaps.Usage == 5))
                {
                    Regex vidPIDRegex = new Regex(matchString, RegexOptions.IgnoreCase);
                    Match matchVPR = vidPIDRegex.Match(devicePath);

                    if (matchVPR.Success)
                    {
                        _target = eWELVONIX_USB_Device_TargetHardware.STM32;
                        return devicePath;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same search using the IF_IO_Control capabilities from isTargetInterfacePath: usage page
        /// 1, usage 0, 5-byte reports both ways and 32 input data indices.
        /// </summary>
        private String GetDeviceInterfaceSTM32_IO_Control(HIDInterfaceDetails USBInterface)
        {
            String matchString = "";

            if (USBInterface.interfacePaths.Count > 1)
            {
                if (USBInterface.VID == 8741) // 0x2225
                {
                    matchString = @"vid_2225\&pid_\w{4}\&mi_\d{2}";
                }
                else
                {
                    if (USBInterface.VID == 4811) // 0x12cb
                    {
                        matchString = @"vid_12cb\&pid_\w{4}\&mi_\d{2}";
                    }
                    else
                    {
                        return matchString;
                    }
                }
            }
            else
            {
                if (USBInterface.VID == 8741) // 0x2225
                {
                    matchString = @"vid_2225\&pid_\w{4}";
                }
                else
                {
                    if (USBInterface.VID == 4811) // 0x12cb
                    {
                        matchString = @"vid_12cb\&pid_\w{4}";
                    }
                    else
                    {
                        return matchString;
                    }
                }
            }

            foreach (String devicePath in USBInterface.interfacePaths)
            {
                HIDP_CAPS tCaps = HIDInterface.getTargetCapabilities(devicePath);

                if (tCaps.UsagePage == 1 && tCaps.Usage == 0 && tCaps.InputReportByteLength == 5 && tCaps.OutputReportByteLength == 5 && tCaps.NumberInputDataIndices == 32)
                {
                    Regex vidPIDRegex = new Regex(matchString, RegexOptions.IgnoreCase);
                    Match matchVPR = vidPIDRegex.Match(devicePath);

                    if (matchVPR.Success)
                    {
                        _target = eWELVONIX_USB_Device_TargetHardware.STM32;
                        return devicePath;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same three LED report layouts as the IF_LED_Control case of
        /// isTargetInterfacePath, so a path with 5-byte input and output reports is not chosen
        /// here.
        /// </summary>
        private String GetDeviceInterfaceSTM32_LED_Control(HIDInterfaceDetails USBInterface)
        {
            String matchString = "";

            if (USBInterface.interfacePaths.Count > 1)
            {
                if (USBInterface.VID == 8741) // 0x2225
                {
                    matchString = @"vid_2225\&pid_\w{4}\&mi_\d{2}";
                }
                else
                {
                    if (USBInterface.VID == 4811) // 0x12cb
                    {
                        matchString = @"vid_12cb\&pid_\w{4}\&mi_\d{2}";
                    }
                    else
                    {
                        return matchString;
                    }
                }
            }
            else
            {
                if (USBInterface.VID == 8741) // 0x2225
                {
                    matchString = @"vid_2225\&pid_\w{4}";
                }
                else
                {
                    if (USBInterface.VID == 4811) // 0x12cb
                    {
                        matchString = @"vid_12cb\&pid_\w{4}";
                    }
                    else
                    {
                        return matchString;
                    }
                }
            }


            foreach (String devicePath in USBInterface.interfacePaths)
            {
                HIDP_CAPS tCaps = HIDInterface.getTargetCapabilities(devicePath);

                if (tCaps.UsagePage == 8 && tCaps.Usage == 75 && ((tCaps.InputReportByteLength == 0 && (tCaps.OutputReportByteLength == 3 || tCaps.OutputReportByteLength == 5)) || (tCaps.InputReportByteLength == 3 && tCaps.OutputReportByteLength == 3)))
                {
                    Regex vidPIDRegex = new Regex(matchString, RegexOptions.IgnoreCase);
                    Match matchVPR = vidPIDRegex.Match(devicePath);

                    if (matchVPR.Success)
                    {
                        _target = eWELVONIX_USB_Device_TargetHardware.STM32;
                        return devicePath;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Picks the first path with usage page 9, usage 0 and a 5-byte input report that matches
        /// the vendor regex.
        /// </summary>
        private String GetDeviceInterfaceSTM32_Button_Control(HIDInterfaceDetails USBInterface)
        {
            String matchString = "";

            if (USBInterface.interfacePaths.Count > 1)
            {
                if (USBInterface.VID == 8741) // 0x2225
                {
                    matchString = @"vid_2225\&pid_\w{4}\&mi_\d{2}";
                }
                else
                {
                    if (USBInterface.VID == 4811) // 0x12cb
                    {
                        matchString = @"vid_12cb\&pid_\w{4}\&mi_\d{2}";
                    }
                    else
                    {
                        return matchString;
                    }
                }
            }
            else
            {
                if (USBInterface.VID == 8741) // 0x2225
                {
                    matchString = @"vid_2225\&pid_\w{4}";
                }
                else
                {
                    if (USBInterface.VID == 4811) // 0x12cb
                    {
                        matchString = @"vid_12cb\&pid_\w{4}";
                    }
                    else
                    {
                        return matchString;
                    }
                }
            }

            foreach (String devicePath in USBInterface.interfacePaths)
            {
                HIDP_CAPS tCaps = HIDInterface.getTargetCapabilities(devicePath);

                if (tCaps.UsagePage == 9 && tCaps.Usage == 0 && tCaps.InputReportByteLength == 5)
                {
                    Regex vidPIDRegex = new Regex(matchString, RegexOptions.IgnoreCase);
                    Match matchVPR = vidPIDRegex.Match(devicePath);

                    if (matchVPR.Success)
                    {
                        _target = eWELVONIX_USB_Device_TargetHardware.STM32;
                        return devicePath;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Picks a path on usage page 8, usage 75 whose reports are 5 bytes in both directions.
        /// </summary>
        private String GetDeviceInterfaceSTM32_LED_Status(HIDInterfaceDetails USBInterface)
        {
            String matchString = "";

            if (USBInterface.interfacePaths.Count > 1)
            {
                if (USBInterface.VID == 8741) // 0x2225
                {
                    matchString = @"vid_2225\&pid_\w{4}\&mi_\d{2}";
                }
                else
                {
                    if (USBInterface.VID == 4811) // 0x12cb
                    {
                        matchString = @"vid_12cb\&pid_\w{4}\&mi_\d{2}";
                    }
                    else
                    {
                        return matchString;
                    }
                }
            }
            else
            {
                if (USBInterface.VID == 8741) // 0x2225
                {
                    matchString = @"vid_2225\&pid_\w{4}";
                }
                else
                {
                    if (USBInterface.VID == 4811) // 0x12cb
                    {
                        matchString = @"vid_12cb\&pid_\w{4}";
                    }
                    else
                    {
                        return matchString;
                    }
                }
            }

            foreach (String devicePath in USBInterface.interfacePaths)
            {
                HIDP_CAPS tCaps = HIDInterface.getTargetCapabilities(devicePath);

                if (tCaps.UsagePage == 8 && tCaps.Usage == 75 && tCaps.InputReportByteLength == 5 && tCaps.OutputReportByteLength == 5)
                {
                    Regex vidPIDRegex = new Regex(matchString, RegexOptions.IgnoreCase);
                    Match matchVPR = vidPIDRegex.Match(devicePath);

                    if (matchVPR.Success)
                    {
                        _target = eWELVONIX_USB_Device_TargetHardware.STM32;
                        return devicePath;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Picks the path on usage page 1, usage 0 with 8-byte reports and 448 input data indices.
        /// </summary>
        private String GetDeviceInterfaceSTM32_Generic_Report(HIDInterfaceDetails USBInterface)
        {
            String matchString = "";

            if (USBInterface.interfacePaths.Count > 1)
            {
                if (USBInterface.VID == 8741) // 0x2225
                {
                    matchString = @"vid_2225\&pid_\w{4}\&mi_\d{2}";
                }
                else
                {
                    if (USBInterface.VID == 4811) // 0x12cb
                    {
                        matchString = @"vid_12cb\&pid_\w{4}\&mi_\d{2}";
                    }
                    else
                    {
                        return matchString;
                    }
                }
            }
            else
            {
                if (USBInterface.VID == 8741) // 0x2225
                {
                    matchString = @"vid_2225\&pid_\w{4}";
                }
                else
                {
                    if (USBInterface.VID == 4811) // 0x12cb
                    {
                        matchString = @"vid_12cb\&pid_\w{4}";
                    }
                    else
                    {
                        return matchString;
                    }
                }
            }


            foreach (String devicePath in USBInterface.interfacePaths)
            {
                HIDP_CAPS tCaps = HIDInterface.getTargetCapabilities(devicePath);

                if (tCaps.UsagePage == 1 && tCaps.Usage == 0 && tCaps.InputReportByteLength == 8 && tCaps.OutputReportByteLength == 8 && tCaps.NumberInputDataIndices == 448)
                {
                    Regex vidPIDRegex = new Regex(matchString, RegexOptions.IgnoreCase);
                    Match matchVPR = vidPIDRegex.Match(devicePath);

                    if (matchVPR.Success)
                    {
                        _target = eWELVONIX_USB_Device_TargetHardware.STM32;
                        return devicePath;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Matches on the vendor regex alone, without reading capabilities. It returns the first
        /// path whose text matches, or null.
        /// </summary>
        private String GetDeviceInterfaceSTM32Bootloader(HIDInterfaceDetails USBInterface)
        {
            String matchString = "";

            if (USBInterface.interfacePaths.Count > 1)
            {
                if (USBInterface.VID == 8741) // 0x2225
                {
                    matchString = @"vid_2225\&pid_\w{4}\&mi_\d{2}";
                }
                else
                {
                    if (USBInterface.VID == 4811) // 0x12cb
                    {
                        matchString = @"vid_12cb\&pid_\w{4}\&mi_\d{2}";
                    }
                    else
                    {
                        return matchString;
                    }
                }
            }
            else
            {
                if (USBInterface.VID == 8741) // 0x2225
                {
                    matchString = @"vid_2225\&pid_\w{4}";
                }
                else
                {
                    if (USBInterface.VID == 4811) // 0x12cb
                    {
                        matchString = @"vid_12cb\&pid_\w{4}";
                    }
                    else
                    {
                        return matchString;
                    }
                }
            }

            foreach (String devicePath in USBInterface.interfacePaths)
            {
                Regex vidPIDRegex = new Regex(matchString, RegexOptions.IgnoreCase);
                Match matchVPR = vidPIDRegex.Match(devicePath);

                if (matchVPR.Success)
                {
                    _target = eWELVONIX_USB_Device_TargetHardware.STM32;
                    return devicePath;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true at once when already connected, and false only when the constructor left
        /// _device null. Otherwise it marks the device connected before subscribing, so a report
        /// arriving right after subscription passes the connected check in DataReceived.
        /// </summary>
        public override Boolean Connect()
        {
            if (!IsConnected)
            {
                if (_device != null)
                {
                    SetConnectionState(true);
                    _device.dataReceived += new HIDInterface.dataReceivedEvent(DataReceived);
                    _rxEnabled = true;
                    // Clears any busy state left from earlier use, so the first Write does not
                    // wait.
                    SetBusy(false);
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Always returns true, including when _device is null. The connected flag is cleared first
        /// so DataReceived stops dispatching; then the handler is removed and the device is closed.
        /// </summary>
        public override Boolean Disconnect()
        {
            lock (thisLock)
            {
                if (_device != null)
                {
                    SetConnectionState(false);
                    SetBusy(false);
                    // A new delegate for the same method and target compares equal, so this
                    // removes the one added in Connect.
                    _device.dataReceived -= new HIDInterface.dataReceivedEvent(DataReceived);
                    _rxEnabled = false;
                    _device.close();
                }
            }

            return true;
        }

        private void SetConnectionState(Boolean isConnectedState)
        {
            lock (_ConnectedStateLock)
            {
                _isTargetConnected = isConnectedState;
            }
        }

        /// <summary>
        /// Read without taking the lock; only writes go through _ConnectedStateLock.
        /// </summary>
        public override bool IsConnected
        {
            get
            {
                return _isTargetConnected;
            }
        }

        #region Lost Connection Event

        public override event OnConnectionLostEventHandler OnConnectionLost;

        #endregion

        #region Write Data

        /// <summary>
        /// Copies the list to an array and sends it through the array overload.
        /// </summary>
        public override void Write(List<Byte> Data)
        {
            Write(Data.ToArray());
        }

        /// <summary>
        /// Waits until no other transfer is marked busy, then sends Data as one report. Data
        /// shorter than the output report length minus one is zero-padded: with a 65-byte report, 3
        /// bytes become a 64-byte buffer. Longer data goes out unchanged.
        /// </summary>
        public void Write(Byte[] Data)
        {
            while (IsBusy)
            {
                Thread.Sleep(1);
            }

            SetBusy(true);
            try
            {
                // Two callers may both have seen the flag clear; the lock keeps their transfers
                // apart.
                lock (deviceReadWriteLock)
                {
                    if (Data.Length < _device.capabilities.OutputReportByteLength - 1)
                    {
                        Byte[] paddedData = new byte[_device.capabilities.OutputReportByteLength - 1];
                        Array.Copy(Data, paddedData, Data.Length);
                        _device.write(paddedData);
                    }
                    else
                    {
                        _device.write(Data);
                    }
                }
            }
            catch (Exception lostE)
            {
                // A failed write marks the device disconnected and raises OnConnectionLost before
                // the exception is passed on. The finally block still clears the busy flag.
                SetConnectionState(false);
                if (OnConnectionLost != null) OnConnectionLost(this);
                throw lostE;
            }
            finally
            {
                SetBusy(false);
            }

            // Raised with the caller's unpadded data, and only when the write succeeded.
            if (OnDataSend != null) OnDataSend(this, new DataEventArgs(Data));
        }

        #endregion

        #region Read Data

        /// <summary>
        /// Unlike Write, does not wait for the busy flag. It sets the flag, reads one report under
        /// the shared lock and returns its bytes, or an empty list when the read gives null.
        /// Failures are handled as in Write.
        /// </summary>
        public override List<Byte> Read()
        {
            SetBusy(true);
            Byte[] data = null;

            try
            {
                lock (deviceReadWriteLock)
                {
                    data = _device.read();
                }
            }
            catch (Exception lostE)
            {
                SetConnectionState(false);
                if (OnConnectionLost != null) OnConnectionLost(this);
                throw lostE;
            }
            finally
            {
                SetBusy(false);
            }

            if (data != null)
            {
                return data.ToList<byte>();
            }
            else
            {
                return new List<byte>();
            }
        }

        #endregion

        #region Receive Data

        public override event OnDataReceivedEventHandler OnDataReceived;

        /// <summary>
        /// Called by the device for each incoming report while the subscription from Connect is
        /// active, and dispatches only while the device is connected and reception is enabled. The
        /// first byte becomes the event's first argument and the rest its payload: a 65-byte report
        /// yields Data[0] and 64 payload bytes.
        /// </summary>
        private void DataReceived(byte[] Data)
        {
            lock (thisLock)
            {
                if (_isTargetConnected && _rxEnabled)
                {
                    List<Task> taskList = new List<Task>();

                    try
                    {
                        if (OnDataReceived != null)
                        {
                            // Call any asynchronously
                            foreach (OnDataReceivedEventHandler yourEvent in OnDataReceived.GetInvocationList().Cast<OnDataReceivedEventHandler>())
                            {
                                try
                                {
                                        // An empty or null Data throws here on the first handler,
                                        // before any task is started. The inner catch then raises
                                        // OnConnectionLost.
                                        byte[] payload = new byte[Data.Length - 1];
                                        Array.Copy(Data, 1, payload, 0, Data.Length - 1);

                                        // Create new task to run in background
                                        DataEventArgs EventArgs = new DataEventArgs(Data[0], payload);
                                        if (yourEvent != null)
                                        taskList.Add(Task.Factory.StartNew(() =>
                                            {
                                                try
                                                {
                                                    yourEvent.DynamicInvoke(this, EventArgs);
                                                }
                                                catch (Exception) { }
                                            }));

                                }
                                catch (Exception lostE)
                                {
                                    if (OnConnectionLost != null) OnConnectionLost(this);
                                    throw lostE;
                                }
                            }
                        }
                    }

                    catch (Exception)
                    {
                        // Any failure while starting tasks ends dispatch of this report without
                        // waiting for tasks already started.
                        return;
                    }

                    // Blocks while holding thisLock until every handler task ends, so a slow
                    // handler delays both the next report and Disconnect.
                    Task.WaitAll(taskList.ToArray());
                }
            }
        }

        #endregion

        #region Busy State
        
        public override event OnDataSendEventHandler OnDataSend;

        /// <summary>
        /// Reads and replaces the opened device's productInfo. It throws when no device was opened
        /// or after Dispose set _device to null.
        /// </summary>
        public HIDInterfaceDetails DeviceInfo
        {
            get
            {
                return _device.productInfo;
            }
            set
            {
                _device.productInfo = value;
            }
        }

        /// <summary>
        /// Read without the lock. Write polls it before taking the shared read/write lock.
        /// </summary>
        public override Boolean IsBusy
        {
            get
            {
                return _isBusy;
            }
        }

        /// <summary>
        /// Sets the flag under setBusyLock; the test before assigning only skips the write when the
        /// value is unchanged.
        /// </summary>
        private void SetBusy(Boolean BusyState)
        {
            lock (setBusyLock)
            {
                if (BusyState != _isBusy)
                {
                    if (BusyState)
                    {
                        // indicate that send task is running
                        _isBusy = true;
                    }
                    else
                    {
                        _isBusy = false;
                    }
                }
            }
        }
        #endregion

        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from calling Dispose(false) again; the disposed flag would make
            // that call do nothing anyway.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs its body once, from Dispose with disposing true or from the finalizer with false.
        /// Both paths clear busy, disconnect and drop the device, and exceptions during that are
        /// ignored so disposal completes.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            // Only dispose once!
            if (!disposed)
            {
                try
                {
                    SetBusy(false);
                    if (_device != null)
                    {
                        Disconnect();
                    }

                    // Dropping the reference makes any later Connect return false.
                    _device = null;
                }
                catch (Exception)
                {
                }

                if (disposing)
                {
                }

                // Set even when disconnecting threw, so a second call does nothing.
                disposed = true;
            }
        }

        /// <summary>
        /// Runs only when Dispose was not called, and closes the device through Dispose(false).
        /// </summary>
        ~Welvonix_USB_Device()
        {
            Dispose(false);
        }
    }
}
