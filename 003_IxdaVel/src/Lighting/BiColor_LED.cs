namespace IxdaVel.Lighting
{
    /// <summary>
    /// A two-colour LED group: its index, colour mode and intensity.
    /// </summary>
    public class BiColor_LED
    {
        public byte Index       { get; set; }
        public byte ColorMode   { get; set; }
        public byte Intensity   { get; set; }
    }
}
