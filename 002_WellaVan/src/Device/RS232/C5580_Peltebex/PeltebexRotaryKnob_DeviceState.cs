/*
 * Empty state type for the rotary knob; it holds no fields or members.
 */
namespace WellaVan.Device.RS232.C5580_Peltebex
{
    public class PeltebexRotaryKnob_DeviceState
    {
    }
}
