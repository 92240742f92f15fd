/*
 * Wraps a touch tester HID device that is accepted only by its VID and PID and is reached through
 * its third interface path. Unlike the other USB wrappers, it keeps no connection flag.
 * IsConnected is always true, and Write and Read go to the device whether or not Connect was
 * called. Write and Read use try/finally, so _isBusy is cleared even when the device call throws.
 * Received reports lose their first byte before OnDataReceived fires.
 */
using WellaVan.Device.Communication.DeviceEventArgs;

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Management;

namespace WellaVan.Interface.USB
{
    public class Welvonix_USB_TouchTester_KC20600 : WelvonixDevice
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
        private bool _isBusy = false;
        #endregion

        #region Constructor & Destructor
        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="USBInterface"></param>
        public Welvonix_USB_TouchTester_KC20600(ref WellaVan.HIDInterfaceDetails USBInterface)
        {
            // Only a device matching both the VID and the PID is accepted.
            if (USBInterface.VID == 0x0EEF && USBInterface.PID == 0x01)
                _devicePath = GetDeviceIOInterface(USBInterface);
            else
                throw new System.Exception("Unknown Device");

            // Runs only after the VID/PID check has passed, so an unknown device never gets an
            // HIDInterface.
            _device = new WellaVan.HIDInterface(_devicePath, true);
        }

        private string GetDeviceIOInterface(WellaVan.HIDInterfaceDetails USBInterface)
        {
            // Takes interfacePaths[2] without checking the count, so a device with fewer than
            // three paths throws an index exception here.
            return USBInterface.interfacePaths[2];
        }

        #endregion

        #region Public Functions: Communication

        /// <summary>
        /// Connect to the device!
        /// </summary>
        /// <returns></returns>
        public override bool Connect()
        {
            // Subscribing is all Connect does; calling it twice delivers each report twice.
            _device.dataReceived += DataReceived;
            return true;
        }

        /// <summary>
        /// Disconnect from the device
        /// </summary>
        /// <returns></returns>
        public override bool Disconnect()
        {
            // Unsubscribes before closing and, unlike the other USB wrappers, leaves _device set.
            _device.dataReceived -= DataReceived;
            _device.close();
            return true;
        }

        /// <summary>
        /// Returns true if connected
        /// </summary>
        public override bool IsConnected
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Send data to the device
        /// </summary>
        /// <param name="Data"></param>
        public override void Write(List<byte> Data)
        {
            _isBusy = true;
            try
            {
                // Pads the caller's list in place to OutputReportByteLength - 1 bytes; longer
                // lists are sent as they are.
                for (int i = Data.Count; i < _device.capabilities.OutputReportByteLength - 1; i++)
                    Data.Add(0x00);

                _device.write(Data.ToArray());

                if (OnDataSend != null)
                    OnDataSend(this, new WellaVan.Device.Communication.DeviceEventArgs.DataEventArgs(Data.ToArray()));
            }
            finally
            {
                _isBusy = false;
            }
        }

        /// <summary>
        /// Read Data from device
        /// </summary>
        /// <returns></returns>
        public override List<byte> Read()
        {
            _isBusy = true;
            byte[] _RecData;
            try
            {
                _RecData = _device.read();
            }
            finally
            {
                _isBusy = false;
            }

            // If read throws, the finally still clears _isBusy and this line is never reached.
            return _RecData.ToList<byte>();
        }

        public override event OnDataReceivedEventHandler OnDataReceived;
        private void DataReceived(byte[] Data)
        {
            byte[] _TempData = new byte[Data.Length - 1];
            // A 65-byte report yields 64 bytes; an empty one throws OverflowException when the
            // length becomes -1.
            Array.Copy(Data, 1, _TempData, 0, Data.Length - 1);

            if (OnDataReceived != null)
                OnDataReceived(this, new DataEventArgs(_TempData));
        }

        public override event OnDataSendEventHandler OnDataSend;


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
