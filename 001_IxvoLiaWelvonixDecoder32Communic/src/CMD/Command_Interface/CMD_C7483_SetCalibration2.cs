/*
 * Builds and validates the 12-byte exchange for the second calibration step. It has the same
 * layout as the first step and differs only in the command code the constructor puts in the
 * header. GetBytes emits the marker, command, length 12 and frame 0 of 1, each lowest byte first.
 * ValidateResponse requires at least 12 reply bytes, the "ICMD" marker and a command equal in its
 * low 12 bits. Reply frame fields are decoded but do not affect the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
  public class CMD_C7483_SetCalibration2 : STM32_Command_Base
  {
    #region variables, constructor

    private STM32CommandHeader _header;
    private const int _defaultTimeout_ms = 200;

    private ushort _frameNr;
    /// <summary>
    /// With the frame number never assigned, every request is frame 0 of 1.
    /// </summary>
    private ushort _frameCount = 1;

    public CMD_C7483_SetCalibration2()
    {
      // This is the host-order 32-bit value of the ASCII marker.
      _header.Header = BitConverter.ToUInt32(Encoding.ASCII.GetBytes("ICMD"), 0);
      _header.Command = (ushort)eSTM32Commands.ICMD_SetCalibration_2;
      // Twelve bytes with no payload.
      _header.Length = 12;
    }

    #endregion



    #region properties

    public override STM32CommandHeader Header { get { return _header; } }
    public override bool ResponseExpected {  get { return true; } }
    public override int ResponseTimeout_ms {  get { return _defaultTimeout_ms; } }

    public ushort FrameNr { get { return _frameNr; } }
    public ushort FrameCount {  get { return _frameCount; } }

    #endregion



    #region functions

    public override byte[] GetBytes()
    {
      // The list is built in the order the reply is parsed: marker, command, length, frame number,
      // frame count.
      List<byte> _bytes = new List<byte>
      {
        (byte)((_header.Header >>  0) & 0xFF),
        (byte)((_header.Header >>  8) & 0xFF),
        (byte)((_header.Header >> 16) & 0xFF),
        (byte)((_header.Header >> 24) & 0xFF),

        (byte)((_header.Command >> 0) & 0xFF),
        (byte)((_header.Command >> 8) & 0xFF),

        (byte)((_header.Length >> 0) & 0xFF),
        (byte)((_header.Length >> 8) & 0xFF),

        (byte)((_frameNr >> 0) & 0xFF),
        (byte)((_frameNr >> 8) & 0xFF),

        (byte)((_frameCount >> 0) & 0xFF),
        (byte)((_frameCount >> 8) & 0xFF)
      };

      return _bytes.ToArray();
    }

    public override bool ValidateResponse(byte[] Data)
    {
      try
      {
        // This guards the reads of bytes 0 to 11. Anything shorter, including an empty array,
        // returns false.
        if (Data.Length < _header.Length)
        {
          return false;
        }

        int _offset = 0;

        string _HeaderText = Encoding.ASCII.GetString(Data, _offset, 4);
        _offset += 4;

        // Bytes 4 (low) and 5 (high) give the reply's command.
        UInt16 _Command = (UInt16)(UInt16)(Data[_offset + 0] | (Data[_offset + 1] << 8));
        _offset += 2;

        UInt16 _Length = (UInt16)(Data[_offset + 0] | (Data[_offset + 1] << 8));
        _offset += 2;

        UInt16 _FrameNr = (UInt16)(Data[_offset + 0] | (Data[_offset + 1] << 8));
        _offset += 2;

        UInt16 _FrameCount = (UInt16)(Data[_offset + 0] | (Data[_offset + 1] << 8));
        _offset += 2;


        if (_HeaderText.Contains("ICMD") == false)
        {
          return false;
        }

        // The top four bits of the received code are discarded before the comparison.
        if ((_Command & 0x0FFF) == _header.Command)
        {
          return true;
        }
      }
      catch (Exception)
      { }

      return false;
    }

    #endregion

  }
}
