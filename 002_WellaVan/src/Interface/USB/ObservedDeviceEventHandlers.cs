using System;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;
using WellaVan.Interface;

namespace WellaVan.Interface.USB
{
   /// <summary>
   /// Defines Observed Device Attached event handler
   /// </summary>
   /// <param name="sender">Object that throws Observed Device Attached  event</param>
   /// <param name="VID">Vendor ID received by encapsulated Observed Device Attached event</param>
   /// <param name="PID">Product ID received by encapsulated Observed Device Attached event</param>
   public delegate void OnObservedDeviceAttachedEventHandler(object sender, UInt16 VID, UInt16 PID);

   /// <summary>
   /// Defines Observed Device Detached event handler
   /// </summary>
   /// <param name="sender">Object that throws Observed Device Detached  event</param>
   /// <param name="VID">Vendor ID received by encapsulated Observed Device Detached event</param>
   /// <param name="PID">Product ID received by encapsulated Observed Device Detached event</param>
   public delegate void OnObservedDeviceDetachedEventHandler(object sender, UInt16 VID, UInt16 PID);
}
