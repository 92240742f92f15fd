using WellaVan.Device.Communication;

namespace WellaVan.Device.RS232.C5580_Peltebex
{
    public class PeltebexRotaryKnob_DeviceState : DeviceState_Base
    {
        bool _deviceStateChanged = false;
        bool _deviceConnected = false;

        public override bool DeviceStateChanged
        {
            get { return _deviceStateChanged; }
        }

        public override bool DeviceConnected
        {
            get { return _deviceConnected; }
            set
            {
                _deviceStateChanged = (_deviceConnected != value);
                _deviceConnected = value;
            }
        }
    }
}
