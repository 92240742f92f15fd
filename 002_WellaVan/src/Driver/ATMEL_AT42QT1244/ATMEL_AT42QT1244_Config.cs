/*
 * Holds a device configuration block with 24 per-channel entries in two forms: typed parameter
 * objects for each field, and a marshalled mirror, _RawConfig, whose layout fixes the byte order.
 * Parse checks a byte list, marshals it into _RawConfig and pushes the values into the typed
 * objects. The setters write both forms. GetBytes copies the typed objects back into _RawConfig,
 * marshals it, and overwrites the last two bytes with a CRC computed over the rest. HCRC runs the
 * same CRC and caches it, while Clone round-trips through GetBytes and Parse, and a static lock
 * serializes Parse across all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using WellaVan.Driver.Base;

namespace WellaVan.Driver.ATMEL_AT42QT1244
{
    public class ATMEL_AT42QT1244_Config : ICloneable
    {
        #region Member

        /// <summary>
        /// Static, so Parse calls on different config instances are serialized too; nothing else in
        /// the class takes this lock.
        /// </summary>
        private static readonly object _parseLock = new object();

        /// <summary>
        /// Marshalled mirror of the typed fields below; its declared layout decides which byte of
        /// Parse's input and GetBytes' output maps to which field.
        /// </summary>
        private ATMEL_AT42QT1244_RawConfig _RawConfig;
        /// <summary>
        /// The typed arrays are created once in the constructor and never replaced; Parse and
        /// GetBytes copy through each element's Value, so element objects handed out earlier stay
        /// current.
        /// </summary>
        private ThresholdParameter[] _Threshold;
        private DetectIntegratorParameter[] _DetectIntegrator;
        private byte[] _CalibrationFrequencyOffset_1;
        private byte[] _CalibrationFrequencyOffset_0;

        private byte _NegativeRecalDelay;
        private DeviceFeaturesParameter _DeviceFeatures;
        private byte _AwakeTimeout;
        private byte _DriftHoldTime;
        private DriftSyncParameter _DriftSync;
        private LowerSignalLimitParameter _LowerSignalLimit;
        private AcquisitionParameter _Acquisition;
        private byte _Frequency0;
        private byte _Frequency1;
        private byte _Frequency2;
        private NoiseParameter _Noise;
        /// <summary>
        /// Written by the HCRC getter and setter; Parse does not load it from the incoming bytes.
        /// </summary>
        private UInt16 _HCRC;
        
        #endregion

        #region Properties
        
        #region I2C_Addr
        public byte I2C_Addr { get; set; }
        #endregion
        
        #region Threshold

        /// <summary>
        /// Raised by Parse, Clear, and the per-index setters that take a parameter object or set a
        /// calibration offset; the byte overloads and the scalar property setters change state
        /// without raising it.
        /// </summary>
        public event OnDriverConfigurationChangedEventHandler OnDriverConfigurationChanged;

        /// <summary>
        /// Returns the live array, not a copy; edits to its elements bypass _RawConfig and raise no
        /// event, but GetBytes copies every element back, so they still reach the output bytes.
        /// </summary>
        public ThresholdParameter[] Threshold
        {
            get { return _Threshold; }
        }

        /// <summary>
        /// Only the upper bound is checked here; an index below zero reaches the array access,
        /// which throws IndexOutOfRangeException.
        /// </summary>
        public ThresholdParameter Get_Threshold(int Index)
        {
            if (Index < 24)
            {
                return _Threshold[Index];
            }
            else throw new Exception("Index out of range");
        }
        public void Set_Threshold(int Index, ThresholdParameter Value)
        {
            if (Index < 24)
            {
                // The caller's object is stored itself, but only its current byte goes to
                // _RawConfig; later edits to its bits reach _RawConfig on the next GetBytes.
                _Threshold[Index] = Value;
                _RawConfig.Threshold[Index] = Value.Value;
                if (OnDriverConfigurationChanged != null)
                    OnDriverConfigurationChanged(this);

            }
            else throw new Exception("Index out of range");
        }

        /// <summary>
        /// Changes the existing element's Value in place instead of replacing the object, and
        /// raises no event.
        /// </summary>
        public void Set_Threshold(int Index, byte Value)
        {
            if (Index < 24)
            {
                _Threshold[Index].Value = Value;
                _RawConfig.Threshold[Index] = Value;

            }
            else throw new Exception("Index out of range");
        }
        #endregion

        #region Detect Integrator

        public DetectIntegratorParameter[] DetectIntegrator
        {
            get { return _DetectIntegrator; }
        }

        public DetectIntegratorParameter Get_DetectIntegrator(int Index)
        {
            if (Index < 24)
            {
                return _DetectIntegrator[Index];
            }
            else throw new Exception("Index out of range");
        }

        /// <summary>
        /// Same pattern as Set_Threshold: the object is stored, its byte is mirrored into
        /// _RawConfig, and the event fires.
        /// </summary>
        public void Set_DetectIntegrator(int Index, DetectIntegratorParameter Value)
        {
            if (Index < 24)
            {
                _DetectIntegrator[Index] = Value;
                _RawConfig.DetectIntegrator[Index] = Value.Value;
                if (OnDriverConfigurationChanged != null)
                    OnDriverConfigurationChanged(this);
            }
            else throw new Exception("Index out of range");
        }

        public void Set_DetectIntegrator(int Index, byte Value)
        {
            if (Index < 24)
            {
                _DetectIntegrator[Index].Value = Value;
                _RawConfig.DetectIntegrator[Index] = Value;

            }
            else throw new Exception("Index out of range");
        }

        #endregion

        #region CalibrationFrequencyOffset_1

        /// <summary>
        /// Live array as with Threshold; direct writes reach the output through GetBytes but raise
        /// no event.
        /// </summary>
        public byte[] CalibrationFrequencyOffset_1
        {
            get { return _CalibrationFrequencyOffset_1; }
        }

        public byte Get_CalibrationFrequencyOffset_1(int Index)
        {
            if (Index < 24)
            {
                return _CalibrationFrequencyOffset_1[Index];
            }
            else throw new Exception("Index out of range");
            
        }

        public void Set_CalibrationFrequencyOffset_1(int Index, byte Value)
        {
            if (Index < 24)
            {
                _CalibrationFrequencyOffset_1[Index] = Value;
                _RawConfig.CalibratedFrequencyOffset_1[Index] = Value;
                if (OnDriverConfigurationChanged != null)
                    OnDriverConfigurationChanged(this);
            }
            else throw new Exception("Index out of range");
        }

        #endregion

        #region CalibrationFrequencyOffset_0

        public byte[] CalibrationFrequencyOffset_0
        {
            get { return _CalibrationFrequencyOffset_0; }
        }

        public byte Get_CalibrationFrequencyOffset_0(int Index)
        {
            if (Index < 24)
            {
                return _CalibrationFrequencyOffset_0[Index];
            }
            else throw new Exception("Index out of range");

        }

        public void Set_CalibrationFrequencyOffset_0(int Index, byte Value)
        {
            if (Index < 24)
            {
                _CalibrationFrequencyOffset_0[Index] = Value;
                _RawConfig.CalibratedFrequencyOffset_0[Index] = Value;
                if (OnDriverConfigurationChanged != null)
                    OnDriverConfigurationChanged(this);
            }
            else throw new Exception("Index out of range");
        } 

        #endregion
        
        #region NegativeRecalDelay

        public byte NegativeRecalDelay
        {
            get { return _NegativeRecalDelay; }
            // Like the other scalar setters, this keeps the field and _RawConfig in step but
            // raises no event.
            set { 
                _NegativeRecalDelay = value;
                _RawConfig.NegativeRecalDelay = value;
            }
        }

        #endregion

        #region DeviceFeatures

        public DeviceFeaturesParameter DeviceFeatures
        {
            get { return _DeviceFeatures; }
            // Only the byte is copied now; later bit changes on the same object reach _RawConfig
            // on the next GetBytes.
            set { 
                _DeviceFeatures = value;
                _RawConfig.DeviceFeatures = value.Value;
            }
        }

        #endregion

        #region AwakeTimeout

        public byte AwakeTimeout
        {
            get { return _AwakeTimeout; }
            set { 
                _AwakeTimeout = value;
                _RawConfig.AwakeTimeout = value;
            }
        }

        #endregion

        #region DriftHoldTime

        public byte DriftHoldTime
        {
            get { return _DriftHoldTime; }
            set { 
                _DriftHoldTime = value;
                _RawConfig.DriftHoldTime   = value;
            }
        }

        #endregion

        #region DriftSync

        public DriftSyncParameter DriftSync
        {
            get { return _DriftSync; }
            set { 
                _DriftSync = value;
                _RawConfig.DriftSync = value.Value;
            }
        }

        #endregion

        #region LowerSignalLimit

        public LowerSignalLimitParameter LowerSignalLimit
        {
            get { return _LowerSignalLimit; }
            set { 
                _LowerSignalLimit = value;
                // The limit is two bytes, passed as WordValue: byte 0 is the low half and byte 1
                // the high half.
                _RawConfig.LowerSignalLimit = value.WordValue;
            }
        }

        #endregion

        #region Acquisition

        public AcquisitionParameter Acquisition
        {
            get { return _Acquisition; }
            set { 
                _Acquisition = value;
                _RawConfig.Acquisition = value.Value;
            }
        }

        #endregion

        #region Frequency0

        public byte Frequency0
        {
            get { return _Frequency0; }
            set { 
                _Frequency0 = value;
                _RawConfig.Frequency0 = value;
            }
        }

        #endregion

        #region Frequency1

        public byte Frequency1
        {
            get { return _Frequency1; }
            set { 
                _Frequency1 = value;
                _RawConfig.Frequency1 = value;
            }
        }

        #endregion

        #region Frequency2

        public byte Frequency2
        {
            get { return _Frequency2; }
            set { 
                _Frequency2 = value;
                _RawConfig.Frequency2 = value;
            }
        }

        #endregion

        #region Noise

        public NoiseParameter Noise
        {
            get { return _Noise; }
            set { 
                _Noise = value;
                _RawConfig.Noise = value.Value;
            }
        }

        #endregion

        #region HCRC

        public UInt16 HCRC
        {
            get
            {
                // GetBytes first copies the fields into _RawConfig and reallocates the four arrays
                // that Clear drops, so the CRC covers the current configuration.
                GetBytes();
                // Serializes _RawConfig the same way GetBytes does; the CRC found here is not
                // written back into _RawConfig.HCRC.
                int len = Marshal.SizeOf(_RawConfig);
                byte[] Buffer = new byte[len];
                IntPtr ptr = Marshal.AllocHGlobal(len);
                Marshal.StructureToPtr(_RawConfig, ptr, true);
                Marshal.Copy(ptr, Buffer, 0, len);
                Marshal.FreeHGlobal(ptr);

                UInt16 Crc = 0;
                int j=0;
                // Every byte except the last two, which hold the CRC itself, feeds the running CRC
                // starting from 0.
                for (j = 0; j < Buffer.Count() - 2; j++)
                {
                    Crc = AT42QT1244_UpdateCRC(Crc, Buffer[j]);
                }

                // Cached, and GetBytes writes this cached value into _RawConfig.HCRC, although the
                // last two bytes of GetBytes' output are then replaced by a freshly computed CRC.
                _HCRC = Crc;
                return _HCRC;
            }
            set { 
                // Stored as given, with no check against the computed CRC.
                _HCRC = value;
                _RawConfig.HCRC = value;
            }
        }

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Both the typed objects and the raw arrays start as 24 zeroed entries, because Parse,
        /// GetBytes and the per-index setters all index 0 to 23 in them.
        /// </summary>
        public ATMEL_AT42QT1244_Config()
        {
            _RawConfig = new ATMEL_AT42QT1244_RawConfig();
            _Threshold = new ThresholdParameter[24];
            _DetectIntegrator = new DetectIntegratorParameter[24];
            _CalibrationFrequencyOffset_1 = new byte[24];
            _CalibrationFrequencyOffset_0 = new byte[24];
            _DeviceFeatures = new DeviceFeaturesParameter();
            _DriftSync = new DriftSyncParameter();
            _LowerSignalLimit = new LowerSignalLimitParameter();
            _Acquisition = new AcquisitionParameter();
            _Noise = new NoiseParameter();

            _AwakeTimeout = 0x00;
            _DriftHoldTime = 0x00;
            _Frequency0 = 0x00;
            _Frequency1 = 0x00;
            _Frequency2 = 0x00;
            _HCRC = 0x00;
            this.I2C_Addr = 0x00;

            for (int i = 0; i < 24; i++)
            {
                _Threshold[i] = new ThresholdParameter();
                _DetectIntegrator[i] = new DetectIntegratorParameter();
            }
            // The raw arrays are allocated here because a fresh raw config has none, and the
            // per-index setters write into them directly.
            _RawConfig.Threshold = new byte[24];
            _RawConfig.DetectIntegrator = new byte[24];
            _RawConfig.CalibratedFrequencyOffset_0 = new byte[24];
            _RawConfig.CalibratedFrequencyOffset_1 = new byte[24];
        }

        #endregion

        #region Methods

        /// <summary>
        /// Replaces only _RawConfig, leaving its four arrays null; the typed fields keep their
        /// values, so the next GetBytes or HCRC reallocates the arrays and writes those values
        /// back.
        /// </summary>
        public void Clear()
        {
            try
            {
                _RawConfig = new ATMEL_AT42QT1244_RawConfig();

                if (OnDriverConfigurationChanged != null)
                    OnDriverConfigurationChanged(this);
            }
            catch (Exception Ex)
            {

                throw Ex;
            }
        }

        /// <summary>
        /// Public loads always run both block checks below.
        /// </summary>
        public void Parse(List<byte> Data)
        {
            Parse(Data, true);
        }

        /// <summary>
        /// CheckBlock false loads the block without the checks for a bad chip read (used by Clone).
        /// </summary>
        private void Parse(List<byte> Data, bool CheckBlock)
        {
            try
            {
                lock (ATMEL_AT42QT1244_Config._parseLock)
                {
                    bool MustParse = true;
                    // At least 26 bytes are needed, so that Data[25] can be read by the check
                    // below.
                    if (Data.Count > 25)
                    {
                        // If bytes 22-25 are identical, the whole block is treated as unparseable.
                        // A shorter list is ignored, as is any list shorter than the struct.
                        if ((Data[23] == Data[24]) && (Data[22] == Data[25]) && (Data[23] == Data[25]))
                        {
                            MustParse = false;
                        }
                        else
                        {
                            MustParse = true;
                        }
                    }
                    else
                    {
                        MustParse = false;
                    }

                    if (MustParse)
                    {
                        MustParse = false;
                        // Rejects a block in which every byte equals Data[0], for example all 0x00
                        // or all 0xFF; a single differing byte is enough to allow parsing.
                        for (int i = 1; i < Data.Count; i++)
                        {
                            if (Data[0] != Data[i])
                            {
                                MustParse = true;
                                break;
                            }
                        }
                    }


                    // With CheckBlock false both checks are bypassed, but the length check below
                    // still applies.
                    if (MustParse || !CheckBlock)
                    {
                        // Bytes beyond Length are ignored, and a list shorter than Length returns
                        // silently with no change and no event.
                        int Length = Marshal.SizeOf(typeof(ATMEL_AT42QT1244_RawConfig));
                        if (Data.Count < Length)
                            return;

                        _RawConfig = new ATMEL_AT42QT1244_RawConfig();
                        IntPtr ptr = Marshal.AllocHGlobal(Length);
                        // Only the first Length bytes of the list are copied into the unmanaged
                        // buffer.
                        Marshal.Copy(Data.ToArray(), 0, ptr, Length);
                        _RawConfig = (ATMEL_AT42QT1244_RawConfig)Marshal.PtrToStructure(ptr, _RawConfig.GetType());
                        Marshal.FreeHGlobal(ptr);

                        // Values go into the existing objects rather than new ones, so references
                        // taken earlier from Threshold or DetectIntegrator see the new data.
                        for (int i = 0; i < 24; i++)
                        {
                            _Threshold[i].Value = _RawConfig.Threshold[i];
                            _DetectIntegrator[i].Value = _RawConfig.DetectIntegrator[i];
                            _CalibrationFrequencyOffset_1[i] = _RawConfig.CalibratedFrequencyOffset_1[i];
                            _CalibrationFrequencyOffset_0[i] = _RawConfig.CalibratedFrequencyOffset_0[i];
                        }
                        _NegativeRecalDelay = _RawConfig.NegativeRecalDelay;
                        _DeviceFeatures.Value = _RawConfig.DeviceFeatures;
                        _AwakeTimeout = _RawConfig.AwakeTimeout;
                        _DriftHoldTime = _RawConfig.DriftHoldTime;
                        _DriftSync.Value = _RawConfig.DriftSync;
                        _LowerSignalLimit.WordValue = _RawConfig.LowerSignalLimit;
                        _Acquisition.Value = _RawConfig.Acquisition;
                        _Frequency0 = _RawConfig.Frequency0;
                        _Frequency1 = _RawConfig.Frequency1;
                        _Frequency2 = _RawConfig.Frequency2;
                        _Noise.Value = _RawConfig.Noise;

                        // Raised while the static lock is still held, so Parse calls on other
                        // instances wait until the handlers return.
                        if (OnDriverConfigurationChanged != null)
                            OnDriverConfigurationChanged(this);
                    }
                }
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// One step of a bitwise CRC-16 with polynomial 0x1021, processing the top bit first;
        /// callers start from 0 and feed bytes in order, for example 0 with byte 0x01 gives 0x1021.
        /// </summary>
        private UInt16 AT42QT1244_UpdateCRC(UInt16 currentCRC, byte CurrentByte)
        {
            UInt16 tempCRC;
            UInt16 databyte;
            byte loops;

            tempCRC = currentCRC;
            databyte = CurrentByte;

            // Puts the data byte into the high half, e.g. 0 ^ (0x01 << 8) = 0x0100.
            tempCRC = (UInt16)(tempCRC ^ (databyte << 8));

            loops = 0x08;

            do
            {
                if ((tempCRC & 0x8000) > 0)
                {
                    // Shifting out a set top bit applies the polynomial; in the 0x01 example the
                    // eighth step turns 0x8000 into 0x10000 ^ 0x1021, which truncates to 0x1021.
                    tempCRC = (UInt16)((tempCRC << 1) ^ 0x1021);
                }
                else
                {
                    tempCRC = (UInt16)(tempCRC << 1);
                }
            } while (--loops > 0);

            return tempCRC;
        }

        /// <summary>
        /// Builds the output block: it refreshes every _RawConfig field from the typed objects,
        /// marshals the struct into a byte array, then puts the CRC of all but the last two bytes
        /// into those last two bytes.
        /// </summary>
        public byte[] GetBytes()
        {
            try
            {
                // Only Threshold is tested, because the constructor allocates all four arrays
                // together and Clear drops all four together.
                if(_RawConfig.Threshold == null)
                {
                    _RawConfig.Threshold = new byte[24];
                    _RawConfig.DetectIntegrator = new byte[24];
                    _RawConfig.CalibratedFrequencyOffset_0 = new byte[24];
                    _RawConfig.CalibratedFrequencyOffset_1 = new byte[24];
                }

                for (int i = 0; i < 24; i++)
                {
                    _RawConfig.Threshold[i] = _Threshold[i].Value;
                    _RawConfig.DetectIntegrator[i] = _DetectIntegrator[i].Value;
                    _RawConfig.DetectIntegrator[i] = _DetectIntegrator[i].Value;
                    _RawConfig.CalibratedFrequencyOffset_1[i] = _CalibrationFrequencyOffset_1[i];
                    _RawConfig.CalibratedFrequencyOffset_0[i] = _CalibrationFrequencyOffset_0[i];
                }
                _RawConfig.NegativeRecalDelay = _NegativeRecalDelay;
                _RawConfig.DeviceFeatures = _DeviceFeatures.Value;
                _RawConfig.AwakeTimeout = _AwakeTimeout;
                _RawConfig.DriftHoldTime = _DriftHoldTime;
                _RawConfig.DriftSync = _DriftSync.Value;
                _RawConfig.LowerSignalLimit = _LowerSignalLimit.WordValue;
                _RawConfig.Acquisition = _Acquisition.Value;
                _RawConfig.Frequency0 = _Frequency0;
                _RawConfig.Frequency1 = _Frequency1;
                _RawConfig.Frequency2 = _Frequency2;
                _RawConfig.Noise = _Noise.Value;
                // The marshalled copy of this value is overwritten below, since the last two bytes
                // of Buffer always receive the computed CRC.
                _RawConfig.HCRC = _HCRC;

                int len = Marshal.SizeOf(_RawConfig);
                byte[] Buffer = new byte[len];
                IntPtr ptr = Marshal.AllocHGlobal(len);
                Marshal.StructureToPtr(_RawConfig, ptr, true);
                Marshal.Copy(ptr, Buffer, 0, len);
                Marshal.FreeHGlobal(ptr);

                UInt16 Crc = 0;
                int j=0;
                // When the loop ends, j equals len - 2, the index of the first CRC byte.
                for (j = 0; j < Buffer.Count() - 2; j++)
                {
                    Crc = AT42QT1244_UpdateCRC(Crc, Buffer[j]);
                }
                // Low byte first; a CRC of 0x1021 is stored as 0x21 followed by 0x10.
                Buffer[j] = (byte)(Crc & (0xFF));
                Buffer[j + 1] = (byte)((Crc >> 8));

                return Buffer;
            }
            catch (Exception Ex)
            {

                throw Ex;
            }
        }

        /// <summary>
        /// Deep copy through a byte round trip; the block is loaded without Parse's checks.
        /// </summary>
        public object Clone()
        {
            // I2C_Addr is not part of the byte block, so it is copied separately, and event
            // handlers are not carried over to the copy.
            ATMEL_AT42QT1244_Config Conf = new ATMEL_AT42QT1244_Config();
            // The checks are skipped because a fresh config serializes to all zeros (the CRC of
            // zeros from 0 is 0), which Parse with checks would reject.
            Conf.Parse(((byte[])GetBytes().Clone()).ToList<byte>(), false);
            Conf.I2C_Addr = I2C_Addr;
            return Conf;
        }
        
        #endregion
    }
}
