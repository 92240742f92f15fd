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

   /// <summary>
   /// Defines event handler of Data Sent Event
   /// </summary>
   /// <param name="sender">Object that throws Data Sent event</param>
   /// <param name="Data">List of byte data passed by encapsulated Data Sent event in RS232 object</param>
   public delegate void OnDataSendEventHandler(object sender, List<byte> Data);
}
