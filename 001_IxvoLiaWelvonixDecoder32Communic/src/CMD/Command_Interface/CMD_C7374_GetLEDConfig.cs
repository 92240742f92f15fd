/*
 * Sends a fixed 12-byte request for the device's LED configuration and checks that the reply is
 * its acknowledgement. The header gets its marker, the LED-query code and length 12 once, in the
 * constructor. GetBytes appends frame number 0 and frame count 1 to that header, each
 * little-endian. ValidateResponse parses the first 12 reply bytes. It accepts the reply when they
 * start with "ICMD" and carry the same command in the low 12 bits. Any colour data the reply may
 * hold is not read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
  public class CMD_C7374_GetLEDConfig : STM32_Command_Base
  {
    #region variables, constructor

    private STM32CommandHeader _header;
    private const int _defaultTimeout_ms = 200;

    private ushort _frameNr;
    /// <summary>
    /// Combined with the never-assigned frame number, each request is frame 0 of 1.
    /// </summary>
    private ushort _frameCount = 1;

    public CMD_C7374_GetLEDConfig()
    {
      // The host-order packing of the ASCII bytes is undone by GetBytes' low-byte-first split on a
      // little-endian host.
      _header.Header = BitConverter.ToUInt32(Encoding.ASCII.GetBytes("ICMD"), 0);
      _header.Command = (ushort)eSTM32Commands.ICMD_GetLEDConfig;
      // 4 + 2 + 2 + 2 + 2 bytes.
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
      // The list holds exactly twelve entries, matching the header's length field.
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
        // The reply must be at least as long as the request. This also keeps the fixed reads of
        // bytes 0 to 11 in range.
        if (Data.Length < _header.Length)
        {
          return false;
        }

        int _offset = 0;

        string _HeaderText = Encoding.ASCII.GetString(Data, _offset, 4);
        _offset += 4;

        // The reply's command is assembled from bytes 4 (low) and 5 (high).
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

        // Only the low 12 bits take part in the comparison; the top four may hold anything.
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
