/*
 * Keeps the touch controller's latest known state: connection, busy or ready, calibration versus
 * drawing mode, device info and touch position. Each setter raises change flags only when the
 * value really changes. The communication handler writes these values as replies arrive. It reads
 * TouchPositionChanged and DeviceInfoChanged right after setting position or info to decide which
 * events to raise. DeviceStateChanged combines all flags and clears the shared and info flags when
 * read.
 */
using System;
using System.Drawing;
using WellaVan.Device.Communication;
using WellaVan.Device.RS232.KT18600_Medical_Touchcontroller.Data;


namespace WellaVan.Device.RS232.KT18600_Medical_Touchcontroller
{
    public class MedicalTouchControl_DeviceState : DeviceState_Base
    {
        #region members
        /// <summary>
        /// Shared flag set by the connection, busy, mode and info setters; only reading
        /// DeviceStateChanged clears it.
        /// </summary>
        private bool _deviceStateChanged = false;
        private bool _deviceConnected = false;        
        private bool _deviceBusy = false;      
        private bool _CalibrationMode = false;
        private bool _DrawingMode = false;
        private bool _TouchPositionChanged = false;
        private bool _TouchDetected = false;
        private bool _deviceInfoChanged = false;

        private TouchControlDataSet _deviceInfo = new TouchControlDataSet();
        private Point _currentPoint = new Point(0, 0);


        #endregion

        #region properties

        /// <summary>
        /// Reading this clears the change flag and the device-info flag; the touch flag stays until
        /// the next position is set.
        /// </summary>
        public override bool DeviceStateChanged
        {
            get 
            { 
                // The flags are read first and then cleared. For example, after a new DeviceInfo
                // the first read returns true, and a second read returns true only if the touch
                // flag is still set.
                var stateChanged =( _deviceStateChanged || TouchPositionChanged || DeviceInfoChanged );
                _deviceStateChanged = false;
                _deviceInfoChanged = false;
                return stateChanged;
            }
        }

        public override bool DeviceConnected
        {
            get { return _deviceConnected; }
            set
            {
                // Every setter here only sets the shared change flag; reading DeviceStateChanged
                // clears it, so an unchanged assignment does not hide an earlier change.
                if (_deviceConnected != value)
                {
                    _deviceConnected = value;
                    _deviceStateChanged = true;
                }
            }
        }

        /// <summary>
        /// Ready and Busy share _deviceBusy as opposites: setting DeviceReady to true sets
        /// DeviceBusy to false, and marks a change only if the device was busy.
        /// </summary>
        public bool DeviceReady
        {
            get 
            { 
                return !_deviceBusy; 
            }
            set
            {
                if (_deviceBusy != !value)
                {
                    _deviceBusy = !value;
                    _deviceStateChanged = true;
                }
            }
        }

      
        public bool DeviceBusy
        {
            get { return _deviceBusy; }
            set
            {
                if (_deviceBusy != value)
                {
                    _deviceBusy = value;
                    _deviceStateChanged = true;
                }
            }
        }

        public bool DeviceInCalibrationMode
        {
            get { return _CalibrationMode; }
            set
            {
                // Calibration and drawing modes are kept as opposites once set, so switching
                // calibration on turns drawing off. Both start false, so assigning false to either
                // at start changes nothing and leaves the other false.
                if (value != _CalibrationMode)
                {
                    _CalibrationMode = value;
                    _DrawingMode = !value;
                    _deviceStateChanged = true;
                }
            }
        }

        public bool DeviceInDrawingMode
        {
            get { return _DrawingMode; }
            set
            {
                if (value != _DrawingMode)
                {
                    _DrawingMode = value;
                    _CalibrationMode = !value;
                    _deviceStateChanged = true;
                }
            }
        }

        public bool TouchPositionChanged
        {
            get
            {
                return _TouchPositionChanged;
            }
        }

        public bool TouchDetected
        {
            get
            {
                return _TouchDetected;
            }
        }

        public bool DeviceInfoChanged
        {
            get
            {
                return _deviceInfoChanged;
            }
        }

        public TouchControlDataSet DeviceInfo
        {
            get { return _deviceInfo; }
            set 
            {
                // value must not be null, since CompareTo reads its fields. When CompareTo reports
                // equal, the old object stays stored and the new one is dropped.
                if (_deviceInfo.CompareTo(value) != 0) 
                { 
                    _deviceInfo = value;
                    _deviceInfoChanged = true;
                    _deviceStateChanged = true;
                }
                else
                {
                    // Cleared on an equal assignment, so DeviceInfoChanged reflects only the
                    // latest assignment, which the handler checks right after setting.
                    _deviceInfoChanged = false;
                }
            }
        }

        public Point CurrentTouchPosition
        {
            get { return _currentPoint; }
            set
            {
                // (0,0) counts as pen up: both flags are cleared and the point is stored.
                if (value.X == 0 && value.Y == 0) //pen up event only if one event   
                {
                    _TouchPositionChanged = false;
                    _TouchDetected = false;
                    _currentPoint = value;
                }
                else
                {
                    // Trace: (10,20) after (0,0) sets the changed flag, and the same (10,20) again
                    // clears it. A later (0,0) clears the touch flag too, so the next (10,20)
                    // counts as changed again.
                    if (_currentPoint.X != value.X || _currentPoint.Y != value.Y) // touchposition changed 
                    {
                        _currentPoint = value;
                        _TouchPositionChanged = true;                        
                    }
                    else _TouchPositionChanged = false;
                    _TouchDetected = true;
                }
            }
        }



        #endregion

    }
}
