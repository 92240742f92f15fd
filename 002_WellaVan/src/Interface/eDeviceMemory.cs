using System;

namespace WellaVan.Interface
{
   /// <summary>
   /// Defines Memory type
   /// </summary>
   public enum eDeviceMemory : byte
   { 
      /// FLASH Memory
      FLASH = 0xFF,
      /// EEPROM Memory
      EEPROM = 0xEE,
   }
}
