/*
 * Start and stop commands for the tester's test cycles are sent as a two-byte frame: the command
 * byte plus its CRC-8 from WellaVan.Util.CRC. Length and ResponseLength come from
 * PeltebexTestCommand's tables, which give 2 and 3 for 0xA0 and 0xA1. ValidateResponse checks the
 * CRC, then the status, then the echo, in that order.
 */
using System.Collections.Generic;
using System.Linq;
using WellaVan.Device.Communication;

namespace WellaVan.Device.RS232.C5580_Peltebex_Tester.CMD
{
    /// <summary>
    /// Starts or stops the configured test cycles: command byte and checksum; the rig answers
    /// status, echoed command and checksum.
    /// </summary>
    public abstract class CMD_Test_TestCycles : Command_Base
    {
        private readonly byte _cmd;
        private bool _validationDone = false;

        /// <summary>
        /// Cmd is taken as a raw byte, so the subclasses pass 0xA0 or 0xA1 directly.
        /// </summary>
        protected CMD_Test_TestCycles(byte Cmd)
        {
            _cmd = Cmd;
        }

        public override byte Command { get { return _cmd; } }
        public override byte Length { get { return PeltebexTestCommand.GetLength(_cmd); } }
        /// <summary>
        /// Rebuilds RawData to read its checksum; for Start the frame is A0 69, so CRC is 0x69.
        /// </summary>
        public override byte CRC { get { return RawData.Last(); } }
        public override int ResponseLength { get { return PeltebexTestCommand.GetResponseLength(_cmd); } }

        public override List<byte> RawData
        {
            get
            {
                List<byte> data = new List<byte>() { _cmd };
                data.Add(WellaVan.Util.CRC.GetCRC(data));
                return data;
            }
        }

        public override bool Send(Interface.WelvonixDevice TargetDevice)
        {
            TargetDevice.Write(RawData);
            return true;
        }

        public override eCommunicationErrors ValidateResponse(byte[] ReceivedData)
        {
            // A too-short reply returns before ValidationDone is set and without raising
            // ErrorCount.
            if (ReceivedData.Length < 2)
                return eCommunicationErrors.InvalidFrameLength;

            _validationDone = true;

            // The last reply byte must equal the CRC of all bytes before it.
            if (!WellaVan.Util.CRC.isCRCValid(ReceivedData))
            {
                ErrorCount++;
                return eCommunicationErrors.InvalidCRC;
            }
            // A NAK status counts only when the echoed command matches; any other status or echo
            // falls through to InvalidFrame.
            if (ReceivedData[0] == (byte)PeltebexTestCommand.eCommunicationStatus.RESPONSE_NAK && ReceivedData[1] == Command)
            {
                ErrorCount++;
                return eCommunicationErrors.CommandNAK;
            }
            if (ReceivedData[0] == (byte)PeltebexTestCommand.eCommunicationStatus.RESPONSE_ACK && ReceivedData[1] == Command)
                return eCommunicationErrors.None;

            ErrorCount++;
            return eCommunicationErrors.InvalidFrame;
        }

        public override int FrameNumber { get { return 1; } }
        public override int FrameCount { get { return 1; } }
        public override bool ResponseExpected { get { return true; } }
        public override bool ValidationDone { get { return _validationDone; } }
        public override byte TargetAddr { get { return 0x00; } }
    }

    public class CMD_Test_StartTestCycles : CMD_Test_TestCycles
    {
        public CMD_Test_StartTestCycles() : base(0xA0)
        {
        }
    }

    public class CMD_Test_StopTestCycles : CMD_Test_TestCycles
    {
        public CMD_Test_StopTestCycles() : base(0xA1)
        {
        }
    }
}
