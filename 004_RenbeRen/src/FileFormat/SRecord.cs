namespace RenbeRen.FileFormat
{
    /// <summary>
    /// A firmware image in S-record format; named only as a parameter type of IxvoLia.IFirmwareUpdate.
    /// </summary>
    public class SRecord
    {
    }
}
