/*
 * Byte-wide bootloader command codes plus the ACK and NAK reply bytes. All fifteen values are
 * distinct, so one received byte maps to at most one member.
 */
namespace IxvoLia.RS232_Bootloader.CMD
{
    public enum eRS232_BootloaderCommands : byte
    {
      /// <summary>
      /// Each value is set explicitly, and declaration order does not follow the numeric codes.
      /// </summary>
      EnterBootloaderMode   = 0x7F,
      Get                   = 0x00,
      GetVersion            = 0x01,
      GetID                 = 0x02,
      ReadMemory            = 0x11,
      Go                    = 0x21,
      WriteMemory           = 0x31,
      Erase                 = 0x43,
      ExtErase              = 0x44,
      Write_Protect         = 0x63,
      Write_Unprotect       = 0x73,
      Read_Protect          = 0x82,
      Read_Unprotect        = 0x92,  
      ACK                   = 0x79,
      NAK                   = 0x1F
    }
}
