/*
 * Bindable view models for one sensor element: its switching settings, its LED colors with blink
 * timing, and its live readings with connection status. The settings classes keep values in device
 * units (10 ms or 20 ms steps) and expose them in milliseconds; their setters divide and truncate,
 * and their getters multiply back. Setters in the settings classes notify only on a real change,
 * while the reading properties notify on every assignment. Brushes are frozen when assigned so
 * bound views can use them from any thread.
 */
using System;
using System.ComponentModel;
using IxvoLia;
using IxvoLia.WelvonixDecoder32_Communication;
using IxvoLia.WelvonixDecoder32_Communication.CMD;
using OptiSet;
using System.Windows.Media;

namespace OptiSet
{
    public class TOF_Sensor_Settings : INotifyPropertyChanged
    {
        /// <summary>
        /// One stored timer unit equals 10 ms; the timer properties read and write milliseconds.
        /// </summary>
        const int TimeScalingFaktor_ms = 10;

        private bool _CleanModeFeature = false;
        private byte _CleanClearance_mm = 120;
        /// <summary>
        /// Stored in 10 ms units, so the default 200 reads as 2000 through its property.
        /// </summary>
        private UInt16 _ClearanceAutoholdTime_10ms = 200;

        private bool _OutputInvert = false;
        private byte _TriggerOn_mm = 20;
        private byte _TriggerOff_mm = 50;
        /// <summary>
        /// The default of 10 units reads as 100 ms, as does _TimerOff_10ms.
        /// </summary>
        private UInt16 _TimerOn_10ms = 10;
        private UInt16 _TimerOff_10ms = 10;
        private bool _AutoLuxBrightness = false;

        private bool _CalibrationSaved = false;
        private eTOF_Element_CalibrationStatus _calibrationStatus = eTOF_Element_CalibrationStatus.None;

        /// <summary>
        /// Plain settings raise PropertyChanged only when the value differs, so writing back the
        /// same value from a binding raises nothing.
        /// </summary>
        public bool CleanModeFeature { get => _CleanModeFeature; set { if (_CleanModeFeature != value) { _CleanModeFeature = value;OnPropertyChanged("CleanModeFeature"); } } }
        public byte CleanClearance_mm { get => _CleanClearance_mm; set { if (_CleanClearance_mm != value) { _CleanClearance_mm = value; OnPropertyChanged("CleanClearance_mm"); } } }

        public bool OutputInvert { get => _OutputInvert; set { if(_OutputInvert != value) { _OutputInvert = value;OnPropertyChanged("OutputInvert"); } } }

        /// <summary>
        /// TriggerOn_mm and TriggerOff_mm are bytes, so each ranges from 0 to 255 mm; no order
        /// between them is enforced here.
        /// </summary>
        public byte TriggerOn_mm { get => _TriggerOn_mm; set { if (_TriggerOn_mm != value) { _TriggerOn_mm = value;OnPropertyChanged("TriggerOn_mm"); } } }

        public byte TriggerOff_mm { get => _TriggerOff_mm; set { if (_TriggerOff_mm != value) { _TriggerOff_mm = value; OnPropertyChanged("TriggerOff_mm"); } } }

        /// <summary>
        /// The setter divides by 10, drops any remainder and clamps to 1023 units; the getter
        /// multiplies by 10. For example, 1234 stores 123 and reads back 1230, while 20000 clamps
        /// to 1023 and reads 10230. Inputs that differ by less than 10 ms can map to the same unit
        /// and then raise nothing.
        /// </summary>
        public UInt16 TimerOn_10ms { get => (UInt16)(_TimerOn_10ms * TimeScalingFaktor_ms);  set { UInt16 tmp = (UInt16)(value / TimeScalingFaktor_ms); if (tmp > 1023) { tmp = 1023; }if (_TimerOn_10ms != tmp) { _TimerOn_10ms = tmp; OnPropertyChanged("TimerOn_10ms"); } } }

        /// <summary>
        /// Same conversion and clamp as TimerOn_10ms, so the largest value it can hold is 10230 ms.
        /// </summary>
        public UInt16 TimerOff_10ms { get => (UInt16)(_TimerOff_10ms * TimeScalingFaktor_ms); set { UInt16 tmp = (UInt16)(value / TimeScalingFaktor_ms); if (tmp > 1023) { tmp = 1023; } if (_TimerOff_10ms != tmp) { _TimerOff_10ms = tmp;OnPropertyChanged("TimerOff_10ms"); } } }

        /// <summary>
        /// Same conversion and 1023-unit clamp; the default reads as 2000 ms.
        /// </summary>
        public UInt16 ClearanceAutoholdTime_10ms { get => (UInt16)(_ClearanceAutoholdTime_10ms * TimeScalingFaktor_ms); set { UInt16 tmp = (UInt16)(value / TimeScalingFaktor_ms); if (tmp > 1023) { tmp = 1023; } if (_ClearanceAutoholdTime_10ms != tmp) { _ClearanceAutoholdTime_10ms = tmp;OnPropertyChanged("ClearanceAutoholdTime_10ms"); } } }

        public bool AutoLuxBrightness { get => _AutoLuxBrightness; set { if(_AutoLuxBrightness != value) { _AutoLuxBrightness = value;OnPropertyChanged("AutoLuxBrightness"); } } }

        public TOF_Sensor_Settings()
        {

        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copying the handler to a local keeps a listener that unsubscribes between the check and
        /// the call from causing a null call. Names passed in must match the property names for
        /// bindings to update.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public bool CalibrationSaved
        {
            get 
            {
                return _CalibrationSaved;
            }
            // Notifies only on a change, like the other settings.
            set
            {
                if(_CalibrationSaved != value)
                {
                    _CalibrationSaved = value;OnPropertyChanged("CalibrationSaved");
                }
            } 
        }
    }


    public class TOF_Sensor_ColorSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// One stored blink unit equals 20 ms; each *_BlinkFrequency property exposes the stored
        /// byte times 20.
        /// </summary>
        const int BlinkScalingFactor_ms = 20;
        /// <summary>
        /// All colors start as the shared LightGray brush, which is already frozen.
        /// </summary>
        private SolidColorBrush _IdleColor = Brushes.LightGray;

        private SolidColorBrush _ActiveColor = Brushes.LightGray;

        private SolidColorBrush _OnColor = Brushes.LightGray;

        private SolidColorBrush _OnDelayColor = Brushes.LightGray;

        private SolidColorBrush _CleanColor = Brushes.LightGray;

        private byte _IdleColor_BlinkFrequency = 0;
        private byte _ActiveColor_BlinkFrequency = 0;
        private byte _OnColor_BlinkFrequency = 0;
        private byte _OnDelayColor_BlinkFrequency = 0;
        private byte _CleanColor_BlinkFrequency = 0;

        public SolidColorBrush IdleColor 
        { 
            get => _IdleColor; 
            // Compares by reference, so a new brush of the same color still notifies. The value
            // must not be null because Freeze is called on it, and afterwards the caller can no
            // longer change that brush.
            set 
            { 
                if(_IdleColor != value) 
                {
                    _IdleColor = value;
                    _IdleColor.Freeze();
                    OnPropertyChanged("IdleColor"); 
                } 
            } 
        }

        public double IdleColor_BlinkFrequency 
        {
            get => _IdleColor_BlinkFrequency * BlinkScalingFactor_ms;
            // Divides by 20, drops the fraction and stores a byte. For example, 250 gives 12.5,
            // stores 12 and reads back 240. A byte covers 0 to 5100 ms in 20 ms steps.
            set 
            {
                byte tmp = (byte)(value/BlinkScalingFactor_ms);
                if(_IdleColor_BlinkFrequency != tmp) 
                {  
                    _IdleColor_BlinkFrequency = tmp; 
                    OnPropertyChanged("IdleColor_BlinkFrequency"); 
                } 
            } 
        }

        public SolidColorBrush ActiveColor 
        { 
            get => _ActiveColor; 
            // Same reference comparison and freeze as IdleColor.
            set 
            { 
                if(_ActiveColor != value) 
                {
                    _ActiveColor = value;
                    _ActiveColor.Freeze();
                    OnPropertyChanged("ActiveColor"); 
                } 
            } 
        }
        public double ActiveColor_BlinkFrequency 
        {
            get => _ActiveColor_BlinkFrequency * BlinkScalingFactor_ms;
            // Same 20 ms conversion as IdleColor_BlinkFrequency; 100 stores 5 and reads 100.
            set 
            {
                byte tmp = (byte)(value / BlinkScalingFactor_ms);
                if(_ActiveColor_BlinkFrequency != tmp) 
                {  
                    _ActiveColor_BlinkFrequency = tmp; 
                    OnPropertyChanged("ActiveColor_BlinkFrequency"); 
                } 
            } 
        }

        public SolidColorBrush OnColor 
        { 
            get => _OnColor; 
            // Same rule as IdleColor: the value must be non-null and is frozen on assignment.
            set 
            { 
                if(_OnColor != value) 
                {
                    _OnColor = value;
                    _OnColor.Freeze();
                    OnPropertyChanged("OnColor"); 
                } 
            } 
        }
        public double OnColor_BlinkFrequency 
        {
            get => _OnColor_BlinkFrequency * BlinkScalingFactor_ms;
            // Same 20 ms truncation; 39 stores 1 and reads back 20.
            set 
            {
                byte tmp = (byte)(value / BlinkScalingFactor_ms);
                if(_OnColor_BlinkFrequency != tmp) 
                {  
                    _OnColor_BlinkFrequency = tmp; 
                    OnPropertyChanged("OnColor_BlinkFrequency"); 
                } 
            } 
        }

        public SolidColorBrush OnDelayColor 
        { 
            get => _OnDelayColor; 
            // Same reference check and freeze as the other color setters.
            set 
            { 
                if(_OnDelayColor != value) 
                { 
                    _OnDelayColor = value;
                    _OnDelayColor.Freeze();
                    OnPropertyChanged("OnDelayColor"); 
                } 
            } 
        }
        public double OnDelayColor_BlinkFrequency 
        {
            get => _OnDelayColor_BlinkFrequency * BlinkScalingFactor_ms;
            // Same conversion; any input below 20 stores 0 and reads back 0.
            set 
            {
                byte tmp = (byte)(value / BlinkScalingFactor_ms);
                if(_OnDelayColor_BlinkFrequency != tmp) 
                { 
                    _OnDelayColor_BlinkFrequency = tmp; 
                    OnPropertyChanged("OnDelayColor_BlinkFrequency"); 
                } 
            } 
        }

        public SolidColorBrush CleanColor 
        { 
            get => _CleanColor; 
            // Same rule as the other colors: notifies on a new reference and freezes it.
            set 
            { 
                if(_CleanColor != value) 
                { 
                    _CleanColor = value;
                    _CleanColor.Freeze();
                    OnPropertyChanged("CleanColor"); 
                } 
            } 
        }
        public double CleanColor_BlinkFrequency 
        {
            get => _CleanColor_BlinkFrequency * BlinkScalingFactor_ms;
            // Same 20 ms conversion as the other blink properties.
            set 
            {
                byte tmp = (byte)(value / BlinkScalingFactor_ms);
                if(_CleanColor_BlinkFrequency != tmp) 
                { 
                    _CleanColor_BlinkFrequency = tmp; 
                    OnPropertyChanged("CleanColor_BlinkFrequency"); 
                } 
            } 
        }

        public TOF_Sensor_ColorSettings()
        {
            
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    /// <summary>
    /// Holds the live readings and connection display of one sensor for binding.
    /// </summary>
    public class TOF_Sensor_Element : INotifyPropertyChanged
    {
        private double _TOF_Distance_mm = 0;
        private double _TOF_Lux = 0;
        private Boolean _TOF_ButtonState = false;
        private System.Windows.Media.Brush _LEDColor = Brushes.LightGray;
        private bool _TOF_Connected = false;
        private string _TOF_StatusString = OptiSet.Language.Resources.status_lbl_connection_not_connected;
        private Brush _StatusColor = Brushes.LightGray;

        public bool Target_Connected
        {
            get
            {
                return _TOF_Connected;
            }
            // On a change it also sets StatusColor and Status_String through their properties, so
            // those raise their own notifications before Target_Connected does.
            set
            {
                if(_TOF_Connected != value)
                {
                    _TOF_Connected = value;
                    if (value) 
                    {
                        StatusColor = Brushes.LightGreen;
                        Status_String = OptiSet.Language.Resources.status_lbl_connection_connected;
                    }
                    else
                    {
                        StatusColor = Brushes.LightGray;
                        Status_String = OptiSet.Language.Resources.status_lbl_connection_not_connected;
                    }
                    
                    OnPropertyChanged("Target_Connected");
                }
            }
        }

        public string Status_String
        {
            get
            {
                return _TOF_StatusString;
            }
            set
            {
                // string.Compare handles a null on either side without throwing, so a null status
                // can be set and replaced.
                if (string.Compare(_TOF_StatusString, value) != 0 )
                {
                    _TOF_StatusString = value;
                    OnPropertyChanged("Status_String");
                }
            }
        }
        public Brush StatusColor 
        { 
            get => _StatusColor;
            // The value must be non-null, since it is frozen so views on other threads can use it.
            set 
            { 
                if (_StatusColor != value)
                {
                    _StatusColor = value;
                    _StatusColor.Freeze();
                    OnPropertyChanged("StatusColor"); 
                } 
            }
        }

        public double DistanceValue
        {
            get 
            { 
                return _TOF_Distance_mm; 
            }
            // Notifies on every assignment, even of an unchanged value, so each reading refreshes
            // its bindings; LuxValue and ButtonState behave the same way.
            set
            {
                _TOF_Distance_mm = value;
                OnPropertyChanged("DistanceValue");
            }
        }

        public double LuxValue
        {
            get 
            { 
                return _TOF_Lux; 
            }
            set
            {
                _TOF_Lux = value;
                OnPropertyChanged("LuxValue");
            }
        }

        public bool ButtonState
        {
            get 
            { 
                return _TOF_ButtonState; 
            }
            set
            {
                _TOF_ButtonState = value;
                OnPropertyChanged("ButtonState");
            }
        }

        public Brush LEDColor
        {
            get
            {
                return _LEDColor;
            }
            // Freezes and notifies on every assignment, without comparing, so the value must be
            // non-null.
            set
            {
                _LEDColor = value;
                _LEDColor.Freeze();
                OnPropertyChanged("LEDColor");
            }
        }

        public TOF_Sensor_Element()
        {

        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if(handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }

}
