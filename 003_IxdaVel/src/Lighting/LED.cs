namespace IxdaVel.Lighting
{
    /// <summary>
    /// A plain LED group: its index and intensity.
    /// </summary>
    public class LED
    {
        public byte Index       { get; set; }
        public byte Intensity   { get; set; }

        public LED(byte Index, byte Intensity)
        {
            this.Index = Index;
            this.Intensity = Intensity;
        }
    }
}
