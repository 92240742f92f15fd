/*
 * LED type enumeration stored as a byte; None, at zero, is the default.
 */
namespace IxdaVel.Lighting
{
    public enum eLEDType : byte
    {
        None = 0,
        Mono = 1,
        BiColor = 2,
        RGB = 3
    }
}
