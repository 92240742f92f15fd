/*
 * Holds the touch controller's three calibration points, calibration time stamp, firmware version
 * and serial, which the handler fills from calibration-set and signature replies. Clone gives a
 * field-by-field copy that the handler edits before storing it back. The device state uses
 * CompareTo only to tell whether the stored info changed.
 */
using System;


namespace WellaVan.Device.RS232.KT18600_Medical_Touchcontroller.Data
{
    public class TouchControlDataSet : IComparable<TouchControlDataSet>
    {
        #region CalibrationPoints
        public byte CalibrationPoint_Top_X { get; set; }
        public byte CalibrationPoint_Top_Y { get; set; }
        public byte CalibrationPoint_Middle_X { get; set; }
        public byte CalibrationPoint_Middle_Y { get; set; }
        public byte CalibrationPoint_Bottom_X { get; set; }
        public byte CalibrationPoint_Bottom_Y { get; set; }
        #endregion
        
        public string CalibrationTimeStamp { get; set; }
        public string FirmwareVersion { get; set; }
        public string  Serial { get; set; }

        /// <summary>
        /// Each read returns a new object with every field copied; the strings are shared, which is
        /// harmless because strings are immutable.
        /// </summary>
        public TouchControlDataSet Clone
        {
            get 
            {
                TouchControlDataSet dataSet = new TouchControlDataSet();

                dataSet.CalibrationPoint_Top_X = this.CalibrationPoint_Top_X;
                dataSet.CalibrationPoint_Top_Y = this.CalibrationPoint_Top_Y;
                dataSet.CalibrationPoint_Middle_X = this.CalibrationPoint_Middle_X;
                dataSet.CalibrationPoint_Middle_Y = this.CalibrationPoint_Middle_Y;
                dataSet.CalibrationPoint_Bottom_X = this.CalibrationPoint_Bottom_X;
                dataSet.CalibrationPoint_Bottom_Y = this.CalibrationPoint_Bottom_Y;
                dataSet.CalibrationTimeStamp = this.CalibrationTimeStamp;
                dataSet.FirmwareVersion = this.FirmwareVersion;
                dataSet.Serial = this.Serial;

                return dataSet;
            }
        }

        public int CompareTo(TouchControlDataSet other)
        {            
            // Returns 1 on the first difference and 0 only when all compared fields match. It
            // never returns -1, so it tells equal from unequal but does not order. other must not
            // be null.
            if (this.CalibrationPoint_Top_X != other.CalibrationPoint_Top_X) return 1;
            if (this.CalibrationPoint_Top_Y != other.CalibrationPoint_Top_Y) return 1;
            if (this.CalibrationPoint_Middle_X != other.CalibrationPoint_Middle_X) return 1;
            if (this.CalibrationPoint_Middle_Y != other.CalibrationPoint_Middle_Y) return 1;
            if (this.CalibrationPoint_Bottom_X != other.CalibrationPoint_Bottom_X) return 1;
            if (this.CalibrationPoint_Bottom_Y != other.CalibrationPoint_Bottom_Y) return 1;
            if (this.CalibrationTimeStamp != other.CalibrationTimeStamp) return 1;
            // FirmwareVersion is not among the compared fields, so two sets that differ only there
            // compare as 0.
            if (this.Serial != other.Serial) return 1;

            return 0;
        }
    }
    
}
