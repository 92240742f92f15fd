/*
 * Wraps a SerialPort as a device that cuts incoming bytes into frames and raises OnDataReceived
 * once per frame. The port's DataReceived handler appends bytes to a queue. Once the configured
 * minimum frame size is queued, GetDataFrames takes frames out, either marked by start and end
 * bytes or as fixed-size blocks. Write adds the same start and end bytes when framing is on, then
 * raises OnDataSend with the payload alone. Connect builds and opens a new port from the
 * descriptor on every call, and Disconnect closes it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using WellaVan.Descriptor;
using WellaVan.Device.Communication;

namespace WellaVan.Interface.RS232
{
  public class WelvonixSerialDevice : WelvonixDevice
  {
    /// <summary>
    /// Raw bytes not yet cut into frames; GetDataFrames replaces the whole queue when it puts an
    /// unfinished frame back.
    /// </summary>
    private ConcurrentQueue<byte> _inBuffer;
    private ConcurrentQueue<List<byte>> _FrameBuffer;
    private WelvonixSerialDeviceDescriptor _RS232Setting;
    private SerialPort _com;
    /// <summary>
    /// Set during Write, Read and receive handling, and exposed through IsBusy.
    /// </summary>
    private bool _isBusy = false;

    public static List<String> GetPortList()
    {
      List<String> p = SerialPort.GetPortNames().ToList();
      // The default string comparison sorts text, not numbers, so COM10 comes before COM2.
      p.Sort();
      return p;
    }

    public WelvonixSerialDevice(WelvonixSerialDeviceDescriptor RS232Descriptor) : base()
    {
      _RS232Setting = RS232Descriptor;
      _FrameBuffer = new ConcurrentQueue<List<byte>>();
      _inBuffer = new ConcurrentQueue<byte>();
    }

    public override event OnDataReceivedEventHandler OnDataReceived;

    public override bool Connect()
    {
      try
      {
        _com = new SerialPort(_RS232Setting.Port, _RS232Setting.BaudRate, _RS232Setting.Parity, _RS232Setting.DataBits, _RS232Setting.StopBits);
        // DataReceived fires on any byte, so the tail of a frame whose head an earlier read left
        // queued is read too; GetDataFrames waits until a whole frame is queued.
        _com.ReceivedBytesThreshold = 1;
        _com.Handshake = Handshake.None;
        _com.DataReceived += new SerialDataReceivedEventHandler(SerialDataReceived);
        _com.Open();
      }
      catch (Exception)
      {
        // Any failure while building or opening the port becomes this one generic exception with
        // no inner exception.
        throw new Exception("WelvonixSerialDevice Connection Failed");
      }
      return true;
    }

    private void SerialDataReceived(object sender, SerialDataReceivedEventArgs args)
    {
      var p = (SerialPort)sender;
      if (p.IsOpen)
      {
        // DataReceived can be raised on another thread before this call ends; the lock keeps the
        // bytes and the frames cut from them in order.
        lock (p)
        try
        {
          _isBusy = true;
          var length = p.BytesToRead;
          if (length > 0)
          {
            var buf = new byte[length];
            p.Read(buf, 0, length);
            foreach (var b in buf)
              _inBuffer.Enqueue(b);

            if (_inBuffer.Count >= _RS232Setting.MinInputFrameSize)
              GetDataFrames();
          }
        }
        catch (Exception ex)
        {
          throw ex;
        }
      }
      _isBusy = false;
    }

    private void GetDataFrames()
    {
      // Each pass takes out one frame; with framing on, the method returns early when only part of
      // a frame is queued.
      while (_inBuffer.Count >= _RS232Setting.MinInputFrameSize)
      {
        List<byte> data = new List<byte>((int)_RS232Setting.MaxInputFrameSize);
        byte inByte = 0x00;

        if (_RS232Setting.UseSTX_ETX_Byte)
        {
          // Bytes before the first start byte are dropped, and if no start byte is queued, the
          // queue is emptied and nothing is raised.
          while (inByte != (byte)eRS232Frame.Start)
          {
            if (!_inBuffer.TryDequeue(out inByte))
              return;
          }

          byte nextByte = 0x00;
          while (_inBuffer.TryDequeue(out inByte))
          {
            // An empty queue counts as a following 0x02.
            if (!_inBuffer.TryPeek(out nextByte))
              nextByte = (byte)eRS232Frame.Start;
            // An end byte closes the frame only when a start byte or nothing follows it. Start, 5,
            // End, 7, End yields the payload 5, End, 7, and the start byte that follows stays
            // queued for the next frame.
            if (inByte == (byte)eRS232Frame.End && nextByte == (byte)eRS232Frame.Start)
              break;
            data.Add(inByte);            
          }

          // If the queue ran dry before an end byte (TryDequeue then gives 0x00), the unfinished
          // frame is put back in front of the queue for the next read.
          if (inByte != (byte)eRS232Frame.End)
          {
            // Queued Start, 1, 2 leaves data 1, 2, which is rebuilt as Start, 1, 2 ahead of any
            // bytes still queued.
            _inBuffer = new ConcurrentQueue<byte>(new byte[] { (byte)eRS232Frame.Start }.Concat(data).Concat(_inBuffer));
            return;
          }
          if (OnDataReceived != null)
            OnDataReceived(this, new Device.Communication.DeviceEventArgs.DataEventArgs(data));
        }
        else
        {
          // The loop guard makes sure at least MinInputFrameSize bytes are queued, and the
          // handler's lock keeps other reads out, so each unframed frame has exactly that many
          // bytes.
          for (int cnt = 0; cnt < _RS232Setting.MinInputFrameSize; cnt++)
          {
            if (_inBuffer.TryDequeue(out inByte))
            {
              data.Add(inByte);
            }
          }
          if (OnDataReceived != null)
            OnDataReceived(this, new Device.Communication.DeviceEventArgs.DataEventArgs(data));
        }
      }
    }

    public override bool Disconnect()
    {
      try
      {
        // The null-conditional call means Disconnect before Connect, or Disconnect twice, does
        // nothing.
        _com?.Close();
        _com = null;
      }
      catch (Exception ex)
      {
        throw ex;
      }
      return true;
    }

    public override bool IsConnected
    {
      get {
        if (_com != null && _com.IsOpen)
          return true;
        else
          return false; 
      }
    }

    public override void Write(List<byte> Data)
    {
      // Writes made while the port is closed are discarded without an error.
      if (_com == null || !_com.IsOpen)
        return;

      _isBusy = true;
      if (_RS232Setting.UseSTX_ETX_Byte)
      {
        // The capacity leaves room for the two framing bytes, so the payload A, B goes out as
        // Start, A, B, End.
        List<byte> t = new List<byte>(Data.Count+2);
        t.Add((byte)eRS232Frame.Start);
        t.AddRange(Data);
        t.Add((byte)eRS232Frame.End);
        _com.Write(t.ToArray(), 0, t.Count);
      }
      else
        _com.Write(Data.ToArray(), 0, Data.Count);

      // Listeners get the payload without the framing bytes.
      if (OnDataSend != null)
        OnDataSend(this, new Device.Communication.DeviceEventArgs.DataEventArgs(Data.ToArray()));
      _isBusy = false;
    }

    public override List<byte> Read()
    {
      _isBusy = true;
      // Returns only the bytes already in the port buffer, without waiting, and an empty list when
      // there are none.
      var length = _com.BytesToRead;
      if (length > 0)
      {
        byte[] bArr = new byte[length];
        _com.Read(bArr, 0, length);
        _isBusy = false;
        return bArr.ToList();
      }
      else
      {
        _isBusy = false;
        return new List<byte>();
      }

    }

    public override event WellaVan.Interface.OnDataSendEventHandler OnDataSend;

    public override event OnConnectionLostEventHandler OnConnectionLost;

    public override bool IsBusy
    {
      get { return _isBusy;}
    }
  }
}
