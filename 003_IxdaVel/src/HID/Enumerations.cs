/*
 * Key language and key type enumerations; values are implicit, counting from zero.
 */
namespace IxdaVel.HID
{
    public enum eKeyLanguage
    {
        de_eu,
        us
    };

    public enum eKeyType
    {
        standard,
        left,
        right,
        keypad,
        special
    };
}
