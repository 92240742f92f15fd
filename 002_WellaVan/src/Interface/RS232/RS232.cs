using System;
using System.Collections.Generic;
using System.Timers;

namespace WellaVan.Interface.RS232
{
   /// <summary>
   /// Defines RS232 frames
   /// </summary>
   public enum eRS232Frame
   {
      /// Start of frame
      Start = 0x02,
      /// End of frame
      End = 0x03,
   }
}
