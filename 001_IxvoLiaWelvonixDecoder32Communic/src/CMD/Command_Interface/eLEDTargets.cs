namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    // !!!!!!FLAGS: ENUMS SHOULD ONLY USED FOR BIT SETS AND SHOULD HAVE VALUES 0, 1, 2, 4, 8 !!!!!!
    public enum eLEDTargets : ushort
    {
      /// <summary>
      /// 0 means no group; 0xFFFF has every bit set, so treat it as a sentinel and not a group
      /// mask.
      /// </summary>
      LEDs_Disabled = 0,
      LED_Group_0 = 1,
      LED_Group_1 = 2,
      LED_Group_2 = 4,
      Unknown = 0xFFFF
    }
}
