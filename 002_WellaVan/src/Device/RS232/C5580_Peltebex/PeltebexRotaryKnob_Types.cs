namespace WellaVan.Device.RS232.C5580_Peltebex
{
    /// <summary>
    /// First byte of what the knob sends: the echo of a command, or 0x96 (150) starting a data
    /// frame.
    /// </summary>
    public enum ePeltebexRotaryKnobCommands : byte
    {
        RequestData = 0x91,
        SetZeroPosition = 0x92,
        AutoDataOn = 0x93,
        AutoDataOff = 0x94,
        FrameStart = 0x96,
    }

    public enum ePeltebexRotaryKnobErrors
    {
        ErrorNone,
    }

    public delegate void OnRotaryKnobPositionChangedEventHandler(object sender, int Angle);
    public delegate void OnRotaryKnobButtonStateChangedEventHandler(object sender, bool IsButtonPressed);
    public delegate void OnRotaryKnobErrorOccuredEventHandler(object sender, ePeltebexRotaryKnobErrors Error);
    public delegate void OnRotaryKnobUpdatedEventHandler(object sender, int Angle, bool IsButtonPressed, ePeltebexRotaryKnobErrors Error);
}
