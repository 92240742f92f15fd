namespace RenbeRen.FileFormat
{
    /// <summary>
    /// A memory sector of a firmware image; named only as the element type of IxvoLia.IFirmwareUpdate.RawData.
    /// </summary>
    public class MappingSector
    {
    }
}
