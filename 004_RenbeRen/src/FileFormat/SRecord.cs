namespace RenbeRen.FileFormat
{
    /// <summary>
    /// Firmware-Abbild im S-Record-Format; nur als Parametertyp von IxvoLia.IFirmwareUpdate genannt.
    /// </summary>
    public class SRecord
    {
    }
}
