/*
 * Rotary knob commands each send one byte, their ePeltebexRotaryKnobCommands value, through
 * WelvonixDevice.Write and expect a one-byte echo. The four request commands only pass their byte
 * to the shared base. CMD_DataFrame instead overrides ValidateResponse to decode the six-byte data
 * frame that starts with 0x96 into Angle and IsButtonPressed.
 */
using System;
using System.Collections.Generic;
using WellaVan.Device.Communication;
using WellaVan.Interface;

namespace WellaVan.Device.RS232.C5580_Peltebex.CMD
{
    /// <summary>
    /// A knob command is its single command byte, without checksum; the knob echoes that byte.
    /// </summary>
    public abstract class PeltebexRotaryKnob_Command : Command_Base
    {
        private readonly byte _cmd;
        private bool _validationDone = false;

        protected PeltebexRotaryKnob_Command(ePeltebexRotaryKnobCommands Cmd)
        {
            _cmd = (byte)Cmd;
        }

        public override byte Command { get { return _cmd; } }
        public override byte Length { get { return 1; } }

        public override byte CRC
        {
            // The knob protocol has no checksum.
            get { throw new NotImplementedException(); }
        }

        public override int ResponseLength { get { return 1; } }
        /// <summary>
        /// A new one-byte list is built on each read, so callers may keep or change it without
        /// affecting the command.
        /// </summary>
        public override List<byte> RawData { get { return new List<byte>() { _cmd }; } }

        /// <summary>
        /// Writes the one byte without checking IsConnected or IsBusy, and returns true in every
        /// case.
        /// </summary>
        public override bool Send(WelvonixDevice TargetDevice)
        {
            TargetDevice.Write(RawData);
            return true;
        }

        /// <summary>
        /// Marks the command validated before comparing, so ValidationDone is true even after a
        /// mismatch. Only ReceivedData[0] is looked at, so a reply needs at least one byte, and a
        /// longer reply passes if its first byte matches.
        /// </summary>
        public override eCommunicationErrors ValidateResponse(byte[] ReceivedData)
        {
            _validationDone = true;
            if (ReceivedData[0] != _cmd)
            {
                ErrorCount++;
                return eCommunicationErrors.UnexpectedResponse;
            }
            return eCommunicationErrors.None;
        }

        public override int FrameNumber { get { return 1; } }
        public override int FrameCount { get { return 1; } }
        public override bool ResponseExpected { get { return true; } }
        public override bool ValidationDone { get { return _validationDone; } }
        public override byte TargetAddr { get { return 0x00; } }
    }

    public class CMD_RequestData : PeltebexRotaryKnob_Command
    {
        public CMD_RequestData() : base(ePeltebexRotaryKnobCommands.RequestData) { }
    }

    public class CMD_SetZeroPosition : PeltebexRotaryKnob_Command
    {
        public CMD_SetZeroPosition() : base(ePeltebexRotaryKnobCommands.SetZeroPosition) { }
    }

    /// <summary>
    /// Answered by a data frame instead of an echo.
    /// </summary>
    public class CMD_AutoDataOn : PeltebexRotaryKnob_Command
    {
        public CMD_AutoDataOn() : base(ePeltebexRotaryKnobCommands.AutoDataOn) { }
    }

    public class CMD_AutoDataOff : PeltebexRotaryKnob_Command
    {
        public CMD_AutoDataOff() : base(ePeltebexRotaryKnobCommands.AutoDataOff) { }
    }

    /// <summary>
    /// The knob's 6-byte data frame: 0x96, the angle as a signed 32-bit big-endian number, then the
    /// button state (0 released, else pressed).
    /// </summary>
    public class CMD_DataFrame : PeltebexRotaryKnob_Command
    {
        public CMD_DataFrame() : base(ePeltebexRotaryKnobCommands.FrameStart) { }

        public int Angle { get; private set; }
        public bool IsButtonPressed { get; private set; }

        public override eCommunicationErrors ValidateResponse(byte[] ReceivedData)
        {
            if (ReceivedData.Length < 6)
                return eCommunicationErrors.InvalidFrameLength;
            if (ReceivedData[0] != Command)
                return eCommunicationErrors.InvalidFrame;
            // Bytes 1 to 4 are combined big-endian, and a byte shifted into bit 31 sets the sign.
            // For example, 0xFF 0xFF 0xFF 0xFE yields -2 and 0x00 0x00 0x01 0x2C yields 300.
            Angle = (ReceivedData[1] << 24) | (ReceivedData[2] << 16) | (ReceivedData[3] << 8) | ReceivedData[4];
            IsButtonPressed = ReceivedData[5] != 0;
            return eCommunicationErrors.None;
        }
    }
}
