/*
 * Builds and checks the 12-byte exchange that starts a zero sequence on the device. The header
 * gets the "ICMD" marker, the zero-sequence command code and length 12 in the constructor, and
 * nothing changes it afterwards. GetBytes serialises header, frame number and frame count as
 * little-endian words. ValidateResponse accepts a reply of at least 12 bytes whose first four
 * bytes read "ICMD" and whose command word matches in its low 12 bits. The frame fields, 0 and 1
 * here, are read from the reply but play no part in the decision.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
  public class CMD_C7083_StartZeroSequence : STM32_Command_Base
  {
    #region variables, constructor

    private STM32CommandHeader _header;
    private const int _defaultTimeout_ms = 200;

    private ushort _frameNr;
    /// <summary>
    /// With the frame number left at its default of 0, the request always reads as the only frame.
    /// </summary>
    private ushort _frameCount = 1;

    public CMD_C7083_StartZeroSequence()
    {
      _header.Header = BitConverter.ToUInt32(Encoding.ASCII.GetBytes("ICMD"), 0);
      _header.Command = (ushort)eSTM32Commands.ICMD_StartZeroSequence;
      // Twelve bytes: marker, command, length, frame number and frame count.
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
      // Bytes go out lowest first, so frame count 1 becomes 0x01, 0x00.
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
        // A reply shorter than the request fails at once. Because of this check, the fixed reads
        // of bytes 0 to 11 below cannot run past the array.
        if (Data.Length < _header.Length)
        {
          return false;
        }

        int _offset = 0;

        string _HeaderText = Encoding.ASCII.GetString(Data, _offset, 4);
        _offset += 4;

        // Combines two bytes little-endian: low byte, plus high byte shifted left by 8.
        UInt16 _Command = (UInt16)(UInt16)(Data[_offset + 0] | (Data[_offset + 1] << 8));
        _offset += 2;

        UInt16 _Length = (UInt16)(Data[_offset + 0] | (Data[_offset + 1] << 8));
        _offset += 2;

        UInt16 _FrameNr = (UInt16)(Data[_offset + 0] | (Data[_offset + 1] << 8));
        _offset += 2;

        UInt16 _FrameCount = (UInt16)(Data[_offset + 0] | (Data[_offset + 1] << 8));
        _offset += 2;


        // Four decoded characters can contain "ICMD" only by being exactly "ICMD". Bytes above
        // 0x7F decode as '?' and fail.
        if (_HeaderText.Contains("ICMD") == false)
        {
          return false;
        }

        // Masking with 0x0FFF drops the top four bits of the reply's code before the comparison.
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
