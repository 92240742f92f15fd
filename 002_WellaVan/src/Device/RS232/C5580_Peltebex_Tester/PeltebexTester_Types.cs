namespace WellaVan.Device.RS232.C5580_Peltebex_Tester
{
    /// <summary>
    /// Push unit position, sent as one byte.
    /// </summary>
    public enum ePeltebexTesterPush : byte
    {
        Down = 0x00,
        Middle = 0x01,
        Up = 0x02,
    }

    /// <summary>
    /// Command bytes whose accepted replies the handler reports.
    /// </summary>
    public enum ePeltebexTesterCommands : byte
    {
        Calib_SetPushMinPWMValue = (byte)PeltebexTestCommand.eCommandID.WRITE_PUSH_MIN_PWM_VALUE,
        Calib_SetPushMidPWMValue = (byte)PeltebexTestCommand.eCommandID.WRITE_PUSH_MID_PWM_VALUE,
        Calib_SetPushMaxPWMValue = (byte)PeltebexTestCommand.eCommandID.WRITE_PUSH_MAX_PWM_VALUE,
        Test_SetRotationAngle = 0xAA,
        Test_SetPushPosition = 0xAB,
        Test_SetRotationMinAngle = 0xAD,
        Test_SetRotationMidAngle = 0xAE,
        Test_SetRotationMaxAngle = 0xAF,
    }

    /// <summary>
    /// Reply layout: status byte, echoed command, data, CRC.
    /// </summary>
    public enum eDataPos : byte
    {
        eSTATUS = 0,
        eCMD = 1,
    }

    /// <summary>
    /// Frame sizes of the tester protocol. A request is command, data, CRC; a reply is status
    /// (ACK 0xBA / NAK 0xB9), echoed command, data, CRC.
    /// </summary>
    public static class PeltebexTestCommand
    {
        public enum eCommandID : byte
        {
            WRITE_ROTATION_PWM_VALUE = 0x60,
            WRITE_ROTATION_MIN_PWM_VALUE = 0x61,
            WRITE_ROTATION_MAX_PWM_VALUE = 0x62,
            WRITE_ROTATION_MIN_ANGLE = 0x63,
            WRITE_ROTATION_MAX_ANGLE = 0x64,
            WRITE_PUSH_PWM_VALUE = 0x6A,
            WRITE_PUSH_MIN_PWM_VALUE = 0x6B,
            WRITE_PUSH_MID_PWM_VALUE = 0x6C,
            WRITE_PUSH_MAX_PWM_VALUE = 0x6D,
            SAVE_CALIBRATION = 0x6F,
        }

        public enum eCommunicationStatus : byte
        {
            RESPONSE_NAK = 0xB9,
            RESPONSE_ACK = 0xBA,
        }

        /// <summary>
        /// Request frame length in bytes, CRC included; 0 for an unknown command.
        /// </summary>
        public static byte GetLength(byte Command)
        {
            switch (Command)
            {
                case 0x60: case 0x61: case 0x62:             // 16-bit PWM value
                    return 4;
                case 0x92:                                   // cycle index, angle, push, duration (2)
                    return 7;
                case 0x6F: case 0xA0: case 0xA1:             // no data (0xA0/0xA1: start/stop test cycles)
                case 0xAD: case 0xAE: case 0xAF:
                    return 2;
                case 0x63: case 0x64: case 0x6A: case 0x6B: case 0x6C: case 0x6D:
                case 0x91: case 0x9D: case 0x9E: case 0x9F: case 0xAA: case 0xAB:
                    return 3;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Reply frame length in bytes, CRC included; 0 for an unknown command.
        /// </summary>
        public static byte GetResponseLength(byte Command)
        {
            switch (Command)
            {
                case 0x60: case 0x61: case 0x62: case 0x6F:  // no data
                case 0xA0: case 0xA1:
                    return 3;
                case 0x6A: case 0x6B: case 0x6C: case 0x6D:  // value[0], value[1]
                    return 5;
                case 0x63: case 0x64: case 0x91: case 0x92: case 0x9D: case 0x9E:
                case 0x9F: case 0xAA: case 0xAB: case 0xAD: case 0xAE: case 0xAF:
                    return 4;
                default:
                    return 0;
            }
        }
    }

    public delegate void OnPeltebexTesterRotationAngleSetEventHandler(object sender, sbyte Angle);
    public delegate void OnPeltebexTesterPushPositionSetEventHandler(object sender, ePeltebexTesterPush Position);
}
