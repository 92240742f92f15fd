using System;

namespace WellaVan
{
    /// <summary>
    /// The controller family of an opened device, as told by the interface it was found on.
    /// </summary>
    public enum eWELVONIX_USB_Device_TargetHardware
    {
        Unknown,
        ATMEL_ATMega,
        STM32,
    }
}
