/*
 * Requests the device state and keeps the calibration word the device reports. The constructor
 * builds a 12-byte header, and GetBytes serialises it with frame 0 of 1, little-endian.
 * ValidateResponse reads the reply's header and frame fields plus one more 16-bit word at bytes 12
 * and 13. It accepts the reply only when the marker matches, the command agrees in its low 12 bits
 * and the frame is the last of its sequence. Only then is DeviceCalibrationState updated. Callers
 * should therefore read that property after a successful validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
  public class CMD_C7483_GetDeviceState : STM32_Command_Base
  {
    #region variables, constructor

    private STM32CommandHeader _header;
    private const int _defaultTimeout_ms = 200;

    private ushort _frameNr;
    private ushort _frameCount = 1;
    /// <summary>
    /// Holds the calibration word from the last accepted reply. It is 0 until one arrives, and
    /// rejected replies leave it unchanged.
    /// </summary>
    private ushort _DeviceCalibrationState;

    public CMD_C7483_GetDeviceState()
    {
      _header.Header = BitConverter.ToUInt32(Encoding.ASCII.GetBytes("ICMD"), 0);
      _header.Command = (ushort)eSTM32Commands.ICMD_GetDeviceState;
      // Length of the request itself. The reply read below spans 14 bytes.
      _header.Length = 12;
    }

    #endregion



    #region properties

    public ushort FrameNr { get { return _frameNr; } }
    public ushort FrameCount {  get { return _frameCount; } }

    public ushort DeviceCalibrationState { get { return _DeviceCalibrationState; } }

    public override STM32CommandHeader Header { get { return _header; } }

    #endregion



    #region functions

    public override byte[] GetBytes()
    {
      try
      {
        // Fields go out lowest byte first in header order, followed by frame number and frame
        // count.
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
      catch (Exception e)
      {
        throw e;
      }
    }

    public override bool ValidateResponse(byte[] Data)
    {
      try
      {
        // Only 12 bytes are guaranteed here. A 12- or 13-byte reply passes this check, but reading
        // byte 12 or 13 below then throws, and the catch returns false.
        if (Data.Length < _header.Length)
        {
          return false;
        }

        int _offset = 0;

        string _HeaderText = Encoding.ASCII.GetString(Data, _offset, 4);
        _offset += 4;

        UInt16 _Command = (UInt16)(UInt16)(Data[_offset + 0] | (Data[_offset + 1] << 8));
        _offset += 2;

        UInt16 _Length = (UInt16)(Data[_offset + 0] | (Data[_offset + 1] << 8));
        _offset += 2;

        UInt16 _FrameNr = (UInt16)(Data[_offset + 0] | (Data[_offset + 1] << 8));
        _offset += 2;

        UInt16 _FrameCount = (UInt16)(Data[_offset + 0] | (Data[_offset + 1] << 8));
        _offset += 2;

        // The extra word sits right after the frame fields: byte 12 is the low half and byte 13
        // the high half.
        UInt16 _CalibrationState = (UInt16)(Data[_offset + 0] | (Data[_offset + 1] << 8));
        _offset += 2;


        if (_HeaderText.Contains("ICMD") == false)
        {
          return false;
        }

        // The frame test accepts only the last frame, e.g. frame 0 of 1, but not frame 0 of 2.
        if (((_Command & 0x0FFF) == _header.Command) && (_FrameCount == (_FrameNr + 1)))
        {
          // The stored state changes only on this path, after every check has passed.
          _DeviceCalibrationState = _CalibrationState;
          return true;
        }
      }
      catch (Exception)
      { }

      return false;
    }
    public override bool ResponseExpected { get { return true; } }
    public override int ResponseTimeout_ms { get { return _defaultTimeout_ms; } }


    #endregion
  
  }
}
