/*
 * Declares target info and bootloader start calls, each also offered with a UInt16 PID.
 */
using System;
namespace IxvoLia.WelvonixDecoder32_Communication.CMD
{
    public interface ITargetInterface_Bootloader
    {
      void GetTargetInfo();
      void GetTargetInfo(UInt16 PID);
      void StartBootLoader();
      void StartBootLoader(UInt16 PID);
    }
}
