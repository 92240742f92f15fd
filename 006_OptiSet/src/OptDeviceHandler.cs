/*
 * Wraps one USB HID device that may expose two interfaces: a game-control interface that streams
 * input reports, and a command interface for configuration, LED, status and calibration requests.
 * The constructor opens each interface the device reports. Input reports arrive on a driver
 * callback and are queued, and a background thread decodes them into distance, light and button
 * values; each value raises its events only when it differs from the last one. Command requests
 * return at once, and their replies come back through Command_Interface_SettingsChanged, which
 * updates Config and the stored calibration status. Config can also be saved to or loaded from a
 * file that carries an MD5 hash of its bytes.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Threading;
using IxvoLia;
using IxvoLia.WelvonixDecoder32_Communication;
using IxvoLia.WelvonixDecoder32_Communication.CMD;
using WellaVan;
using WellaVan.Device.Communication;
using WellaVan.Device.Communication.DeviceEventArgs;
using System.Security.Cryptography;
using System.Data;
using IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface;
using System.IO;

namespace OptiSet
{
    public class OptDeviceHandler : IDisposable
    {
        /// <summary>
        /// Last calibration status reported by the device. It is reset to 0 when the command
        /// interface opens and when calibration step 1 starts, so the next non-zero status raises
        /// the calibration event.
        /// </summary>
        private int _targetCalibrationStatus;
        private WelvonixDecoder32CommunicationHandler cmdIFHandle;
        /// <summary>
        /// Most recent configuration, taken from a device reply or an import. It stays null until
        /// the first one arrives, and while it is null WriteConfig, ExportConfig and ImportConfig
        /// do nothing.
        /// </summary>
        private WELVONIX_OptSwitch_DeviceConfig_V2 targetConfig;

        private Welvonix_USB_Device gcIFHandle;
        private Thread mappingThread;
        /// <summary>
        /// Carries raw reports from the driver callback thread to the mapping thread. It is created
        /// only when the game-control interface opens.
        /// </summary>
        private ConcurrentQueue<DataEventArgs> inputQueue;

        private bool _disposed = false;

        private bool _gc_if_disposed = false;

        private bool _cmd_if_disposed = false;

        /// <summary>
        /// Loop condition of the mapping thread, set by Dispose_GameControl_IF.
        /// </summary>
        private bool exitMapping = false;
        /// <summary>
        /// Wakes the mapping thread as soon as a report is queued; without a signal the thread
        /// rechecks every 100 ms.
        /// </summary>
        private AutoResetEvent DataInEvent = new AutoResetEvent(false);

        public event OnCalibrationStatusChangedDelegate OnCalibrationStatusChangedEvent;
        public event OnConfigChangedDelegate OnConfigChangedEvent;
        public event OnTargetStatusChangedDelegate OnStatusChangedEvent;

        /// <summary>
        /// Each interface is opened only if the device reports it, so a handler may end up with
        /// one, both or neither. The command methods use cmdIFHandle directly and so need the
        /// command interface to have been opened.
        /// </summary>
        public OptDeviceHandler(HIDInterfaceDetails TargetDeviceIF)
        {
            if (Welvonix_USB_Device.isInterfaceAvailable(TargetDeviceIF, eWELVONIX_USB_Device_TargetInterface.IF_GameControl))
            {
                InitGameControlInterface(TargetDeviceIF);
            }
            if (Welvonix_USB_Device.isInterfaceAvailable(TargetDeviceIF, eWELVONIX_USB_Device_TargetInterface.IF_Command))
            {
                InitCommandInterface(TargetDeviceIF);
            }
        }

        public WELVONIX_OptSwitch_DeviceConfig_V2 Config
        {
            get
            {
                return targetConfig;
            }
            // Compares the nine listed fields of the inner Config with the held value. Any
            // difference, or a first assignment while nothing is held, raises
            // OnConfigChangedEvent. The new object is stored even when all fields match.
            set
            {
                bool changed = false;
                if (targetConfig != null)
                {
                    if (targetConfig.Config.BitFields != value.Config.BitFields) changed = true;
                    if (targetConfig.Config.ColorBrightness != value.Config.ColorBrightness) changed = true;
                    if (targetConfig.Config.ColorClean != value.Config.ColorClean) changed = true;
                    if (targetConfig.Config.ColorIn != value.Config.ColorIn) changed = true;
                    if (targetConfig.Config.ColorOff != value.Config.ColorOff) changed = true;
                    if (targetConfig.Config.ColorOnDelay != value.Config.ColorOnDelay) changed = true;
                    if (targetConfig.Config.ColorOn != value.Config.ColorOn) changed = true;
                    if (targetConfig.Config.ColorFlash != value.Config.ColorFlash) changed = true;
                    if (targetConfig.Config.SettingsCRC != value.Config.SettingsCRC) changed = true;
                }
                else
                {
                    changed = true;
                }
                targetConfig = value;
                if (changed)
                {
                    OnConfigChangedEvent?.Invoke(this, targetConfig);
                }
            }
        }

        /// <summary>
        /// Builds the communication handler over the command interface, subscribes to replies,
        /// command results and connection loss, and selects the OptSwitch command set. Clearing the
        /// config means the first config reply always counts as a change.
        /// </summary>
        private void InitCommandInterface(HIDInterfaceDetails Target) 
        {
            _targetCalibrationStatus = 0;
            cmdIFHandle = new WelvonixDecoder32CommunicationHandler(new Welvonix_USB_Device(Target, eWELVONIX_USB_Device_TargetInterface.IF_Command));
            cmdIFHandle.Command_Interface.OnSettingsChanged += Command_Interface_SettingsChanged;
            cmdIFHandle.Command_Interface.OnCommandFailed += Command_Interface_OnCommandFailed;
            cmdIFHandle.Command_Interface.OnCommandExecuted += Command_Interface_OnCommandExecuted;
            cmdIFHandle.Command_InterfaceType = eCommandInterfaceType.WELVONIX_OptSwitch;
            cmdIFHandle.OnConnectionLost += CmdIFHandle_OnConnectionLost;
            targetConfig = null;
        }

        /// <summary>
        /// Handlers are detached before Disconnect and Dispose, so no late handler event reaches
        /// this object during teardown. Any exception from these steps is caught, so the reference
        /// is still cleared after the 100 ms pause.
        /// </summary>
        private void Dispose_Command_IF() 
        { 
            if(!_cmd_if_disposed)
            {
                try
                {
                    if (cmdIFHandle != null)
                    {
                        cmdIFHandle.Command_Interface.OnSettingsChanged -= Command_Interface_SettingsChanged;
                        cmdIFHandle.Command_Interface.OnCommandFailed -= Command_Interface_OnCommandFailed;
                        cmdIFHandle.Command_Interface.OnCommandExecuted -= Command_Interface_OnCommandExecuted;
                        cmdIFHandle.OnConnectionLost -= CmdIFHandle_OnConnectionLost;
                        cmdIFHandle.Disconnect();
                        cmdIFHandle.Dispose();
                    }
                }
                catch (Exception ex)
                {
                }

                Thread.Sleep(100);
                cmdIFHandle = null;
            }
        }
        /// <summary>
        /// Disconnects the handler that reported the loss and raises OnStatusChangedEvent.
        /// cmdIFHandle is kept, so later calls see IsConnected as false and skip their commands.
        /// </summary>
        private void CmdIFHandle_OnConnectionLost(object sender)
        {
            WelvonixDecoder32CommunicationHandler h = sender as WelvonixDecoder32CommunicationHandler;
            if (h != null)
            {
                h.Disconnect();
            }
            OnStatusChangedEvent?.Invoke(this);

        }

        /// <summary>
        /// Only sends the request. The config arrives later in Command_Interface_SettingsChanged,
        /// which assigns it through Config. Nothing is sent while disconnected.
        /// </summary>
        public void ReadConfig()
        {
            if (cmdIFHandle.IsConnected)
            {
                this.cmdIFHandle.Command_Interface.GetConfig();
            }
        }
        public void FactoryReset()
        {
            if (cmdIFHandle.IsConnected)
            {
                cmdIFHandle.Command_Interface.FactoryReset();
            }
        }
        /// <summary>
        /// Sends the held config. It is a no-op while disconnected or before any config has been
        /// received or imported.
        /// </summary>
        public void WriteConfig()
        {
            if (cmdIFHandle.IsConnected)
            {
                if(targetConfig != null)
                {
                    cmdIFHandle.Command_Interface.SetConfig(targetConfig);
                }
            }
        }

        /// <summary>
        /// The file holds the GetBytes output followed by the 16-byte MD5 of those bytes; for
        /// example, 40 config bytes give a 56-byte file. Returns false when no config is held or
        /// when any step throws.
        /// </summary>
        public bool ExportConfig(string targetFilePath)
        {
            //Bildet Settings als Bytearray. Rechnet MD5 Prüfsumme und hängt sie am Buffer an
            //Schreibt die Datei

            if(targetConfig != null)
            {
                try
                {
                    List<byte> data = targetConfig.GetBytes().ToList();

                    byte[] hash;
                    using (MD5 CRCengine = MD5.Create())
                    {
                        // One TransformFinalBlock over the whole buffer computes the hash in a
                        // single step, and Hash is valid only after it.
                        CRCengine.TransformFinalBlock(data.ToArray(), 0, data.Count);
                        hash = CRCengine.Hash;
                    }

                    data.AddRange(hash);
                    File.WriteAllBytes(targetFilePath, data.ToArray());
                    return true;
                }
                catch (Exception ex)
                {
                }
            }

            return false;
        }

        /// <summary>
        /// Needs a config already loaded, because its RawSize sets the file length. Returns
        /// false for a file of any other length, a hash mismatch, or any read or parse error. On success,
        /// assigning Config raises the change event.
        /// </summary>
        public bool ImportConfig(string targetFilePath)
        {
            if(targetConfig != null)
            {
                try
                {
                    List<byte> data = File.ReadAllBytes(targetFilePath).ToList();

                    // Taken only when the file holds exactly RawSize config bytes and their 16-byte MD5.
                    if (data.Count() == (targetConfig.RawSize + 16))
                    {
                        byte[] hash;
                        byte[] hash_Expected;
                        byte[] dataBlock_WithoutCRC;
                        using(MD5 CRCengine = MD5.Create())
                        {
                            // HashSize is given in bits, 128 for MD5, so 16 bytes. For a 56-byte
                            // file this hashes bytes 0 to 39 and compares the result with bytes 40
                            // to 55.
                            int hash_Size = CRCengine.HashSize / 8;
                            int nonHashDataSize = data.Count() - hash_Size;
                            dataBlock_WithoutCRC = data.GetRange(0, data.Count() - hash_Size).ToArray();
                            hash_Expected = data.GetRange(nonHashDataSize, hash_Size).ToArray();
                            CRCengine.TransformFinalBlock(dataBlock_WithoutCRC, 0, dataBlock_WithoutCRC.Length);
                            hash = CRCengine.Hash;
                        }

                        if(hash.Length == hash_Expected.Length)
                        {
                            if (hash.SequenceEqual(hash_Expected))
                            {
                                // Parsing into a new object means that if Parse throws, the catch
                                // returns false and the held config is left untouched.
                                WELVONIX_OptSwitch_DeviceConfig_V2 config = new WELVONIX_OptSwitch_DeviceConfig_V2();
                                config.Parse(dataBlock_WithoutCRC);
                                // Assigning through the property raises OnConfigChangedEvent if
                                // any compared field differs.
                                Config = config;
                                return true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }


            return false;
        }

        /// <summary>
        /// Sends the LED settings; any reply comes back through the command interface events.
        /// </summary>
        public void SetColor(WELVONIX_OptSwitch_LED_Config LEDSettings)
        {
            if (cmdIFHandle.IsConnected)
            {
                cmdIFHandle.Command_Interface.SetLEDConfig(LEDSettings);
            }
        }
        public void GetColor()
        {
            if (cmdIFHandle.IsConnected)
            {
                cmdIFHandle.Command_Interface.GetLEDConfig();
            }
        }
        /// <summary>
        /// Requests the device status. A state reply whose Status differs from the stored one
        /// raises OnCalibrationStatusChangedEvent.
        /// </summary>
        public void GetState()
        {
            if (cmdIFHandle.IsConnected)
            {
                cmdIFHandle.Command_Interface.GetStatus();
            }
        }

        /// <summary>
        /// Resets the stored status to 0 before sending, so any non-zero status reported afterwards
        /// raises the calibration event, even one equal to the status of an earlier run.
        /// </summary>
        public void TriggerCalibrationStep1()
        {
            _targetCalibrationStatus = 0;
            cmdIFHandle.Command_Interface.SetCalibration_1();
        }
        /// <summary>
        /// Sends the second calibration command; its progress shows up through
        /// UpdateCalibrationState and OnCalibrationStatusChangedEvent.
        /// </summary>
        public void TriggerCalibrationStep2()
        {
            cmdIFHandle.Command_Interface.SetCalibration_2();
        }
        public void UpdateCalibrationState()
        {
            cmdIFHandle.Command_Interface.GetStatus();
        }
        /// <summary>
        /// Builds an RGB LED config and selects the OptSwitch command set again before sending it.
        /// </summary>
        public void SetLEDColor(byte R, byte G, byte B)
        {
            C7483_LED_Config LEDConfig = new C7483_LED_Config()
            {
                R = R,
                G = G,
                B = B
            };
            this.cmdIFHandle.Command_InterfaceType = eCommandInterfaceType.WELVONIX_OptSwitch;
            this.cmdIFHandle.Command_Interface.SetLEDConfig(LEDConfig);
        }

        /// <summary>
        /// Only parameters of the V2 config type and the device state are taken up. Any other
        /// payload is ignored. A calibration state other than the one last held raises
        /// OnCalibrationStatusChangedEvent.
        /// </summary>
        private void Command_Interface_SettingsChanged(object sender, Command_Interface_ParameterArgs args)
        {
            WELVONIX_OptSwitch_DeviceConfig_V2 tmp = args.Parameter as WELVONIX_OptSwitch_DeviceConfig_V2;
            if(tmp != null)
            {
                Config = tmp;
            }
            WELVONIX_OptSwitch_DeviceState state = args.Parameter as WELVONIX_OptSwitch_DeviceState;
            if (state != null && state.Status != _targetCalibrationStatus)
            {
                _targetCalibrationStatus = state.Status;
                OnCalibrationStatusChangedEvent?.Invoke(this, state.Status);
            }
        }
        /// <summary>
        /// A failed command raises the same parameterless event as a successful one, so listeners
        /// must query the state themselves.
        /// </summary>
        private void Command_Interface_OnCommandFailed(object sender, Command_Interface_CommandArgs args)
        {
            OnStatusChangedEvent?.Invoke(this);
        }
        private void Command_Interface_OnCommandExecuted(object sender, Command_Interface_CommandArgs args)
        {
            OnStatusChangedEvent?.Invoke(this);
        }


        public event OnInputEventDelegate OnInputEvent;
        public event OnTOFEventDelegate OnTOFEvent;
        public event OnLuxEventDelegate OnLUXEvent;
        public event OnButtonEventDelegate OnButtonEvent;
        public event OnConnectionLostDelegate OnConnectionLostEvent;

        /// <summary>
        /// When false, the mapping thread stops dequeuing, so reports build up in inputQueue until
        /// this is set back to true.
        /// </summary>
        public bool isInputMappingEnabled { get; set; } = true;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Both interfaces are torn down only on a Dispose call; from the finalizer only the flag
        /// is set. Game control goes first, so the mapping thread stops before the command side
        /// closes.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!_disposed)
            {
                if (disposing)
                {
                    Dispose_GameControl_IF();
                    Dispose_Command_IF();
                }
                _disposed = true;
            }
        }

        ~OptDeviceHandler()
        {
            Dispose(false);
        }


        /// <summary>
        /// Handlers are attached before Connect. The thread runs in the background, so it does not
        /// keep the process alive.
        /// </summary>
        private void InitGameControlInterface(HIDInterfaceDetails Target)
        {
            try
            {
                gcIFHandle = new Welvonix_USB_Device(Target, eWELVONIX_USB_Device_TargetInterface.IF_GameControl);
                gcIFHandle.OnDataReceived += OnDeviceDataReceived;
                gcIFHandle.OnConnectionLost += OnDeviceConnectionLost;
                gcIFHandle.Connect();

                inputQueue = new ConcurrentQueue<DataEventArgs>();

                mappingThread = new Thread(OptDeviceHandler_GameControl_Mapping)
                {
                    Name = "Driver_Init_Thread",
                    IsBackground = true
                };
                mappingThread.Start();
            }
            catch (Exception ex)
            {
                //Keine Fehlerbehandlung, da es weiterhin ein paar Einstellmöglichkeiten gibt
            }
        }

        /// <summary>
        /// Only reports from the game-control device are queued. Setting the event wakes the
        /// mapping thread at once instead of after its 100 ms timeout.
        /// </summary>
        private void OnDeviceDataReceived(object sender, DataEventArgs e)
        {
            if (sender == gcIFHandle)
            {
                inputQueue.Enqueue(e);
                DataInEvent.Set();
            }
        }

        /// <summary>
        /// Reflects the game-control interface only; it returns false when that interface was never
        /// opened or has been disposed.
        /// </summary>
        public bool isConnected
        {
            get
            {
                if (gcIFHandle != null)
                    return gcIFHandle.IsConnected;
                else
                    return false;
            }
        }

        /// <summary>
        /// Replaced as a whole list rather than edited in place; the swap happens under
        /// _tofValuesLock.
        /// </summary>
        private List<byte> _tofValues = new List<byte>();
        private List<byte> TOFValues => _tofValues;
        private object _tofValuesLock = new object();
        /// <summary>
        /// Compares the length first, then each element. For example, from [35] a new [35] raises
        /// nothing, while [36] replaces the list and raises OnTOFEvent and then OnInputEvent. The
        /// list starts empty, so the first report always counts as a change.
        /// </summary>
        private void SetTOFValues(List<byte> value)
        {
            bool cmp_NOK = false;
            if (value.Count != _tofValues.Count)
            {
                cmp_NOK = true;
            }
            if (!cmp_NOK)
            {
                for (int i = 0; i < _tofValues.Count; i++)
                {
                    if (value[i] != _tofValues[i])
                    {
                        cmp_NOK = true;
                        break;
                    }
                }
            }

            if (cmp_NOK)
            {
                lock (_tofValuesLock)
                {
                    _tofValues = value;
                }
                OnTOFEvent?.Invoke(this, _tofValues);
                OnInputEvent?.Invoke(this);
            }
        }

        private ushort _luxValue = 0;
        /// <summary>
        /// Set only by the mapping thread, so its events run on that thread, and only when the
        /// value changes.
        /// </summary>
        public ushort LUXValue
        {
            get
            {
                return _luxValue;
            }
            private set
            {
                if (value != _luxValue)
                {
                    _luxValue = value;
                    OnLUXEvent?.Invoke(this, _luxValue);
                    OnInputEvent?.Invoke(this);
                }
            }
        }

        private UInt64 _buttonsValue = 0;
        public UInt64 ButtonStates
        {
            get
            {
                return _buttonsValue;
            }
            private set
            {
                if (value != _buttonsValue)
                {
                    _buttonsValue = value;
                    OnButtonEvent?.Invoke(this, _buttonsValue);
                    OnInputEvent?.Invoke(this);
                }
            }
        }

        /// <summary>
        /// Each pass decodes at most one report. Byte 0 is the distance, bytes 3 and 4 the light
        /// value, and bytes 6 to 9 the buttons, all little-endian, so a report needs at least ten
        /// bytes.
        /// </summary>
        private void OptDeviceHandler_GameControl_Mapping()
        {
            do
            {

                if (isInputMappingEnabled)
                {
                    if (inputQueue.TryDequeue(out DataEventArgs result))
                    {
                        List<byte> dist = new List<byte>()
                        {
                            result.Data[0],
                        };

                        SetTOFValues(dist);
                        // For example, Data[3] = 0x10 and Data[4] = 0x02 give 0x0210 = 528.
                        LUXValue = (ushort)(result.Data[3] | (result.Data[4] << 8));
                        // Four bytes are assembled into 32 bits and widened to UInt64, so the
                        // upper 32 bits of ButtonStates stay 0.
                        ButtonStates = (uint)(result.Data[6] | (result.Data[7] << 8) | (result.Data[8] << 16) | (result.Data[9] << 24));
                    }
                }

                // Waits only when the queue is empty, and for at most 100 ms, so exitMapping is
                // rechecked even without a signal.
                if (inputQueue.Count < 1)
                {
                    DataInEvent.WaitOne(100);
                }
            } while (!exitMapping);
        }

        /// <summary>
        /// Disconnects the reporting device and raises OnConnectionLostEvent. gcIFHandle is kept,
        /// so isConnected goes on reading its IsConnected.
        /// </summary>
        private void OnDeviceConnectionLost(object sender)
        {
            Welvonix_USB_Device h = sender as Welvonix_USB_Device;
            if (h != null)
            {
                h.Disconnect();
            }
            OnConnectionLostEvent?.Invoke(this);
        }
        /// <summary>
        /// Stops the loop first, then detaches and closes the device so no new reports are queued,
        /// then drains the queue. It signals DataInEvent on both sides of a 100 ms pause to wake a
        /// waiting thread, then joins the thread for up to 100 ms and aborts it, with exceptions
        /// from those calls caught.
        /// </summary>
        private void Dispose_GameControl_IF()
        {
            if (!_gc_if_disposed)
            {
                isInputMappingEnabled = false;
                exitMapping = true;
                try
                {
                    if (gcIFHandle != null)
                    {
                        gcIFHandle.OnConnectionLost -= OnDeviceConnectionLost;
                        gcIFHandle.OnDataReceived -= OnDeviceDataReceived;
                        gcIFHandle.Disconnect();
                        gcIFHandle.Dispose();
                    }
                }
                catch (Exception ex)
                {
                }
                while (inputQueue != null && inputQueue.TryDequeue(out DataEventArgs result)) ;
                DataInEvent.Set();

                Thread.Sleep(100);
                DataInEvent.Set();
                try
                {
                    mappingThread.Join(100);
                    mappingThread.Abort();
                }
                catch
                {
                }
                gcIFHandle = null;
            }
        }
    }
}
