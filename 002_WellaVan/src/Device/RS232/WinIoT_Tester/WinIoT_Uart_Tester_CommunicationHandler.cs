/*
 * Drives a tester over a serial device by turning test actions into command objects that two
 * background workers move between queues. Public methods such as StartTest or SetNextTestStep
 * enqueue a command and signal the send worker. That worker sends each command and, if a reply is
 * expected, first parks it in a pending queue. Frames from the device are queued by
 * OnNewDataReceived and taken by the receive worker, which pairs each frame with the oldest
 * pending command, validates it and, for a status query, stores the reported status. The workers
 * start in Connect, and Disconnect empties all three queues and ends both workers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WellaVan.Device.Communication;
using WellaVan.Device.Communication.DeviceEventArgs;
using WellaVan.Interface;
using WellaVan.Device.RS232.WinIoT_Tester.CMD;
using System.Threading;
using System.Threading.Tasks;

namespace WellaVan.Device.RS232.WinIoT_Tester
{
  public class WinIoT_Uart_Tester_CommunicationHandler : CommunicationHandler_Base
  {
    // ---------------------------------------------
    // Some public events
    // ---------------------------------------------
    public override event OnMessageReceivedEventHandler OnMessageReceivedEvent;
    public override event OnMessageSendEventHandler OnMessageSendEvent;

    public override event OnDeviceStateChangedEventHandler OnDeviceStateChangedEvent;
    public override event OnAsyncActionCompletedEventHandler OnAsyncActionCompletedEvent;
    public override event OnMessageErrorEventHandler OnMessageErrorEvent;

    // ---------------------------------------------
    // Some private members
    // ---------------------------------------------
    private readonly object _targetStatusLock = new Object();
    /// <summary>
    /// Holds the status from the latest validated GetStatus reply, or the one ResetTest sets
    /// locally; it starts as Unknown.
    /// </summary>
    private eWinIoT_UART_TargetStatus _targetStatus = eWinIoT_UART_TargetStatus.Unknown;
    /// <summary>
    /// Both workers read this after each drained pass, and true ends their loops.
    /// </summary>
    private bool closeConnection = false;

    private WellaVan.Interface.WelvonixDevice _device;
    /// <summary>
    /// Commands waiting to be sent, in the order the public methods queued them.
    /// </summary>
    private ConcurrentQueue<Command_Base> _IOControllerCommandQueue;
    /// <summary>
    /// Sent commands still waiting for a reply, kept in send order so the next frame belongs to the
    /// head.
    /// </summary>
    private ConcurrentQueue<Command_Base> _IOControllerResponseQueue;
    /// <summary>
    /// Frames from the device that have not yet been paired with a pending command.
    /// </summary>
    private ConcurrentQueue<DataEventArgs> _IOControllerResponseDataQueue;

    /// <summary>
    /// Each handler instance has its own trigger events.
    /// </summary>
    private AutoResetEvent DataOutTriggerEvent = new AutoResetEvent(false);
    /// <summary>
    /// Set by OnNewDataReceived for each frame, and by Disconnect to let the receive worker finish.
    /// </summary>
    private AutoResetEvent DataInTriggerEvent = new AutoResetEvent(false);

    public WinIoT_Uart_Tester_CommunicationHandler(WellaVan.Interface.WelvonixDevice TargetDevcie)
    {
      _device = TargetDevcie;
      closeConnection = false;
      _IOControllerCommandQueue = new ConcurrentQueue<Command_Base>();
      _IOControllerResponseQueue = new ConcurrentQueue<Command_Base>();
      _IOControllerResponseDataQueue = new ConcurrentQueue<DataEventArgs>();
    }

    public override void Connect()
    {
      closeConnection = false;
      _device.Connect();
      _device.OnDataReceived += OnNewDataReceived;

      // Each worker waits on its own trigger and drains its queue on each signal.
      Task.Factory.StartNew(() => { DataOut_Handler(); });
      Task.Factory.StartNew(() => { DataIn_Handler(); });
    }

    public override void Disconnect()
    {
      _device.Disconnect();
      // Unsubscribing before the queues are emptied stops the device from adding new frames to the
      // data queue while it is being cleared.
      _device.OnDataReceived -= OnNewDataReceived;

      Command_Base cb;
      DataEventArgs de;
      while (_IOControllerResponseDataQueue.TryDequeue(out de)) { }
      while (_IOControllerResponseQueue.TryDequeue(out cb)) { }
      while (_IOControllerCommandQueue.TryDequeue(out cb)) { }
      // Both tasks wake once more, see closeConnection and end.
      closeConnection = true;
      DataOutTriggerEvent.Set();
      DataInTriggerEvent.Set();
    }

    public eWinIoT_UART_TargetStatus TargetStatus
    {
        get { return _targetStatus; }
        private set
        {
            // Assigning the current status again raises no event.
            if (value != _targetStatus)
            {
                lock (_targetStatusLock)
                {
                    _targetStatus = value;
                }
                // notify all listeners if any...
                if (OnDeviceStateChangedEvent != null)
                {
                    // The event is raised outside the lock, on the thread that set the status.
                    // The event carries eDeviceStates; listeners read the new status from TargetStatus.
                    OnDeviceStateChangedEvent(this, eDeviceStates.APPLICATION_MODE);
                }
            }
        }
    }

    /// <summary>
    /// Runs on the device's receive path and only queues and signals, so validation never holds up
    /// that path.
    /// </summary>
    public override void OnNewDataReceived(object sender, DataEventArgs data)
    {
      _IOControllerResponseDataQueue.Enqueue(data);
      DataInTriggerEvent.Set();
    }

    /// <summary>
    /// Commands expecting a reply are queued for matching before they are sent, so even a quick
    /// reply finds its command; replies must arrive in send order.
    /// </summary>
    private void DataOut_Handler()
    {
      do
      {
        // AutoResetEvent signals do not count up: several enqueues between two waits release one
        // pass, so each pass sends everything queued.
        DataOutTriggerEvent.WaitOne();
        Command_Base cb;
        while (_IOControllerCommandQueue.TryDequeue(out cb))
        {
          if (cb.ResponseExpected)
            _IOControllerResponseQueue.Enqueue(cb);
          cb.Send(_device);
        }
      } while (!closeConnection);
    }

    private void DataIn_Handler()
    {
      do
      {
        DataInTriggerEvent.WaitOne();
        Command_Base cmd;
        DataEventArgs data;
        while (_IOControllerResponseDataQueue.TryDequeue(out data))
        {
          // Each frame uses up the oldest pending command even when validation fails, so with
          // pending A then B, frame fA goes to A and fB to B. A frame that arrives with nothing
          // pending is dropped.
          if (_IOControllerResponseQueue.TryDequeue(out cmd))
          {
            if (cmd.ValidateResponse(data.Data) == eCommunicationErrors.None)
            {
              // Commands without a case, and the cases that only break, are consumed and nothing
              // else happens.
              switch ((eWinIoT_UART_Commands)cmd.Command)
              {
                case eWinIoT_UART_Commands.Disconnect:
                  OnStateChangedEvent(eWinIoT_UART_Tester_State.DeInit);
                  break;
                case eWinIoT_UART_Commands.Connect:
                  OnStateChangedEvent(eWinIoT_UART_Tester_State.Initialising);
                  break;
                case eWinIoT_UART_Commands.GetStatus:
                  // The cached status changes only here and in ResetTest, and any change raises
                  // OnDeviceStateChangedEvent on this worker's thread.
                  TargetStatus = ((CMD_IoT_RS232_GetStatus)cmd).Status;
                  break;
                case eWinIoT_UART_Commands.SetStatus:
                  break;
                case eWinIoT_UART_Commands.SetParameter:
                  break;
                case eWinIoT_UART_Commands.GetParameter:
                  break;
              }
            }
          }
        }
      } while (!closeConnection);
    }

    private void OnStateChangedEvent(eWinIoT_UART_Tester_State newState)
    {
    }

    public void StartTest()
    {
      CMD_IoT_RS232_Connect cmd = new CMD_IoT_RS232_Connect();
      _IOControllerCommandQueue.Enqueue(cmd);
      DataOutTriggerEvent.Set();
    }

    public void ResetTest()
    {
      // The status is set locally before the command is sent, so listeners are told at once rather
      // than after the target replies.
      TargetStatus = eWinIoT_UART_TargetStatus.Init_Done;
      CMD_IoT_RS232_SetStatus cmd = new CMD_IoT_RS232_SetStatus(TargetStatus);
      _IOControllerCommandQueue.Enqueue(cmd);
      DataOutTriggerEvent.Set();
    }

    public void AbortTest()
    {
      CMD_IoT_RS232_Disconnect cmd = new CMD_IoT_RS232_Disconnect();
      _IOControllerCommandQueue.Enqueue(cmd);
      DataOutTriggerEvent.Set();
    }

    public void GetStatus()
    {
      CMD_IoT_RS232_GetStatus cmd = new CMD_IoT_RS232_GetStatus();
      _IOControllerCommandQueue.Enqueue(cmd);
      DataOutTriggerEvent.Set();
    }

    public void SetDeviceInfoBlock(string InfoString)
    {
      List<byte> InfoBlock = new List<byte>();
      // The list created above is replaced by the encoded bytes.
      InfoBlock = StringToByte(InfoString);
      CMD_IoT_RS232_SetParameter cmd = new CMD_IoT_RS232_SetParameter(InfoBlock);
      _IOControllerCommandQueue.Enqueue(cmd);
      DataOutTriggerEvent.Set();
    }

    private List<byte> StringToByte(String str)
    {
      // ASCIIEncoding turns each character outside 0 to 127 into '?', so the block has exactly one
      // byte per UTF-16 character.
      ASCIIEncoding enc = new ASCIIEncoding();

      return enc.GetBytes(str).ToList();
    }

    private String ByteToString(List<byte> arr)
    {
      // Each byte above 127 decodes to '?'.
      ASCIIEncoding enc = new ASCIIEncoding();

      return enc.GetString(arr.ToArray());
    }

    public void SetNextTestStep()
    {
      // The next step is the cached status byte plus one, cast back to a byte: 3 becomes 4, and
      // 255 becomes 256, which wraps to 0. It depends on the last GetStatus reply or ResetTest,
      // because the cache is not refreshed here.
      uint p = (byte)TargetStatus;
      p++;
      CMD_IoT_RS232_SetStatus cmd = new CMD_IoT_RS232_SetStatus((eWinIoT_UART_TargetStatus)((byte)p));
      _IOControllerCommandQueue.Enqueue(cmd);
      DataOutTriggerEvent.Set();
    }

    public void SetTestDone()
    {
      // Unlike ResetTest, this does not change the cached status, which stays as it is until a
      // later GetStatus reply is validated.
      CMD_IoT_RS232_SetStatus cmd = new CMD_IoT_RS232_SetStatus(eWinIoT_UART_TargetStatus.Test_Passed);
      _IOControllerCommandQueue.Enqueue(cmd);
      DataOutTriggerEvent.Set();
    }

    public void SetTestFailed()
    {
      CMD_IoT_RS232_SetStatus cmd = new CMD_IoT_RS232_SetStatus(eWinIoT_UART_TargetStatus.Test_Failed);
      _IOControllerCommandQueue.Enqueue(cmd);
      DataOutTriggerEvent.Set();
    }

  }
}
