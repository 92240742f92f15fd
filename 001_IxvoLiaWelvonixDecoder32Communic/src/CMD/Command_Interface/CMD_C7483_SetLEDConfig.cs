/*
 * Sends a colour to the device: a 15-byte request holding red, green and blue values, plus a check
 * of the device's acknowledgement. The constructor takes the three values from the first three
 * entries of the given array and fixes the header with length 15. GetBytes writes the 12-byte
 * header-and-frame block little-endian and appends the three colour bytes. ValidateResponse
 * expects a reply at least as long as this request. It then checks the "ICMD" marker and the low
 * 12 bits of the command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
  public class CMD_C7483_SetLEDConfig : STM32_Command_Base
  {
    #region variables, constructor

    private STM32CommandHeader _header;
    private const int _defaultTimeout_ms = 200;

    private ushort _frameNr;
    /// <summary>
    /// The frame number stays 0, so each request is frame 0 of 1.
    /// </summary>
    private ushort _frameCount = 1;

    private byte _RValue;
    private byte _GValue;
    private byte _BValue;

    /// <summary>
    /// The array must hold at least three values. Entries beyond the third are ignored, and a null
    /// array throws when its length is read.
    /// </summary>
    public CMD_C7483_SetLEDConfig(byte[] LED_Values)
    {
      if (LED_Values.Length < 3)
      {
        throw new Exception("Invalid Parameter!");
      }

      _header.Header = BitConverter.ToUInt32(Encoding.ASCII.GetBytes("ICMD"), 0);
      _header.Command = (ushort)eSTM32Commands.ICMD_SetLEDConfig;
      // 12 bytes of header and frame fields, plus one byte each for red, green and blue.
      _header.Length = 15;

      // The order R, G, B here is the order in which GetBytes sends them.
      _RValue = LED_Values[0];
      _GValue = LED_Values[1];
      _BValue = LED_Values[2];
    }

    #endregion



    #region properties

    public override STM32CommandHeader Header { get { return _header; } }
    public override bool ResponseExpected {  get { return true; } }
    public override int ResponseTimeout_ms {  get { return _defaultTimeout_ms; } }

    public ushort FrameNr { get { return _frameNr; } }
    public ushort FrameCount {  get { return _frameCount; } }
    public byte R { get { return _RValue; } }
    public byte G { get { return _GValue; } }
    public byte B { get { return _BValue; } }

    #endregion



    #region functions

    public override byte[] GetBytes()
    {
      // The first twelve entries are laid out like every other request, lowest byte first. The
      // colour bytes follow at offsets 12, 13 and 14, e.g. {255, 0, 64} ends the request with
      // 0xFF, 0x00, 0x40.
      List<byte> _bytes = new List<byte>
      {
        (byte)((_header.Header >>  0) & 0xFF),
        (byte)((_header.Header >>  8) & 0xFF),
        (byte)((_header.Header >> 16) & 0xFF),
        (byte)((_header.Header >> 24) & 0xFF),

        (byte)((_header.Command >>  0) & 0xFF),
        (byte)((_header.Command >>  8) & 0xFF),

        (byte)((_header.Length >>  0) & 0xFF),
        (byte)((_header.Length >>  8) & 0xFF),

        (byte)((_frameNr >>  0) & 0xFF),
        (byte)((_frameNr >>  8) & 0xFF),

        (byte)((_frameCount >>  0) & 0xFF),
        (byte)((_frameCount >>  8) & 0xFF),

        (byte)_RValue,
        (byte)_GValue,
        (byte)_BValue,
      };

      return _bytes.ToArray();
    }

    public override bool ValidateResponse(byte[] Data)
    {
      try
      {
        // The minimum here is 15, the request length, although only bytes 0 to 11 are read below.
        // A 12-byte reply is therefore rejected.
        if (Data.Length < _header.Length)
        {
          return false;
        }

        int _offset = 0;

        string _HeaderText = Encoding.ASCII.GetString(Data, _offset, 4);
        _offset += 4;

        // The command word comes from bytes 4 and 5.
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

        // The match ignores the top four bits of the reply's code.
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
