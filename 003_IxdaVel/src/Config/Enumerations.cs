/*
 * Configuration enumerations with explicit integer values for interface, key mode, keyboard type,
 * mouse direction and mouse type.
 */
namespace IxdaVel.Config
{
    /// <summary>
    /// Each zero member in this file, keine, Normal or None, is the value an unset field of these
    /// types holds.
    /// </summary>
    public enum eInterfaceType
    {
        keine = 0,
        USB = 1,
        PS2 = 2,
        RS232 = 3,
    };

    public enum eKeyMode
    {
        Normal = 0,
        Lock = 1,      // Schalter
        Single = 2,    // einmalig
    };

    public enum eKeyboardType
    {
        keine = 0,
        Matrix_8x16 = 1,
        FMA1127_4x12 = 2,
        I2CMatrix_8x16 = 3,
        PortIO_8 = 4,
        I2CPort_16 = 5,
        IR_Receiver = 6,
        I2C_IOPort = 7,
    };

    public enum eMouseDirection
    {
        None = 0,
        XY_Invert = 1,
        Y_Invert = 2,
        X_Invert = 3,
    };

    public enum eMouseType
    {
        keine = 0,
        FID828 = 1,
        GK38 = 2,
        I2C_M = 3,
        Joystick = 4,
        CirqueTP_I2C = 5,
        AD799X_I2C = 6,
    };
}
