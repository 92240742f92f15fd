/*
 * Declares the callback signatures for device events, each receiving the raising object as sender;
 * some also carry the new reading or setting, while input, connection-loss and target-status
 * events carry only the sender.
 */
using IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface;
using System.Collections.Generic;

namespace OptiSet
{
    public delegate void OnLuxEventDelegate(object sender, ushort newLuxValue);

    public delegate void OnInputEventDelegate(object sender);

    public delegate void OnButtonEventDelegate(object sender, ulong newButtonValue);


    public delegate void OnTOFEventDelegate(object sender, List<byte> newTOFValues);


    public delegate void OnConfigChangedDelegate(object sender, WELVONIX_OptSwitch_DeviceConfig_V2 newConfig);


    /// <summary>
    /// newStatus arrives as a raw ushort; eTOF_Element_CalibrationStatus names the values 0, 1 and
    /// 2.
    /// </summary>
    public delegate void OnCalibrationStatusChangedDelegate(object sender, ushort newStatus);


    public delegate void OnConnectionLostDelegate(object sender);


    public delegate void OnTargetStatusChangedDelegate (object sender);


    public delegate void OnLEDSettingsChangedDelegate(object sender, List<byte> ledSettings);
}
