/*
 * Wraps one HID interface path of a USB device behind the WelvonixDevice members. The constructor
 * picks the first interface path matching a fixed vid/pid pattern. It opens an HIDInterface on
 * that path only if the product name ends in P or the user domain contains a fixed text. Connect
 * and Disconnect just attach or detach DataReceived and flip _isConnected. Write pads and sends a
 * report and then raises OnDataSend, Read does one read, and incoming reports lose their first
 * byte before OnDataReceived fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System.Management;

namespace WellaVan.Interface.USB
{
    public class Welvonix_USB_CM_SPW_Device : WelvonixDevice
    {
        #region Attributes
        /// <summary>
        /// Reference to the USB Device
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
        public Welvonix_USB_CM_SPW_Device(WellaVan.HIDInterfaceDetails USBInterface)
        {
            // With a null argument nothing is set, so _device stays null and every member that
            // uses it throws NullReferenceException.
            if (USBInterface != null)
            {
                // The path lookup runs before the product check, so a device without a matching
                // path throws No IOControl Interface Found whether or not it would pass the check.
                _devicePath = Welvonix_USB_CM_SPW_DeviceInterface(USBInterface);

                if (USBInterface.product.Trim().EndsWith("P") || Environment.UserDomainName.Contains("WELVONIX-LOKAL"))
                    _device = new WellaVan.HIDInterface(_devicePath, true);
                else
                    throw new Exception("Missing license! You can use this WELVONIX Lib only with Testdevices and Prototypes");
            }
        }

        /// <summary>
        /// This Fuction finds the Driverinterface for IO Controlling.
        /// The names Regex("vid_07C0").
        /// </summary>
        /// <param name="USBInterface"></param>
        /// <returns></returns>
        private string Welvonix_USB_CM_SPW_DeviceInterface(WellaVan.HIDInterfaceDetails USBInterface)
        {
            foreach (string path in USBInterface.interfacePaths)
            {
                // Case-insensitive and unanchored, so the vid/pid text may sit anywhere in the
                // path; the first matching path in interfacePaths order wins.
                Match Result = Regex.Match(path, @"vid_07C0\&pid_\w{4}", RegexOptions.IgnoreCase);
                if (Result.Success)
                {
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
            // Every call adds another subscription, so calling Connect twice makes each incoming
            // report raise OnDataReceived twice.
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
            // After this the object cannot be reconnected: Connect, DeviceInfo and a second
            // Disconnect throw NullReferenceException.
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
                // When not connected, the call returns without sending anything or raising
                // OnDataSend.
                if (_isConnected)
                {
                    _isBusy = true;
                    // Pads the caller's own list with zeros up to one less than
                    // OutputReportByteLength. With a length of 65, a 3-byte list gains 61 zeros
                    // and 64 bytes are sent. Longer lists are sent unshortened.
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
                                _EventDelegate.DynamicInvoke(new object[] { this, new WellaVan.Device.Communication.DeviceEventArgs.DataEventArgs(Data.ToArray()) });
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

                // Returns an empty list when not connected, rather than throwing.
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
                // Drops the first byte of each report, so 65 bytes in gives 64 out. An empty
                // report makes the array length -1, which throws OverflowException.
                byte[] _TempData = new byte[Data.Length - 1];
                Array.Copy(Data, 1, _TempData, 0, Data.Length - 1);


                if (OnDataReceived != null)
                {
                    for (int cnt = 0; cnt < OnDataReceived.GetInvocationList().Length; cnt++)
                    {
                        Delegate _EventDelegate = (OnDataReceived.GetInvocationList())[cnt];

                        if (_EventDelegate != null)
                            _EventDelegate.DynamicInvoke(new object[] { this, new WellaVan.Device.Communication.DeviceEventArgs.DataEventArgs(_TempData) });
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
