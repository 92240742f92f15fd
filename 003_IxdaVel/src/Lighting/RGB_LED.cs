namespace IxdaVel.Lighting
{
    /// <summary>
    /// An RGB LED group: its index and a value and intensity per colour.
    /// </summary>
    public class RGB_LED
    {
        public byte Index           { get; set; }
        public byte R_ColorValue    { get; set; }
        public byte R_Intensity     { get; set; }
        public byte G_ColorValue    { get; set; }
        public byte G_Intensity     { get; set; }
        public byte B_ColorValue    { get; set; }
        public byte B_Intensity     { get; set; }
    }
}
