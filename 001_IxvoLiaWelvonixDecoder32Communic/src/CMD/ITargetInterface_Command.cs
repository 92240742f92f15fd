/*
 * Declares a target's command set. It covers settings and configuration transfer, sample retrieval
 * and clearing, sampling and zero sequences, LED configuration and state, status, two calibrations
 * and a factory reset. Every method returns void, so the interface reports outcomes only through
 * its three events.
 */
using System;
namespace IxvoLia.WelvonixDecoder32_Communication.CMD
{
    public interface ITargetInterface_Command
    {
      void GetSettings();
      void GetConfig();

      /// <summary>
      /// SetSettings, SetConfig and SetLEDConfig all accept the shared STM32_Parameter_Base type.
      /// </summary>
      void SetSettings(STM32_Parameter_Base Settings);
      void SetConfig(STM32_Parameter_Base Settings);
      
      void GetSamples();
      void ClearSamples();

      void StartSampling();
      void StopSampling();
      void StartSamplingSequence();
      void StopSamplingSequence();
      void StartZeroSequence();

      void GetLEDConfig();
      void GetLEDConfig(UInt16 ConfigurationIndex);
      void SetLEDConfig(STM32_Parameter_Base Settings);

      void GetLEDState();
      void SetLEDState(UInt16 NewLEDState);

      void GetStatus();

      void SetCalibration_1();
      void SetCalibration_2();

      void FactoryReset();

      event Command_Interface_ParameterEventHandler OnSettingsChanged;
      /// <summary>
      /// OnCommandExecuted and OnCommandFailed share one handler type, so one handler can serve
      /// both events.
      /// </summary>
      event Command_Interface_CommandEventHandler OnCommandExecuted;
      event Command_Interface_CommandEventHandler OnCommandFailed;
    }
}
