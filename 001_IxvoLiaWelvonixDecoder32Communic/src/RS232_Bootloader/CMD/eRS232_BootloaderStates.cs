/*
 * Lists bootloader states; only Default_State is set, at 0, so the rest take 1 to 13 in order, and
 * reordering renumbers them.
 */
namespace IxvoLia.RS232_Bootloader.CMD
{
    public enum eRS232_BootloaderStates
    {
      Default_State = 0,
        
      Bootloader_State,
      Get_State,
      GetVersion_State,
      GetID_State,
      ReadMemory_State,
      Go_State,
      WriteMemory_State,
      Erase_State,
      ExtErase_State,
      Write_Protect_State,
      Write_Unprotect_State,
      Read_Protect_State,
      Read_Unprotect_State
    }
}
