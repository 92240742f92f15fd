namespace WellaVan.Device.RS232.WinIoT_Tester
{
    /// <summary>
    /// Command bytes of the WinIoT tester, as its CMD classes send them; AbortTest sends
    /// Disconnect.
    /// </summary>
    public enum eWinIoT_UART_Commands : byte
    {
        Disconnect = 0x70,
        Connect = 0x71,
        GetStatus = 0x72,
        SetStatus = 0x73,
        GetParameter = 0x74,
        SetParameter = 0x75,
    }

    /// <summary>
    /// Test status of the target, one byte on the wire; a next test step is the status plus one.
    /// </summary>
    public enum eWinIoT_UART_TargetStatus : byte
    {
        Unknown = 0x00,
        Init_Done = 0x01,
        Test_Passed = 0xFE,
        Test_Failed = 0xFF,
    }

    public enum eWinIoT_UART_Tester_State
    {
        DeInit,
        Initialising,
    }
}
