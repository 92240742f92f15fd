using System;

namespace WellaVan
{
    /// <summary>
    /// The HID interface of a device that Welvonix_USB_Device opens or looks for.
    /// </summary>
    public enum eWELVONIX_USB_Device_TargetInterface
    {
        IF_GameControl,
        IF_Generic_Report,
        IF_IO_Control,
        IF_Command,
        IF_LED_Control,
        IF_ButtonControl,
        IF_LED_Status,
    }
}
