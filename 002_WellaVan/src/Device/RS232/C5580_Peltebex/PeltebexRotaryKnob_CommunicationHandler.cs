using WellaVan.Device.Communication;
using WellaVan.Device.Communication.DeviceEventArgs;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Timers;
using WellaVan.Device.RS232.C5580_Peltebex.CMD;
using WellaVan.Interface;
using WellaVan.Interface.RS232;

namespace WellaVan.Device.RS232.C5580_Peltebex
{
    public class PeltebexRotaryKnob_CommunicationHandler : CommunicationHandler_Base, IDisposable
    {
        #region Variables

        private WelvonixSerialDevice _device;
        private PeltebexRotaryKnob_DeviceState _DeviceState;
        eDeviceStates _State = eDeviceStates.DISCONNECTED;

        //'commands' pending to be executed.
        private ConcurrentQueue<Command_Base> _CommandQueue;
        /// <summary>
        /// Commands waiting to be resent. They take priority over _CommandQueue.
        /// </summary>
        private ConcurrentStack<Command_Base> _DeviceCommandStack;
        //'commands' sent to the device.
        private ConcurrentQueue<Command_Base> _ResponseQueue;
        /// <summary>
        /// Created and reset here, but never read or written in this class.
        /// </summary>
        private ConcurrentStack<Command_Base> _ResponseStack;

        private ConcurrentQueue<DataEventArgs> _ReceivedDataQueue;
        /// <summary>
        /// Holds bytes of a frame that arrived split across serial chunks until six are available.
        /// </summary>
        private ConcurrentQueue<byte> _DataFrameBuffer;

        private Thread _DeviceReaderThread;
        private readonly object _ReadLock = new object();
        private bool _exitReaderThread = false;

        private Thread _DeviceWriterThread;
        private readonly object _WriteLock = new object();
        private bool _exitWriterThread = false;
        private System.Timers.Timer _AsyncCommunicationTimer;
        private double _timeout = 200;

        bool _disposed = false;

        #endregion Variables

        #region Construction

        public PeltebexRotaryKnob_CommunicationHandler(WelvonixSerialDevice SerialDevice)
        {
            //Device interface
            _device = SerialDevice;

            //Device type
            _DeviceState = new PeltebexRotaryKnob_DeviceState();

            //Timer for a timeout occurrence of an asynchronous command
            _AsyncCommunicationTimer = new System.Timers.Timer();

            #region Prepare device communications

            //Internal containers for commands
            _CommandQueue = new ConcurrentQueue<Command_Base>();
            _ResponseQueue = new ConcurrentQueue<Command_Base>();
            _ReceivedDataQueue = new ConcurrentQueue<DataEventArgs>();
            _DataFrameBuffer = new ConcurrentQueue<byte>();

            _DeviceCommandStack = new ConcurrentStack<Command_Base>();
            _ResponseStack = new ConcurrentStack<Command_Base>();

            //Prepare the communication threads
            _DeviceReaderThread = new Thread(this.ReadData);
            _DeviceReaderThread.Name = "RotKnob_DeviceReaderThread";
            _DeviceWriterThread = new Thread(this.WriteData);
            _DeviceWriterThread.Name = "RotKnob_DeviceWriterThread";

            #endregion Prepare device communications

            //In case we need to shut down the application we want to abort the writing and reading thread aswell.
            _DeviceReaderThread.IsBackground = true;
            // Background threads do not keep the process alive at shutdown.
            _DeviceWriterThread.IsBackground = true;

            //setup async communication timer
            _AsyncCommunicationTimer.Interval = _timeout;
            // AutoReset false makes the timer fire at most once per start. The interval is in
            // milliseconds.
            _AsyncCommunicationTimer.AutoReset = false;
            _AsyncCommunicationTimer.Enabled = false;
            //timeout timer should only run once for each command

            _AsyncCommunicationTimer.Elapsed += AsyncCommunicationTimeOutOccured;

            //Hook into incoming data events of the serial component
            _device.OnDataReceived += OnNewDataReceived;

            // Construction already connects and starts both threads. Connect acts only in the
            // DISCONNECTED state, so a second call does nothing.
            Connect();
        }

        #endregion Construction

        #region OnDataReceived

        /// <summary>
        /// Occurs when a new dataset received by the serial port
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="ReceivedData">Event arguments</param>
        public override void OnNewDataReceived(object sender, DataEventArgs ReceivedData)
        {
            // Data from any other serial device is ignored.
            if (sender != _device)
                return;

            // A chunk whose first byte is 150, or any chunk while a partial frame is still
            // buffered, is gathered into six-byte frames. Every other chunk is queued unchanged as
            // one item.
            if (ReceivedData.Data[0] == (byte)ePeltebexRotaryKnobCommands.FrameStart || _DataFrameBuffer.Count > 0)
            {
                foreach (var b in ReceivedData.Data)
                    _DataFrameBuffer.Enqueue(b);
                // A frame is cut whenever six bytes are buffered. For example, 4 buffered bytes
                // plus a 4-byte chunk gives 8, so one frame is emitted and 2 bytes stay buffered.
                while (_DataFrameBuffer.Count >= 6)
                {
                    // If the buffer runs short, the remaining bytes of the frame stay zero.
                    byte[] data = new byte[6];
                    for (int i = 0; i < 6; i++)
                    {
                        byte b;
                        if (_DataFrameBuffer.TryDequeue(out b))
                            data[i] = b;
                        else
                            break;
                    }

                    //bytes are received from the serial port. Lets enqueue the received data to be processed.
                    _ReceivedDataQueue.Enqueue(new DataEventArgs(data));

                    //pass control over the threading to the reader thread to work on readyable data.
                    lock (_ReadLock)
                    {
                        //signalize the thread to continue
                        Monitor.Pulse(_ReadLock);
                    }
                }
            }
            else
            {
                //bytes are received from the serial port. Lets enqueue the received data to be processed.
                _ReceivedDataQueue.Enqueue(ReceivedData);

                //pass control over the threading to the reader thread to work on readyable data.
                lock (_ReadLock)
                {
                    //signalize the thread to continue
                    Monitor.Pulse(_ReadLock);
                }
            }
        }

        #endregion OnDataReceived

        #region Public Events

        /// <summary>
        /// Fires when a new rotation position of the knob is received.
        /// </summary>
        public event OnRotaryKnobPositionChangedEventHandler OnPositionChanged;
        /// <summary>
        /// Fires if button is pressed/ released
        /// </summary>
        public event OnRotaryKnobButtonStateChangedEventHandler OnButtonStateChanged;
        /// <summary>
        /// Invokes if an error occurs
        /// </summary>
        public event OnRotaryKnobErrorOccuredEventHandler OnRotaryKnobError;

        /// <summary>
        /// Invokes after a position/button update is recieved. Combines position data and button press data.
        /// </summary>
        public event OnRotaryKnobUpdatedEventHandler OnRotaryKnobUpdate;

        #endregion Public Events

        #region Interface Events

        /// <summary>
        /// Is called when a new message is received.
        /// </summary>
        public override event OnMessageReceivedEventHandler OnMessageReceivedEvent;

        /// <summary>
        /// Is called when a new message is send.
        /// </summary>
        public override event OnMessageSendEventHandler OnMessageSendEvent;

        /// <summary>
        /// Is called when a device state changes.
        /// </summary>
        public override event OnDeviceStateChangedEventHandler OnDeviceStateChangedEvent;

        /// <summary>
        /// Is called when an asynchronous action has completed.
        /// </summary>
        public override event OnAsyncActionCompletedEventHandler OnAsyncActionCompletedEvent;

        /// <summary>
        /// Is called when a message error is detected.
        /// </summary>
        public override event OnMessageErrorEventHandler OnMessageErrorEvent;

        #endregion Interface Events

        #region Public

        public eDeviceStates TargetState
        {
            get
            {
                return _State;
            }
            // Every assignment raises OnDeviceStateChangedEvent, even when the state does not
            // change.
            private set
            {
                _State = value;
                if (OnDeviceStateChangedEvent != null)
                    OnDeviceStateChangedEvent(this, _State);
            }
        }

        /// <summary>
        /// changes zero position of encoder global
        /// </summary>
        /// <returns></returns>
        public bool SetZeroPosition()
        {
            _CommandQueue.Enqueue(new C5580_Peltebex.CMD.CMD_SetZeroPosition());
            return ExecuteCommand();
        }

        /// <summary>
        /// requests encoder data
        /// </summary>
        /// <returns></returns>
        public bool RequestData()
        {
            _CommandQueue.Enqueue(new CMD.CMD_RequestData());
            return ExecuteCommand();
        }

        /// <summary>
        /// command to turn on the automatic transfere of encoder position
        /// </summary>
        /// <returns></returns>
        public bool AutoDataOn()
        {
            _CommandQueue.Enqueue(new CMD.CMD_AutoDataOn());
            return ExecuteCommand();
        }

        /// <summary>
        /// command to turn off the automatic transfere of encoder position
        /// </summary>
        /// <returns></returns>
        public bool AutoDataOff()
        {
            _CommandQueue.Enqueue(new CMD.CMD_AutoDataOff());
            return ExecuteCommand();
        }

        #endregion Public

        #region Private

        /// <summary>
        /// Creates threads to communicate with the device.
        /// </summary>
        public override void Connect()
        {
            if (TargetState == eDeviceStates.DISCONNECTED)
            {
                _DeviceReaderThread.IsBackground = true;
                // Thread objects can be started only once. After Disconnect both threads still
                // run, so Connect again only hooks the timeout that Disconnect unhooked.
                if (_DeviceReaderThread.IsAlive)
                    _AsyncCommunicationTimer.Elapsed += AsyncCommunicationTimeOutOccured;
                else
                    _DeviceReaderThread.Start();
                _DeviceWriterThread.IsBackground = true;
                if (!_DeviceWriterThread.IsAlive)
                    _DeviceWriterThread.Start();
                _device.Connect();
                TargetState = eDeviceStates.CONNECTED;
            }
        }

        /// <summary>
        /// Clears the communication containers and disconnects the device.
        /// </summary>
        public override void Disconnect()
        {
            try
            {
                // The containers are replaced, not cleared. Pending commands, unpaired sends and
                // partial frames are all dropped.
                _CommandQueue = new ConcurrentQueue<Command_Base>();
                _ResponseQueue = new ConcurrentQueue<Command_Base>();
                _ReceivedDataQueue = new ConcurrentQueue<DataEventArgs>();
                _DataFrameBuffer = new ConcurrentQueue<byte>();

                _DeviceCommandStack = new ConcurrentStack<Command_Base>();
                _ResponseStack = new ConcurrentStack<Command_Base>();
                TargetState = eDeviceStates.DISCONNECTED;
                _device.Disconnect();
                _AsyncCommunicationTimer.Enabled = false;
                // Unhooking means a timer elapse after Disconnect no longer triggers a resend.
                _AsyncCommunicationTimer.Elapsed -= AsyncCommunicationTimeOutOccured;
            }
            catch (Exception ex)
            {
                //critical error during device disposing. Doesnt react on the aborting/disposing process.
                throw ex;
            }
        }

        #endregion Private

        #region Communication

        /// <summary>
        /// Pulses the write thread to set up command or take over data.
        /// </summary>
        private bool ExecuteCommand()
        {
            lock (_WriteLock)
            {
                Monitor.Pulse(_WriteLock);
            }
            // The result only means the writer was pulsed. It does not say the command was sent or
            // answered.
            return true;
        }

        /// <summary>
        /// Reads data from the input queue. Generates a response if a command is read.
        /// </summary>
        private void ReadData()
        {
            try
            {
                while (true)
                {
                    DataEventArgs ReceivedData = null;
                    eCommunicationErrors error;
                    Command_Base command = null;

                    if (_exitReaderThread == true)
                        return;
                    while (_ReceivedDataQueue.TryDequeue(out ReceivedData))
                    {
                        command = null;
                        if (_exitReaderThread == true)
                            return;

                        // Each received item takes the oldest command still awaiting a response,
                        // but a data frame takes it only when it is AutoDataOn, so another
                        // command waits for its echo. Pairing therefore depends on responses
                        // arriving in the order the commands were sent.
                        if (ReceivedData.Data[0] != (byte)ePeltebexRotaryKnobCommands.FrameStart
                            || (_ResponseQueue.TryPeek(out command) && command.Command == (byte)ePeltebexRotaryKnobCommands.AutoDataOn))
                            _ResponseQueue.TryDequeue(out command);
                        else
                            command = null;

                        // The first byte selects the branch. Values not listed in the switch fall
                        // through to the pulse below, and the command dequeued for them is
                        // dropped.
                        ePeltebexRotaryKnobCommands commandType = (ePeltebexRotaryKnobCommands)ReceivedData.Data[0];

                        switch (commandType)
                        {
                            case ePeltebexRotaryKnobCommands.FrameStart:
                                CMD_DataFrame receivedFrame = new CMD_DataFrame();
                                error = receivedFrame.ValidateResponse(ReceivedData.Data);

                                if (error == eCommunicationErrors.None)
                                {
                                    if (OnButtonStateChanged != null)
                                        OnButtonStateChanged(this, receivedFrame.IsButtonPressed);
                                    if (OnPositionChanged != null)
                                        OnPositionChanged(this, receivedFrame.Angle);
                                    if (OnRotaryKnobUpdate != null)
                                        OnRotaryKnobUpdate(this, receivedFrame.Angle, receivedFrame.IsButtonPressed, ePeltebexRotaryKnobErrors.ErrorNone);
                                }

                                // Only a pending AutoDataOn is taken and completed by a frame.
                                if (command != null)
                                {
                                    if (OnMessageReceivedEvent != null)
                                        OnMessageReceivedEvent(this, new MessageEventArgs(command.Command, ReceivedData));

                                    // AutoDataOn is answered by a data frame rather than an echo.
                                    // An invalid frame puts the command back for resending, and a
                                    // valid one completes it.
                                    if (command.Command == (byte)ePeltebexRotaryKnobCommands.AutoDataOn)
                                    {
                                        if (error != eCommunicationErrors.None)
                                        {
                                            _DeviceCommandStack.Push(command);
                                            ExecuteCommand();
                                            // Continue skips the pulse at the end of the loop,
                                            // because the retry already pulsed the writer.
                                            continue;
                                        }
                                        else
                                        {
                                            if (OnAsyncActionCompletedEvent != null)
                                                OnAsyncActionCompletedEvent(this, new AsyncActionDoneArgs(command.Command, command.RawData));
                                        }
                                    }
                                }
                                break;
                            case ePeltebexRotaryKnobCommands.RequestData:
                            case ePeltebexRotaryKnobCommands.SetZeroPosition:
                            case ePeltebexRotaryKnobCommands.AutoDataOff:
                                if (OnMessageReceivedEvent != null)
                                    OnMessageReceivedEvent(this, new MessageEventArgs(ReceivedData.Data[0], ReceivedData));

                                if (command == null)
                                {
                                    continue;
                                }

                                // The command checks the echo against what it sent. On a mismatch
                                // it is pushed for resending.
                                error = command.ValidateResponse(ReceivedData.Data);

                                if (error == eCommunicationErrors.None)
                                {
                                    if (OnAsyncActionCompletedEvent != null)
                                        OnAsyncActionCompletedEvent(this, new AsyncActionDoneArgs(command.Command, command.RawData));
                                    break;
                                }

                                _DeviceCommandStack.Push(command);
                                continue;
                        }
                        // Completed responses and unmatched first bytes reach here. The pulse lets
                        // the writer send its next command after a response is handled.
                        ExecuteCommand();
                    }

                    //queue is empty. now we sleep.
                    lock (_ReadLock)
                    {
                        //wait for newly incoming data or commands, unless data came meanwhile.
                        if (_ReceivedDataQueue.IsEmpty)
                            Monitor.Wait(_ReadLock);
                    }
                }

            }
            catch (Exception ex)
            {
                //critical error during device disposing. Doesnt react on the aborting/disposing process.
                throw ex;
            }
        }

        /// <summary>
        /// Creates a new execution container to send a command to the living device.
        /// </summary>
        private void WriteData()
        {
            while (true)
            {
                if (_exitWriterThread == true)
                    return;

                try
                {
                    Command_Base command;

                    //check whether a command re-job is stored.
                    if (!_DeviceCommandStack.TryPop(out command))
                    {
                        //try to receive a command
                        _CommandQueue.TryDequeue(out command);
                    }

                    if (command != null)
                    {
                        //send the command to the device
                        if (OnMessageSendEvent != null)
                            OnMessageSendEvent(this, new MessageEventArgs(command.Command, command.Length, command.RawData));
                        command.Send(_device);
                        //if a response is expected we queue the command in our response queue
                        if (command.ResponseExpected)
                            _ResponseQueue.Enqueue(command);
                        // (Re)started on every send, so the timeout counts from the latest command.
                        _AsyncCommunicationTimer.Stop();
                        _AsyncCommunicationTimer.Start();
                    }


                    //queue is empty. now we sleep.
                    lock (_WriteLock)
                    {
                        //wait for new commands, unless one is still to be sent (its pulse may have
                        //come while this thread was sending).
                        if (_DeviceCommandStack.IsEmpty && _CommandQueue.IsEmpty)
                            Monitor.Wait(_WriteLock);
                    }
                }
                catch (Exception ex)
                {
                    //critical error during device disposing.
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Invokes when a timeout of an asynchronous command has been occured.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Arguments of the event.</param>
        private void AsyncCommunicationTimeOutOccured(object sender, ElapsedEventArgs e)
        {
            Command_Base command;

            // The oldest command still awaiting a response is moved to the retry stack, so it is
            // resent before any queued command.
            if (_ResponseQueue.TryDequeue(out command))
            {
                //re-send existing command
                _DeviceCommandStack.Push(command);
            }
            //pulse the sender thread to process the re-send
            ExecuteCommand();
        }

        #endregion Communication

        #region Destruction

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern. 
        protected virtual void Dispose(bool disposing)
        {
            // A repeated Dispose returns here, so the device is disconnected only once.
            if (_disposed)
                return;

            if (disposing)
            {
                // Free any other managed objects here. 
                //unhook from the serial component event

                _device.OnDataReceived -= OnNewDataReceived;

                // The flags are set before the pulses, so each thread that wakes from Wait sees
                // its exit flag on the next check and returns.
                _exitWriterThread = true;
                _exitReaderThread = true;
                lock (_ReadLock)
                {
                    Monitor.Pulse(_ReadLock);
                }
                lock (_WriteLock)
                {
                    Monitor.Pulse(_WriteLock);
                }
            }

            // Free any unmanaged objects here. 
            _device.Disconnect();
            // Any later use of _device after Dispose throws NullReferenceException.
            _device = null;
            _disposed = true;
        }

        ~PeltebexRotaryKnob_CommunicationHandler()
        {
            Dispose(false);
        }

        #endregion Destruction
    }
}
