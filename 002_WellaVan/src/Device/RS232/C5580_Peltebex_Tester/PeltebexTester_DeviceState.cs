/*
 * Holds the last known state of a tester device (connection, busy or ready, button, angle and push
 * position) and reports whether a write altered it. Each setter compares the new value with the
 * stored one. On a difference it stores the value and raises the shared change flag; an equal
 * write clears that flag. That flag therefore reflects only the latest write. The angle and push
 * flags are cleared only by their own setters, so they survive writes to other properties.
 */
using WellaVan.Device.Communication;
using WellaVan.Device.RS232.C5580_Peltebex_Tester.CMD;

namespace WellaVan.Device.RS232.C5580_Peltebex_Tester
{
    // Class for device state detecting
    public class PeltebexTester_DeviceState : DeviceState_Base
    {
        /// <summary>
        /// Set or cleared by every setter below, so it records only whether the most recent write
        /// of any property changed its value.
        /// </summary>
        bool _deviceStateChanged = false;

        public override bool DeviceStateChanged
        { get { return AngleChanged || _ButtonPressed || PushPositionChanged || _deviceStateChanged; } }

        bool _deviceConnected = false;

        public override bool DeviceConnected
        {
            get { return _deviceConnected; }
            set
            {
                if (_deviceConnected != value)
                {
                    _deviceConnected = value;
                    _deviceStateChanged = true;
                }
                else
                    _deviceStateChanged = false;
            }
        }

        bool _deviceBusy = false;

        public bool DeviceReady
        {
            get { return !_deviceBusy; }
            set
            {
                // DeviceReady and DeviceBusy share one field, so writing ready as true is the same
                // as writing busy as false and sets the flag in the same cases.
                if (_deviceBusy != (!value))
                {
                    _deviceBusy = !value;
                    _deviceStateChanged = true;
                }
                else
                    _deviceStateChanged = false;
            }
        }

        public bool DeviceBusy
        { get { return _deviceBusy; }
            set
            {
                if (_deviceBusy != value)
                {
                    _deviceBusy = value;
                    _deviceStateChanged = true;
                }
                else
                    _deviceStateChanged = false;
            }
        }


        bool _ButtonPressed = false;

        public bool IsButtonPressed
        {
            get { return _ButtonPressed; }
            set
            {
                if (_ButtonPressed != value)        
                {
                    _ButtonPressed = value;
                    _deviceStateChanged = true;
                }
                else
                    _deviceStateChanged = false;
            }
        }

        bool _angleChanged = false;

        public bool AngleChanged
        {
            get { return _angleChanged; }
        }
        int _currentAngle = 0;

        public int CurrentAngle
        {
            get { return _currentAngle; }
            set
            {
                // For example, with the angle at 0, writing 10 sets both flags; writing 10 again
                // clears both, so DeviceStateChanged drops unless another source still holds it.
                if (_currentAngle != value)        
                {
                    _currentAngle = value;
                    _deviceStateChanged = true;
                    _angleChanged = true;
                }
                else
                {
                    _deviceStateChanged = false;
                    _angleChanged = false;
                }
            }
        }

        bool _pushPositionChanged = false;

        public bool PushPositionChanged
        {
            get { return _pushPositionChanged; }
        }

        /// <summary>
        /// Starts at Down, so a first write of Down reports no change.
        /// </summary>
        ePeltebexTesterPush _currentPushPosition = ePeltebexTesterPush.Down;

        public ePeltebexTesterPush PushPosition
        {
            get { return _currentPushPosition; }
            set
            {
                if (_currentPushPosition != value)
                {
                    _currentPushPosition = value;
                    _deviceStateChanged = true;
                    _pushPositionChanged = true;
                }
                else
                {
                    _deviceStateChanged = false;
                    _pushPositionChanged = false;
                }
            }
        }
    }
}
