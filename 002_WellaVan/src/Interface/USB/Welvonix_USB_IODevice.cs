/*
 * Presents the IO interface of a USB device through the WelvonixDevice members. The constructor
 * selects the interface path whose vid/pid/mi match ends in mi_04. It opens an HIDInterface on it
 * under the same product-name or domain check as the other USB wrappers. Connect and Disconnect
 * only attach or detach DataReceived and set _isConnected. Write pads and sends a report and
 * raises OnDataSend, Read returns one report, and each received report is split into its first
 * byte and the rest before OnDataReceived fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System.Management;

namespace WellaVan.Interface.USB
{
    public class Welvonix_USB_IODevice : WelvonixDevice
    {
        #region Attributes
        /// <summary>
        /// Refernce to the USB Device
        /// </summary>
        private WellaVan.HIDInterface _device;

        /// <summary>
        /// Device Path to the IO Driverinterface
        /// </summary>
        private string _devicePath;
        private bool _isConnected = false;
        private bool _isBusy = false;
        #endregion

        #region Constructor & Destructor

        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="USBInterface"></param>
        public Welvonix_USB_IODevice(WellaVan.HIDInterfaceDetails USBInterface)
        {
            // No null check here, so a null argument throws NullReferenceException inside
            // GetDeviceIOInterface before any device is opened.
            _devicePath = GetDeviceIOInterface(USBInterface);

            if (USBInterface.product.Trim().EndsWith("P") || Environment.UserDomainName.Contains("WELVONIX-LOKAL"))
                _device = new WellaVan.HIDInterface(_devicePath, true);
            else
                throw new Exception("Missing license! You can use this WELVONIX Lib only with Testdevices and Prototypes");
        }

        /// <summary>
        /// This Fuction finds the Driverinterface for IO Controlling.
        /// The names Regex("mi_04").
        /// </summary>
        /// <param name="USBInterface"></param>
        /// <returns></returns>
        private string GetDeviceIOInterface(WellaVan.HIDInterfaceDetails USBInterface)
        {
            foreach (string path in USBInterface.interfacePaths)
            {
                // Only the first match in each path is tested for mi_04. A path whose match reads
                // vid_2225&pid_0001&mi_00 is skipped, and the first path whose match ends in mi_04
                // is returned.
                Match Result = Regex.Match(path, @"vid_2225\&pid_\w{4}\&mi_\d{2}", RegexOptions.IgnoreCase);
                if (Result.Success)
                {
                    if (Result.Groups[0].Value.EndsWith("mi_04"))
                        return path;
                }
            }
            
            throw new Exception("No IOControl Interface Found!");
            
        }

        #endregion

        #region Public Functions: Communication

        /// <summary>
        /// Connect to the device!
        /// </summary>
        /// <returns></returns>
        public override bool Connect()
        {
            // Repeated calls stack subscriptions, so each report is then delivered once per
            // Connect call.
            _device.dataReceived += new WellaVan.HIDInterface.dataReceivedEvent(DataReceived);
            _isConnected = true;
            return true;
        }

        /// <summary>
        /// Disconnect from the device
        /// </summary>
        /// <returns></returns>
        public override bool Disconnect()
        {
            _device.close();
            _device.dataReceived -= new WellaVan.HIDInterface.dataReceivedEvent(DataReceived);
            // Nulls _device, so the instance is unusable afterwards: Connect, DeviceInfo and a
            // second Disconnect throw NullReferenceException.
            _device = null;
            _isConnected = false;
            return true;
        }

        /// <summary>
        /// Returns true if connected
        /// </summary>
        public override bool IsConnected
        {
            get
            {
                return _isConnected;
            }
        }

        /// <summary>
        /// Send data to the device
        /// </summary>
        /// <param name="Data"></param>
        public override event OnDataSendEventHandler OnDataSend;
        public override void Write(List<byte> Data)
        {
            try
            {
                // Nothing is sent or raised when not connected.
                if (_isConnected)
                {
                    _isBusy = true;
                    // Appends zeros to the caller's list until it holds OutputReportByteLength - 1
                    // bytes, so 2 bytes become 64 when that length is 65. The padded bytes are
                    // also what OnDataSend handlers receive.
                    for (int i = Data.Count; i < _device.capabilities.OutputReportByteLength - 1; i++)
                        Data.Add(0x00);

                    //Send Data
                    _device.write(Data.ToArray());

                    //Event Send!
                    if (OnDataSend != null)
                    {
                        for (int cnt = 0; cnt < OnDataSend.GetInvocationList().Length; cnt++)
                        {
                            Delegate _EventDelegate = (OnDataSend.GetInvocationList())[cnt];

                            if (_EventDelegate != null)
                                _EventDelegate.DynamicInvoke(new object[] {this,new WellaVan.Device.Communication.DeviceEventArgs.DataEventArgs(Data.ToArray())});
                        }
                    }

                    _isBusy = false;
                }
            }
            catch (Exception ex)
            {
                _isBusy = false;
                throw ex;
            }
        }

        /// <summary>
        /// Read Data from device
        /// </summary>
        /// <returns></returns>
        public override List<byte> Read()
        {
            try
            {
                if (_isConnected)
                {
                    _isBusy = true;
                    byte[] _RecData = _device.read();
                    _isBusy = false;

                    return _RecData.ToList<byte>();
                }

                // The empty list stands for the not-connected case; no read is attempted.
                return new List<byte>();
            }
            catch (Exception ex)
            {
                _isBusy = false;
                throw ex;
            }
        }


        public override event OnDataReceivedEventHandler OnDataReceived;
        private void DataReceived(byte[] Data)
        {
            try
            {
                // Unlike the other USB wrappers, the first byte is not discarded: it goes to
                // DataEventArgs separately from the remaining bytes. A 65-byte report yields
                // Data[0] plus 64 payload bytes, and an empty report throws OverflowException when
                // the array is sized.
                byte[] _TempData = new byte[Data.Length - 1];
                Array.Copy(Data, 1, _TempData, 0, Data.Length - 1);


                if (OnDataReceived != null)
                {
                    for (int cnt = 0; cnt < OnDataReceived.GetInvocationList().Length; cnt++)
                    {
                        Delegate _EventDelegate = (OnDataReceived.GetInvocationList())[cnt];

                        if (_EventDelegate != null)
                            _EventDelegate.DynamicInvoke(new object[] { this, new WellaVan.Device.Communication.DeviceEventArgs.DataEventArgs(Data[0],_TempData) });
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public override event OnConnectionLostEventHandler OnConnectionLost;
        #endregion

        #region Public Functions: MISC
        /// <summary>
        /// Returns device info
        /// </summary>
        public WellaVan.HIDInterfaceDetails DeviceInfo
        {
            get
            {
                return _device.productInfo;
            }
        }

        public override bool IsBusy
        {
            get
            {
                return _isBusy;
            }
        }

        #endregion//Public Functions: MISC
    }
}
