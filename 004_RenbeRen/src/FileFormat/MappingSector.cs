namespace RenbeRen.FileFormat
{
    /// <summary>
    /// Ein Speicherbereich eines Firmware-Abbilds; nur als Elementtyp von IxvoLia.IFirmwareUpdate.RawData genannt.
    /// </summary>
    public class MappingSector
    {
    }
}
