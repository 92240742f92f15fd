/*
 * Command bytes of the touch controller and the event signatures for position changes, touch
 * detection and calibration points; the calibration-point event passes the command as its enum
 * value.
 */
using System.Drawing;

namespace WellaVan.Device.RS232.KT18600_Medical_Touchcontroller
{
    /// <summary>
    /// Command bytes of the touch controller, as its CMD classes send them.
    /// </summary>
    public enum eMedicalTouchControlCommands : byte
    {
        SetCalibrationMinMin = 0x42,
        SetCalibrationMidMid = 0x4D,
        StartCalibration = 0x4E,
        ReadCalibrationSet = 0x52,
        ReadSignature = 0x53,
        SetCalibrationMaxMax = 0x54,
        GetPosition = 0x55,
        WriteCalibrtionSet = 0x57,
        Identify = 0xAA,
    }

    public delegate void OnTouchPositionChangedEventHandler(object sender, Point Position);
    public delegate void OnTouchEventHandler(object sender, bool TouchDetected);
    public delegate void OnCalibrationPointSetEventHandler(object sender, eMedicalTouchControlCommands Command);
}
