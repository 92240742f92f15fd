namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    /// <summary>
    /// One colour as red, green and blue byte.
    /// </summary>
    public class RGBColor
    {
        public RGBColor(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
    }
}
