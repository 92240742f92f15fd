/*
 * Declares a disposable firmware update service for a chosen target CPU. It covers flashing, mass
 * erase, reading back, validating and parsing image files, along with a busy flag, raw sector
 * data, and progress and failure events. The four UpdateFirmware overloads pick the target by
 * eTarget_CPU or dfuInterfaceDetails and the image by file path or SRecord. Only the first
 * overload offers a mass-erase switch.
 */
using System;
namespace IxvoLia
{
    public interface IFirmwareUpdate : IDisposable
    {
      void UpdateFirmware(eTarget_CPU TargetCPU, string DFU_FilePath, bool DoMassErase, bool SkipEmptySectors, bool DetachAfterVerify);
      void MassErase(eTarget_CPU TargetCPU);
      /// <summary>
      /// Returns a bool and reports VID, PID and Version through out parameters.
      /// </summary>
      bool ParseDFU_File(string Filepath, out UInt16 VID, out UInt16 PID, out UInt16 Version);
      void ReadFirmware(eTarget_CPU TargetCPU);
      bool ValidateFirmware(eTarget_CPU TargetCPU);

      bool isBusy { get; }

      bool FirmwareUpdateProgress(string DFU_FilePath);
      bool Exit();

      void UpdateFirmware(eTarget_CPU TargetCPU, RenbeRen.FileFormat.SRecord sRecord, bool SkipEmptySectors, bool DetachAfterVerify);
      void UpdateFirmware(dfuInterfaceDetails TargetInfo, RenbeRen.FileFormat.SRecord sRecord, bool SkipEmptySectors, bool DetachAfterVerify);
      void UpdateFirmware(dfuInterfaceDetails TargetInfo, string DFU_FilePath, bool SkipEmptySectors, bool DetachAfterVerify);
      
      System.Collections.Generic.List <RenbeRen.FileFormat.MappingSector> RawData { get; }

      event FirmwareUpdateProgressEventHandler OnFirmwareUpdateProgress;
      event FirmwareUpdateProgressFailedEventHandler OnFirmwareUpdateProgressFailed;
    }

    /// <summary>
    /// Has no explicit values, so UNKNOWN is 0, the default of an unset field.
    /// </summary>
    public enum eTarget_CPU
    {
      UNKNOWN,
      STM32F072RBT6,
      STM32L072KBU,
      APM32F072RBT
    }
}
