using System;

namespace OptiSet
{
    /// <summary>
    ///  Enum for CMD_CalibrationStatus is the Calibration State of the TOF Sensor.
    /// Possible values:
    /// 
    /// 0 : Not Calibrated
    /// 1 : Step 1 Completed
    /// 2 : Calibrated
    /// </summary>
    public enum eTOF_Element_CalibrationStatus
    {
        None = 0,
        Step1_OK = 1,
        /// <summary>
        /// Step2_OK means fully calibrated; no separate Calibrated member exists.
        /// </summary>
        Step2_OK = 2,
    }

}
