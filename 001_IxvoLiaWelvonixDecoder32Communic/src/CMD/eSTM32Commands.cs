/*
 * Lists command codes as UInt16, the same width as STM32CommandHeader.Command. The codes fall into
 * boot, configuration, numbered interface and data frame groups.
 */
using System;
namespace IxvoLia.WelvonixDecoder32_Communication.CMD
{
    public enum eSTM32Commands : UInt16
    {
      /// <summary>
      /// Unknown is 0, the value an unset field of this type holds.
      /// </summary>
      Unknown = 0,

      BOOT_StartBootLoader = 0xC0DE,
      BOOT_GetDeviceInfos = 0xD1F0,

      CONF_GetParameter = 0x0C01,
      CONF_SetParameter = 0x0C02,

      /// <summary>
      /// Interface codes run 0x0001 to 0x0012 without gaps, and get/set pairs take consecutive
      /// codes, for example 0x0001/0x0002 and 0x000C/0x000D.
      /// </summary>
      ICMD_GetDeviceSettings = 0x0001,
      ICMD_SetDeviceSettings = 0x0002,
      ICMD_GetDeviceConfig = 0x0003,
      ICMD_SetDeviceConfig = 0x0004,
      ICMD_GetSamples = 0x0005,
      ICMD_ClearSamples = 0x0006,
      ICMD_StartSampling = 0x0007,
      ICMD_StopSampling = 0x0008,
      ICMD_StartSamplingSequence = 0x0009,
      ICMD_StopSamplingSequence = 0x000A,
      ICMD_StartZeroSequence = 0x000B,
      ICMD_GetLEDConfig = 0x000C,
      ICMD_SetLEDConfig = 0x000D,
      ICMD_GetDeviceState = 0x000E,
      ICMD_GetLEDState = 0x000F,
      ICMD_SetLEDState = 0x0010,
      ICMD_SetCalibration_1 = 0x0011,
      ICMD_SetCalibration_2 = 0x0012,

      /// <summary>
      /// Stands apart at 0x00FA, outside the consecutive range.
      /// </summary>
      ICMD_FactoryReset = 0x00FA,

      CMD_DataFrame = 0x0CDF,
    }
}
