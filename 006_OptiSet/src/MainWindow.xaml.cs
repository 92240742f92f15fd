/*
 * Code-behind for a configuration window that reads, edits and writes the settings of one USB HID
 * sensor device matching the VID and PID constants. Three view-model objects feed the controls
 * through bindings: Sensor holds live readings and connection state, Settings holds distances,
 * timers and flags, and Colors holds five LED brushes with their blink values. A USB observer
 * calls CheckConnection on attach and DisconnectTarget on detach, and every device command first
 * calls CheckConnection, which lazily creates the OptDeviceHandler and subscribes its events.
 * Device events copy incoming values into the view models, and UpdateTargetConfig copies them back
 * into the handler's config before a write or export.
 */
using IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface;
using WellaVan.Interface.USB;
using Microsoft.Win32;
using OptiSet.Language;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace OptiSet
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Dependency Properties
        /// <summary>
        /// Min defaults to 0.0 and Max to 150.0; nothing in this class reads or writes either
        /// property.
        /// </summary>
        public static readonly DependencyProperty MinProperty =
            DependencyProperty.Register("Min", typeof(double), typeof(MainWindow), new PropertyMetadata(0.0));
        public double Max
        {
            get { return (double)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }
        public static readonly DependencyProperty MaxProperty =
            DependencyProperty.Register("Max", typeof(double), typeof(MainWindow), new PropertyMetadata(150.0));
        public double Min
        {
            get { return (double)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }
        #endregion

        #region UI Bindings
        /// <summary>
        /// Binds every control to Sensor, Settings or Colors by building a Binding per property.
        /// Each Binding captures the object that the field holds at that moment, so assigning a new
        /// object to Sensor, Settings or Colors later would leave the controls on the old one. It
        /// only works because the field initializers have already run when the constructor calls
        /// it.
        /// </summary>
        private void SetUIBindings()
        {
            try
            {
                Binding newBinding;

                // Sensor bindings set no Mode, so each one uses the default mode of its target
                // property.
                newBinding = new Binding();
                newBinding.Source = Sensor;
                newBinding.Path = new PropertyPath("DistanceValue");
                pBarDistanceVal.SetBinding(RangeBase.ValueProperty, newBinding);

                newBinding = new Binding();
                newBinding.Source = Sensor;
                newBinding.Path = new PropertyPath("LuxValue");
                pBarLuxVal.SetBinding(RangeBase.ValueProperty, newBinding);

                // Bound to the same LuxValue as the progress bar; F0 rounds to no decimals, so a
                // value of 350 shows as "350 lx".
                newBinding = new Binding();
                newBinding.Source = Sensor;
                newBinding.Path = new PropertyPath("LuxValue");
                newBinding.StringFormat = "{0:F0} lx";
                tbLuxValue.SetBinding(TextBlock.TextProperty, newBinding);

                // LEDColor is set in TargetDevice_OnButtonEvent, so this border shows the button
                // state.
                newBinding = new Binding();
                newBinding.Source = Sensor;
                newBinding.Path = new PropertyPath("LEDColor");
                bStatus.SetBinding(Border.BackgroundProperty, newBinding);


                newBinding = new Binding();
                newBinding.Source = Sensor;
                newBinding.Path = new PropertyPath("StatusColor");
                bTargetStatus.SetBinding(Border.BackgroundProperty, newBinding);

                newBinding = new Binding();
                newBinding.Source = Sensor;
                newBinding.Path = new PropertyPath("Status_String");
                tbStatus.SetBinding(TextBlock.TextProperty, newBinding);

                // The range slider's three thumbs map to TriggerOn_mm (Start), TriggerOff_mm
                // (Center) and CleanClearance_mm (End). TwoWay writes slider moves back into
                // Settings.
                newBinding = new Binding();
                newBinding.Source = Settings;
                newBinding.Path = new PropertyPath("TriggerOn_mm");
                newBinding.Mode = BindingMode.TwoWay;
                rSlDistanceSettings.SetBinding(UIElements.RangeSlider.StartProperty, newBinding);

                newBinding = new Binding();
                newBinding.Source = Settings;
                newBinding.Path = new PropertyPath("TriggerOff_mm");
                newBinding.Mode = BindingMode.TwoWay;
                rSlDistanceSettings.SetBinding(UIElements.RangeSlider.CenterProperty, newBinding);

                newBinding = new Binding();
                newBinding.Source = Settings;
                newBinding.Path = new PropertyPath("CleanClearance_mm");
                newBinding.Mode = BindingMode.TwoWay;
                rSlDistanceSettings.SetBinding(UIElements.RangeSlider.EndProperty, newBinding);

                // The text boxes hold the timers in the scaled unit that
                // TargetDevice_OnConfigChangedEvent produces (device value times 10), not in raw
                // device units.
                newBinding = new Binding();
                newBinding.Source = Settings;
                newBinding.Path = new PropertyPath("TimerOn_10ms");
                newBinding.Mode = BindingMode.TwoWay;
                tBTimeOn.SetBinding(TextBox.TextProperty, newBinding);

                newBinding = new Binding();
                newBinding.Source = Settings;
                newBinding.Path = new PropertyPath("TimerOff_10ms");
                newBinding.Mode = BindingMode.TwoWay;
                tBTimeOff.SetBinding(TextBox.TextProperty, newBinding);

                newBinding = new Binding();
                newBinding.Source = Settings;
                newBinding.Path = new PropertyPath("ClearanceAutoholdTime_10ms");
                newBinding.Mode = BindingMode.TwoWay;
                tBTimeClear.SetBinding(TextBox.TextProperty, newBinding);

                // These two check boxes drive flags that UpdateTargetConfig copies into the device
                // config.
                newBinding = new Binding();
                newBinding.Source = Settings;
                newBinding.Path = new PropertyPath("CleanModeFeature");
                newBinding.Mode = BindingMode.TwoWay;
                cBClearMode.SetBinding(ToggleButton.IsCheckedProperty, newBinding);

                newBinding = new Binding();
                newBinding.Source = Settings;
                newBinding.Path = new PropertyPath("OutputInvert");
                newBinding.Mode = BindingMode.TwoWay;
                cBInvertMode.SetBinding(ToggleButton.IsCheckedProperty, newBinding);

                // The five colour pickers write their brushes back into Colors. Their
                // OnSelectionChanged events, hooked in the constructor, send the colours to the
                // device right away.
                newBinding = new Binding();
                newBinding.Source = Colors;
                newBinding.Path = new PropertyPath("IdleColor");
                newBinding.Mode = BindingMode.TwoWay;
                colPick_Idle.SetBinding(UIElements.ColorPicker.SelectedBrushProperty, newBinding);

                newBinding = new Binding();
                newBinding.Source = Colors;
                newBinding.Path = new PropertyPath("ActiveColor");
                newBinding.Mode = BindingMode.TwoWay;
                colPick_Active.SetBinding(UIElements.ColorPicker.SelectedBrushProperty, newBinding);

                newBinding = new Binding();
                newBinding.Source = Colors;
                newBinding.Path = new PropertyPath("OnDelayColor");
                newBinding.Mode = BindingMode.TwoWay;
                colPick_OnDelay.SetBinding(UIElements.ColorPicker.SelectedBrushProperty, newBinding);

                newBinding = new Binding();
                newBinding.Source = Colors;
                newBinding.Path = new PropertyPath("OnColor");
                newBinding.Mode = BindingMode.TwoWay;
                colPick_On.SetBinding(UIElements.ColorPicker.SelectedBrushProperty, newBinding);

                newBinding = new Binding();
                newBinding.Source = Colors;
                newBinding.Path = new PropertyPath("CleanColor");
                newBinding.Mode = BindingMode.TwoWay;
                colPick_Clean.SetBinding(UIElements.ColorPicker.SelectedBrushProperty, newBinding);

                // Blink sliders hold the device's flash byte times 20; UpdateTargetConfig divides
                // by 20 again.
                newBinding = new Binding();
                newBinding.Source = Colors;
                newBinding.Path = new PropertyPath("IdleColor_BlinkFrequency");
                newBinding.Mode = BindingMode.TwoWay;
                slColorOffFrequency.SetBinding(RangeBase.ValueProperty, newBinding);

                newBinding = new Binding();
                newBinding.Source = Colors;
                newBinding.Path = new PropertyPath("ActiveColor_BlinkFrequency");
                newBinding.Mode = BindingMode.TwoWay;
                slColorInFrequency.SetBinding(RangeBase.ValueProperty, newBinding);

                newBinding = new Binding();
                newBinding.Source = Colors;
                newBinding.Path = new PropertyPath("OnDelayColor_BlinkFrequency");
                newBinding.Mode = BindingMode.TwoWay;
                slColorOnDelayFrequency.SetBinding(RangeBase.ValueProperty, newBinding);

                newBinding = new Binding();
                newBinding.Source = Colors;
                newBinding.Path = new PropertyPath("OnColor_BlinkFrequency");
                newBinding.Mode = BindingMode.TwoWay;
                slColorOnFrequency.SetBinding(RangeBase.ValueProperty, newBinding);

                newBinding = new Binding();
                newBinding.Source = Colors;
                newBinding.Path = new PropertyPath("CleanColor_BlinkFrequency");
                newBinding.Mode = BindingMode.TwoWay;
                slColorCleanFrequency.SetBinding(RangeBase.ValueProperty, newBinding);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: SetUIBindings() Failed!\n\n" + ex.Source + "\n\n" + ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        #endregion

        #region Config Event Handler
        /// <summary>
        /// Copies a config received from the device into Settings and Colors, and the bindings then
        /// update the controls. Any exception, such as a colour array shorter than three bytes, is
        /// shown in a message box. Fields set before the failure keep their new values.
        /// </summary>
        private void TargetDevice_OnConfigChangedEvent(object sender, WELVONIX_OptSwitch_DeviceConfig_V2 newConfig)
        {
            try
            {
                Settings.AutoLuxBrightness = newConfig.AutoLuxBrightness;
                Settings.CalibrationSaved = newConfig.CalibrationSaved;
                Settings.CleanModeFeature = newConfig.CleanModeFeature;
                Settings.OutputInvert = newConfig.OutputInvert;
                // Scales timers by 10 for display, so a device value of 25 shows as 250. The
                // ushort cast means a scaled result above 65535 does not fit.
                Settings.TimerOff_10ms = (ushort)(newConfig.TimerOff_10ms * 10);
                Settings.TimerOn_10ms = (ushort)(newConfig.TimerOn_10ms * 10);
                Settings.ClearanceAutoholdTime_10ms = (ushort)(newConfig.ClearanceAutoholdTime_10ms * 10);

                // Distances are copied unscaled, in millimetres.
                Settings.TriggerOff_mm = newConfig.TriggerOff_mm;
                Settings.TriggerOn_mm = newConfig.TriggerOn_mm;
                Settings.CleanClearance_mm = newConfig.CleanClearance_mm;

                // Each colour array is read as R, G, B at indices 0, 1 and 2.
                Colors.IdleColor = new SolidColorBrush(Color.FromRgb(newConfig.Config.ColorOff[0], newConfig.Config.ColorOff[1], newConfig.Config.ColorOff[2]));
                Colors.ActiveColor = new SolidColorBrush(Color.FromRgb(newConfig.Config.ColorIn[0], newConfig.Config.ColorIn[1], newConfig.Config.ColorIn[2]));
                Colors.OnDelayColor = new SolidColorBrush(Color.FromRgb(newConfig.Config.ColorOnDelay[0], newConfig.Config.ColorOnDelay[1], newConfig.Config.ColorOnDelay[2]));
                Colors.OnColor = new SolidColorBrush(Color.FromRgb(newConfig.Config.ColorOn[0], newConfig.Config.ColorOn[1], newConfig.Config.ColorOn[2]));
                Colors.CleanColor = new SolidColorBrush(Color.FromRgb(newConfig.Config.ColorClean[0], newConfig.Config.ColorClean[1], newConfig.Config.ColorClean[2]));

                // ColorFlash indices 0 to 4 map to Idle, Active, OnDelay, On and Clean, the same
                // order the colours use. A flash byte of 3 becomes 60 on the slider.
                Colors.IdleColor_BlinkFrequency = newConfig.Config.ColorFlash[0] * 20;
                Colors.ActiveColor_BlinkFrequency = newConfig.Config.ColorFlash[1] * 20;
                Colors.OnDelayColor_BlinkFrequency = newConfig.Config.ColorFlash[2] * 20;
                Colors.OnColor_BlinkFrequency = newConfig.Config.ColorFlash[3] * 20;
                Colors.CleanColor_BlinkFrequency = newConfig.Config.ColorFlash[4] * 20;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: OnConfigChanged() Failed!\n\n" + ex.Source + "\n\n" + ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// Only stores the value; the progress bar and text block follow through their bindings.
        /// </summary>
        private void TargetDevice_OnLUXEvent(object sender, ushort newLuxValue)
        {
            Sensor.LuxValue = newLuxValue;
        }

        /// <summary>
        /// Any nonzero value counts as pressed and turns the status border light green. Zero sets
        /// the state to not pressed and shows light gray.
        /// </summary>
        private void TargetDevice_OnButtonEvent(object sender, ulong newButtonValue)
        {
            if (newButtonValue != 0)
            {
                Sensor.ButtonState = true;
                Sensor.LEDColor = System.Windows.Media.Brushes.LightGreen;
            }
            else
            {
                Sensor.ButtonState = false;
                Sensor.LEDColor = System.Windows.Media.Brushes.LightGray;
            }
        }
        /// <summary>
        /// Only the first byte is used as the distance. An empty list throws from the indexer, and
        /// this handler does not catch it.
        /// </summary>
        private void TargetDevice_OnTOFEvent(object sender, List<byte> newTOFValues)
        {
            Sensor.DistanceValue = newTOFValues[0];
        }
        #endregion


        /// <summary>
        /// These instances are the binding sources captured by SetUIBindings and must stay the same
        /// objects for the window's lifetime.
        /// </summary>
        public TOF_Sensor_Element Sensor = new TOF_Sensor_Element();
        public TOF_Sensor_Settings Settings = new TOF_Sensor_Settings();
        public TOF_Sensor_ColorSettings Colors = new TOF_Sensor_ColorSettings();

        /// <summary>
        /// Builds the UI, shows the wide logo and hides the two calibration buttons, then wires
        /// bindings, colour-picker events and the USB observer. Observation itself starts only in
        /// Window_Loaded.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            uiLogoWide.ToolTip = "https://www.vendor.example";
            uiLogoWide.Visibility = Visibility.Visible;
            uiLogo.Visibility = Visibility.Collapsed;
            btnCal1.Visibility = Visibility.Collapsed;
            btnCal2.Visibility = Visibility.Collapsed;

            Title = "Vendor YO220800 Config";

            // SetUIBindings runs before the picker events are hooked, so the initial binding of
            // the brushes does not send anything.
            SetUIBindings();
            colPick_Idle.OnSelectionChanged += colorPicker_OnSelectionChanged;
            colPick_Active.OnSelectionChanged += colorPicker_OnSelectionChanged;
            colPick_OnDelay.OnSelectionChanged += colorPicker_OnSelectionChanged;
            colPick_On.OnSelectionChanged += colorPicker_OnSelectionChanged;
            colPick_Clean.OnSelectionChanged += colorPicker_OnSelectionChanged;

            // The observer watches only the one VID/PID pair that CheckConnection also searches
            // for.
            usbDeviceObserver = new USB_Observer();
            usbDeviceObserver.AddObservedDevice(WELVONIX_VID, OPT_Device_PID);
            usbDeviceObserver.OnObservedDeviceAttached += OnObserverAttachedEvent;
            usbDeviceObserver.OnObservedDeviceDetached += OnObserverDetachEvent;
        }

        private const ushort WELVONIX_VID = 0x2225;
        private const ushort OPT_Device_PID = 0x3212;
        /// <summary>
        /// Null means no handler exists. CheckConnection creates it on demand, and DisconnectTarget
        /// resets it to null.
        /// </summary>
        private OptDeviceHandler targetDevice = null;
        private readonly USB_Observer usbDeviceObserver;

        /// <summary>
        /// The VID and PID arguments are ignored, since only one device pair is registered.
        /// </summary>
        private void OnObserverAttachedEvent(object sender, ushort VID, ushort PID)
        {
            CheckConnection();
        }
        private void OnObserverDetachEvent(object sender, ushort VID, ushort PID)
        {
            DisconnectTarget();
        }

        /// <summary>
        /// Marks the sensor as disconnected before disposing, so the UI shows the state even if
        /// disposal throws. Exceptions are swallowed; if Dispose throws, targetDevice keeps its old
        /// handler.
        /// </summary>
        private void DisconnectTarget()
        {
            Sensor.Target_Connected = false;
            try
            {
                if (targetDevice != null)
                {
                    targetDevice.Dispose();
                    Thread.Sleep(10);
                    targetDevice.Dispose();
                    // Clearing the field makes the next CheckConnection build a fresh handler
                    // instead of reusing the disposed one.
                    targetDevice = null;
                }
            }
            catch (Exception) { }

        }

        private void Window_Initialized(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Starting observation here, rather than in the constructor, means attach events arrive
        /// only once the window and its bindings exist.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            usbDeviceObserver.StartUSBObservation();
        }

        /// <summary>
        /// Has the signature of a dependency-property changed callback; apart from rejecting a null
        /// d it does nothing.
        /// </summary>
        public static void OnSelectedBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d == null)
                throw new ArgumentNullException(nameof(d));
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Returns true when a handler exists or can be created, and false when no matching device
        /// is listed or creation throws. With an existing handler it returns true without checking
        /// isConnected. It only re-enables input mapping and refreshes Target_Connected.
        /// </summary>
        private bool CheckConnection()
        {
            if (targetDevice == null)
            {
                try
                {
                    // Takes the first connected HID device whose VID and PID both match; when
                    // several match, the others are ignored.
                    var targetDeviceInfo = WellaVan.HIDInterface.getConnectedDevices().FirstOrDefault(dev => (dev.VID == WELVONIX_VID) && (dev.PID == OPT_Device_PID));
                    if (targetDeviceInfo != null)
                    {
                        if (targetDevice == null)
                        {
                            targetDevice = new OptDeviceHandler(targetDeviceInfo);
                            // Events are subscribed before ReadConfig, so anything the handler
                            // raises during or after that call already reaches these handlers.
                            targetDevice.OnTOFEvent += TargetDevice_OnTOFEvent;
                            targetDevice.OnButtonEvent += TargetDevice_OnButtonEvent;
                            targetDevice.OnLUXEvent += TargetDevice_OnLUXEvent;
                            targetDevice.OnConfigChangedEvent += TargetDevice_OnConfigChangedEvent;
                            targetDevice.OnStatusChangedEvent += TargetDevice_OnStatusChangedEvent;

                            // Reads the config once on first connect. Every later command goes
                            // through the else branch and reads nothing.
                            targetDevice.ReadConfig();
                            targetDevice.isInputMappingEnabled = true;
                            Sensor.Target_Connected = targetDevice.isConnected;
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Connection Error!\n\n" + ex.Source + "\n\n" + ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            else
            {
                // Mapping is set again on each call, so every command re-enables it even if
                // something else turned it off.
                targetDevice.isInputMappingEnabled = true;
                Sensor.Target_Connected = targetDevice.isConnected;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only reacts when the sender is an OptDeviceHandler; any other sender is ignored.
        /// </summary>
        private void TargetDevice_OnStatusChangedEvent(object sender)
        {
            var handler = sender as OptDeviceHandler;
            if (handler != null)
            {
                Sensor.Target_Connected = handler.isConnected;
            }
        }

        /// <summary>
        /// A manual resize in WPF switches SizeToContent to Manual. Setting it back to Height keeps
        /// the height fitted to the content while the width stays where the user dragged it.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SizeToContent = SizeToContent.Height;
        }

        /// <summary>
        /// Builds the LED config from the current brushes before connecting, then sends it only if
        /// CheckConnection succeeds. All five colours are sent each time, not just the one that
        /// changed.
        /// </summary>
        private void SendColorSettings()
        {
            try
            {
                WELVONIX_OptSwitch_LED_Config newConfig = GetCurrentColorSettings();
                if (CheckConnection())
                {
                    targetDevice.SetColor(newConfig);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: SetColor Command Failed!\n\n" + ex.Source + "\n\n" + ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        private void Button_SetLED_Click(object sender, RoutedEventArgs e)
        {
            SendColorSettings();
        }

        /// <summary>
        /// Packs the five brushes into R,G,B bytes in Idle, Active, OnDelay, On, Clean order (15
        /// bytes for five colours) and parses them into a new LED config. On an exception it shows
        /// a message and still returns the config, which stays unparsed.
        /// </summary>
        private WELVONIX_OptSwitch_LED_Config GetCurrentColorSettings()
        {
            WELVONIX_OptSwitch_LED_Config ledConfig = new WELVONIX_OptSwitch_LED_Config();
            try
            {
                List<byte> byteData = new List<byte>();
                // The array is sized by ColorCount but only indices 0 to 4 are filled. Any further
                // entries stay default(Color), with zero RGB bytes.
                Color[] colors = new Color[WELVONIX_OptSwitch_LED_Config.ColorCount];
                // A SolidColorBrush's ToString gives its colour string, for example "#FF00FF00",
                // which ColorConverter parses back into a Color. The alpha channel is dropped
                // below.
                colors[0] = (Color)ColorConverter.ConvertFromString(Colors.IdleColor.ToString());
                colors[1] = (Color)ColorConverter.ConvertFromString(Colors.ActiveColor.ToString());
                colors[2] = (Color)ColorConverter.ConvertFromString(Colors.OnDelayColor.ToString());
                colors[3] = (Color)ColorConverter.ConvertFromString(Colors.OnColor.ToString());
                colors[4] = (Color)ColorConverter.ConvertFromString(Colors.CleanColor.ToString());

                foreach (Color item in colors)
                {
                    byteData.Add(item.R);
                    byteData.Add(item.G);
                    byteData.Add(item.B);
                }
                ledConfig.Parse(byteData.ToArray());
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: GetCurrentColorSettings() Failed!\n\n" + ex.Source + "\n\n" + ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return ledConfig;
        }

        /// <summary>
        /// Shared by all five pickers. The sender is only checked for null, and every change sends
        /// the full colour set.
        /// </summary>
        private void colorPicker_OnSelectionChanged(object sender, SolidColorBrush newColor)
        {
            if (sender == null)
                throw new ArgumentNullException(nameof(sender));

            SendColorSettings();
        }

        /// <summary>
        /// Copies Settings and Colors into the handler's in-memory config and does nothing without
        /// a handler. Callers must run it before WriteConfig or ExportConfig, or those will use
        /// whatever the handler last held.
        /// </summary>
        private void UpdateTargetConfig()
        {
            try
            {
                if (targetDevice != null)
                {
                    targetDevice.Config.AutoLuxBrightness = Settings.AutoLuxBrightness;
                    targetDevice.Config.CalibrationSaved = Settings.CalibrationSaved;
                    targetDevice.Config.CleanModeFeature = Settings.CleanModeFeature;
                    // Reverses the times-10 display scaling with integer division, so 250 becomes
                    // 25 and 255 also becomes 25.
                    targetDevice.Config.ClearanceAutoholdTime_10ms = (ushort)(Settings.ClearanceAutoholdTime_10ms / 10);
                    targetDevice.Config.OutputInvert = Settings.OutputInvert;
                    targetDevice.Config.TimerOff_10ms = (ushort)(Settings.TimerOff_10ms / 10);
                    targetDevice.Config.TimerOn_10ms = (ushort)(Settings.TimerOn_10ms / 10);
                    targetDevice.Config.TriggerOff_mm = Settings.TriggerOff_mm;
                    targetDevice.Config.TriggerOn_mm = Settings.TriggerOn_mm;
                    targetDevice.Config.CleanClearance_mm = Settings.CleanClearance_mm;

                    // Colours come from the same packing that SendColorSettings uses.
                    targetDevice.Config.LEDConfig = GetCurrentColorSettings();



                    // Divides each slider value by 20 and truncates when casting to byte: 60
                    // becomes 3, and 70 (3.5) also becomes 3.
                    targetDevice.Config.Config.ColorFlash[0] = (byte)(Colors.IdleColor_BlinkFrequency / 20d);
                    targetDevice.Config.Config.ColorFlash[1] = (byte)(Colors.ActiveColor_BlinkFrequency / 20d);
                    targetDevice.Config.Config.ColorFlash[2] = (byte)(Colors.OnDelayColor_BlinkFrequency / 20d);
                    targetDevice.Config.Config.ColorFlash[3] = (byte)(Colors.OnColor_BlinkFrequency / 20d);
                    targetDevice.Config.Config.ColorFlash[4] = (byte)(Colors.CleanColor_BlinkFrequency / 20d);

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: UpdateConfig() Failed!\n\n" + ex.Source + "\n\n" + ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        private void Button_GetLED_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CheckConnection())
                {
                    targetDevice.GetColor();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: GetColor Command Failed!\n\n" + ex.Source + "\n\n" + ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// UpdateTargetConfig must come first so the write carries the values shown in the UI.
        /// </summary>
        private void Button_Write_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CheckConnection())
                {
                    UpdateTargetConfig();
                    targetDevice.WriteConfig();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: WriteConfig Command Failed!\n\n" + ex.Source + "\n\n" + ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// The command's outcome reaches the UI only through the handler's events, not through a
        /// return value.
        /// </summary>
        private void btnGetState_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CheckConnection())
                {
                    targetDevice.GetState();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: GetDeviceState Command Failed!\n\n" + ex.Source + "\n\n" + ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// The calibration buttons are collapsed in the constructor, so these handlers run only if
        /// something makes them visible again.
        /// </summary>
        private void btnCal1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CheckConnection())
                {
                    targetDevice.TriggerCalibrationStep1();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: CalibrationStep1 Command Failed!\n\n" + ex.Source + "\n\n" + ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        private void btnCal2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CheckConnection())
                {
                    targetDevice.TriggerCalibrationStep2();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: CalibrationStep2 Command Failed!\n\n" + ex.Source + "\n\n" + ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Disposes the device handler, then stops, unhooks and disposes the USB observer. The two
        /// try blocks are separate so a failure in the first part cannot skip observer cleanup, and
        /// all exceptions are swallowed so closing is never blocked.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (targetDevice != null)
                {
                    targetDevice.Dispose();
                    Thread.Sleep(10);
                    targetDevice.Dispose();
                }
            }
            catch (Exception) { }

            try
            {
                usbDeviceObserver.StopUSBObservation();
                usbDeviceObserver.OnObservedDeviceAttached -= OnObserverAttachedEvent;
                usbDeviceObserver.OnObservedDeviceDetached -= OnObserverDetachEvent;
                usbDeviceObserver.Dispose();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Maps "de-DE" to German and any other value, null included, to "en-US". Sets the resource
        /// culture and the current thread's UI and formatting culture. Other threads keep their
        /// culture, and any exception leaves whatever was already set in place.
        /// </summary>
        public static void SetLanguage(string language)

        {
            string cultureName = "";
            switch (language)
            {
                case "de-DE":
                    cultureName = "de-DE";
                    break;
                default:
                    cultureName = "en-US";
                    break;
            }
            try
            {
                // The resource culture is set first, so a failure in the later steps can leave
                // resources and the thread culture on different languages.
                OptiSet.Language.Resources.Culture = new CultureInfo(cultureName);
                var numberFormat = CultureInfo.CreateSpecificCulture(cultureName).NumberFormat;
                var culture = new CultureInfo(cultureName) { NumberFormat = numberFormat };
                // Dates use dd/MM/yyyy with "/" in both languages; only numbers and strings follow
                // the chosen culture.
                culture.DateTimeFormat.DateSeparator = "/";
                culture.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
                Thread.CurrentThread.CurrentUICulture = culture;
                Thread.CurrentThread.CurrentCulture = culture;

            }
            catch (Exception) { }
        }
        /// <summary>
        /// Switches to English and asks WPF to redraw this window; only the calling thread's
        /// culture changes.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            SetLanguage("en-US");
            this.InvalidateVisual();
        }

        private void slColorOffFrequency_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Re-reads the config from the device. The UI updates only if the handler raises its
        /// config event in response.
        /// </summary>
        private void Button_Read_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CheckConnection())
                {
                    targetDevice.ReadConfig();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: ReadConfig Command Failed!\n\n" + ex.Source + "\n\n" + ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Restores the pickers from the colours in the handler's in-memory LED config, without
        /// reading the device first, and then sends those colours back.
        /// </summary>
        private void Button_ResetLED_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CheckConnection())
                {
                    // GetColor is called for every index up to ColorCount, but only the first five
                    // results are shown.
                    WELVONIX_OptSwitch_LED_Config newConfig = targetDevice.Config.LEDConfig;
                    RGBColor[] newColors = new RGBColor[WELVONIX_OptSwitch_LED_Config.ColorCount];
                    for (int i = 0; i < WELVONIX_OptSwitch_LED_Config.ColorCount; i++)
                    {
                        newColors[i] = newConfig.GetColor(i);
                    }
                    // Assigning Colors updates the pickers through their TwoWay bindings before
                    // the send below.
                    Colors.IdleColor = new SolidColorBrush(Color.FromRgb(newColors[0].R, newColors[0].G, newColors[0].B));
                    Colors.ActiveColor = new SolidColorBrush(Color.FromRgb(newColors[1].R, newColors[1].G, newColors[1].B));
                    Colors.OnDelayColor = new SolidColorBrush(Color.FromRgb(newColors[2].R, newColors[2].G, newColors[2].B));
                    Colors.OnColor = new SolidColorBrush(Color.FromRgb(newColors[3].R, newColors[3].G, newColors[3].B));
                    Colors.CleanColor = new SolidColorBrush(Color.FromRgb(newColors[4].R, newColors[4].G, newColors[4].B));

                    // Sends the restored colours so the device matches the pickers.
                    SendColorSettings();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: ReadConfig Command Failed!\n\n" + ex.Source + "\n\n" + ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void Button_DpiChanged(object sender, DpiChangedEventArgs e)
        {
        }

        /// <summary>
        /// A connected device is required even to export, because the file is written from the
        /// handler's config after UpdateTargetConfig copies the UI values into it.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CheckConnection())
                {
                    UpdateTargetConfig();

                    var dlg = new SaveFileDialog();
                    dlg.Filter = "Config file (*.ocfg)|*.ocfg" +
                        "|All files (*.*)|*.*";
                    dlg.DefaultExt = "*.ocfg";
                    dlg.AddExtension = true;

                    Nullable<bool> result = dlg.ShowDialog();

                    if (result == true)
                    {
                        // Any case counts, so a name ending in .OCFG gets no second extension.
                        if (!dlg.FileName.EndsWith(".ocfg", StringComparison.OrdinalIgnoreCase))
                        {
                            dlg.FileName += ".ocfg";
                        }
                        // A false return shows the localized export error; an exception falls
                        // through to the generic message below.
                        if (!targetDevice.ExportConfig(dlg.FileName))
                        {
                            MessageBox.Show(OptiSet.Language.Resources.file_export_error_message + "!", OptiSet.Language.Resources.file_export_error_caption + "!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: WriteConfig Command Failed!\n\n" + ex.Source + "\n\n" + ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Loads a file into the handler's config and writes it to the device only when
        /// ImportConfig returns true.
        /// </summary>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CheckConnection())
                {
                    // Runs before the import, so any field the file does not set keeps the value
                    // taken from the UI.
                    UpdateTargetConfig();

                    var dlg = new OpenFileDialog();
                    dlg.Filter = "Config file (*.ocfg)|*.ocfg" +
                        "|All files (*.*)|*.*";
                    Nullable<bool> result = dlg.ShowDialog();
                    if (result == true)
                    {
                        // The device gets the imported config right away; the controls change only
                        // if the handler raises its config event.
                        if (targetDevice.ImportConfig(dlg.FileName))
                        {
                            targetDevice.WriteConfig();
                        }
                        else
                        {
                            MessageBox.Show(OptiSet.Language.Resources.file_import_error_message + "!", OptiSet.Language.Resources.file_import_error_caption + "!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception shows the same localized message as a failed import, without
                // exception details.
                MessageBox.Show(OptiSet.Language.Resources.file_import_error_message + "!", OptiSet.Language.Resources.file_import_error_caption + "!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Only sends the command; the window refreshes only if the handler's events report the
        /// reset values.
        /// </summary>
        private void btnFactoryReset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CheckConnection())
                {
                    targetDevice.FactoryReset();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: FactoryReset Command Failed!\n\n" + ex.Source + "\n\n" + ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }



        /// <summary>
        /// A double click opens the product web page through the shell; a failure to start it is
        /// ignored.
        /// </summary>
        private void welvonixLogo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ClickCount 2 means only a double click reacts; single clicks do nothing.
            if (e.ClickCount == 2)
            {

                try
                {
                    System.Diagnostics.Process.Start("https://www.vendor.example/de/online-shop/produktdetails/yo220800");
                }
                catch (Exception){}
            }
        }

        private void Grid_Initialized(object sender, EventArgs e)
        {

        }
    }
}
