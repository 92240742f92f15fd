/*
 * Drives a serial tester device through a command pipeline shared by a reader thread, a writer
 * thread, the calling code and two timer callbacks. Public setter methods enqueue a command object
 * and make sure the pacing timer runs. Each tick of that timer pulses the writer, and incoming
 * chunks arrive through OnNewDataReceived and pulse the reader. A one-shot reply timer puts a
 * command back for resending when its answer does not come. The threads meet only through the
 * concurrent collections and the two lock objects used with Monitor.Wait and Monitor.Pulse, and
 * Disconnect, Stop and Dispose each empty or replace those collections.
 */
using System;
using WellaVan.Device.Communication;
using WellaVan.Interface;
using WellaVan.Device.RS232.C5580_Peltebex_Tester;
using System.Collections.Concurrent;
using System.Threading;
using WellaVan.Device.RS232.C5580_Peltebex_Tester.CMD;
using System.Timers;
using WellaVan.Device.Communication.DeviceEventArgs;
using WellaVan.Interface.RS232;
using System.Linq;

namespace WellaVan.Device.RS232.C5580_Peltebex_Tester
{
    /// <summary>
    /// Sends tester commands over the serial device from a writer thread, paced by a 100 ms timer.
    /// A reader thread matches each reply against the oldest command still waiting for one. Failed
    /// or timed-out commands are put back and sent again before any new command; refused (NAK) ones
    /// are not.
    /// </summary>
    public class PeltebexTester_CommunicationHandler : CommunicationHandler_Base, IDisposable
    {
        /// <summary>
        /// Only its DeviceConnected flag is written here, by Connect and Disconnect, and
        /// DeviceState hands out this same instance.
        /// </summary>
        private PeltebexTester_DeviceState _TesterState;
        private WelvonixSerialDevice _device;

        /// <summary>
        /// Backing value for TargetState; starting at DISCONNECTED is what lets the constructor's
        /// call to Connect go ahead.
        /// </summary>
        private eDeviceStates _State = eDeviceStates.DISCONNECTED;
        /// <summary>
        /// Every assignment raises OnDeviceStateChangedEvent, even when the value is unchanged; the
        /// assignment made during construction happens before any handler can be attached.
        /// </summary>
        public eDeviceStates TargetState
        {
            get { return _State; }
            private set
            {
                _State = value;

                if (OnDeviceStateChangedEvent != null)
                    OnDeviceStateChangedEvent(this, _State);
            }
        }

        /// <summary>
        /// New commands from the public methods, sent in call order whenever nothing is waiting on
        /// the resend stack.
        /// </summary>
        private ConcurrentQueue<Command_Base> _CommandQueue;
        /// <summary>
        /// Commands to send again after a timeout or a failed reply; the writer pops from here
        /// before it touches _CommandQueue, so the latest one pushed goes out first.
        /// </summary>
        private ConcurrentStack<Command_Base> _DeviceCommandStack;
        /// <summary>
        /// Commands sent for the first time that expect a reply, in send order; the reader takes
        /// the oldest one only when _ResponseStack is empty.
        /// </summary>
        private ConcurrentQueue<Command_Base> _ResponseQueue;
        /// <summary>
        /// Resent commands, and the command the reader waits on, that wait for a reply. The reader
        /// checks these before _ResponseQueue.
        /// </summary>
        private ConcurrentStack<Command_Base> _ResponseStack;
        private ConcurrentQueue<Command_Base> _RequestQueue;
        /// <summary>
        /// Reply chunks from the device, filled by OnNewDataReceived and consumed by the reader;
        /// the timeout handler and Disconnect drop all of them by putting a new queue in place.
        /// </summary>
        private ConcurrentQueue<DataEventArgs> _ReceivedDataQueue;
        private ConcurrentStack<DataEventArgs> _ReceivedDataStack;

        /// <summary>
        /// Both threads are background threads, so they do not keep the process alive; each ends by
        /// returning once it sees its exit flag.
        /// </summary>
        private Thread _DeviceReaderThread;
        private Thread _DeviceWriterThread;
        /// <summary>
        /// The loops read these flags without a lock, and a thread sitting in Monitor.Wait only
        /// notices a change after its lock is pulsed, so every place that sets them to true also
        /// pulses both locks.
        /// </summary>
        private bool _exitReaderThread = false;
        private readonly object _ReadLock = new object();
        private readonly object _WriteLock = new object();
        private bool _exitWriterThread = false;

        /// <summary>
        /// One-shot reply timer: 500 ms after it is started, AsyncCommunicationTimeOutOccured puts
        /// the waiting command back for resending.
        /// </summary>
        private System.Timers.Timer _AsyncCommunicationTimer;
        /// <summary>
        /// Reply timeout in milliseconds, applied once to _AsyncCommunicationTimer in the
        /// constructor.
        /// </summary>
        private double _timeout = 500;

        /// <summary>
        /// Builds the collections, threads and timers and then connects at once, so the caller gets
        /// an object whose threads are already running and whose device Connect has already been
        /// called.
        /// </summary>
        public PeltebexTester_CommunicationHandler(WelvonixSerialDevice SerialDevice)
        {
            _device = SerialDevice;

            _CommandQueue = new ConcurrentQueue<Command_Base>();
            _DeviceCommandStack = new ConcurrentStack<Command_Base>();
            _ResponseQueue = new ConcurrentQueue<Command_Base>();
            _ResponseStack = new ConcurrentStack<Command_Base>();
            _ReceivedDataQueue = new ConcurrentQueue<DataEventArgs>();
            _RequestQueue = new ConcurrentQueue<Command_Base>();
            _ReceivedDataStack = new ConcurrentStack<DataEventArgs>();

            // Created here but started by Connect, which also replaces them with new threads after
            // a Disconnect.
            _DeviceReaderThread = new Thread(ReadData);
            _DeviceReaderThread.Name = "PeltebexTester_DeviceReaderThread";
            _DeviceWriterThread = new Thread(WriteData);
            _DeviceWriterThread.Name = "PeltebexTester_DeviceWriterThread";
            _DeviceReaderThread.IsBackground = true;
            _DeviceWriterThread.IsBackground = true;

            _AsyncCommunicationTimer = new System.Timers.Timer();
            _AsyncCommunicationTimer.Interval = _timeout;
            _AsyncCommunicationTimer.AutoReset = false;
            _AsyncCommunicationTimer.Enabled = false;
            _AsyncCommunicationTimer.Elapsed += AsyncCommunicationTimeOutOccured;

            // Repeats every 100 ms, since the field initializer sets _minSendInterval before this
            // body runs; each tick lets the writer send at most one command.
            _SendTimer = new System.Timers.Timer();
            _SendTimer.Interval = _minSendInterval;
            _SendTimer.AutoReset = true;
            _SendTimer.Enabled = false;
            _SendTimer.Elapsed += TriggerWriterThread;

            // Subscribed once here and removed only in Dispose, so a Disconnect followed by
            // Connect keeps receiving data.
            _device.OnDataReceived += OnNewDataReceived;

            _TesterState = new PeltebexTester_DeviceState();

            Connect();
        }



        /// <summary>
        /// Runs on a timer thread when no valid reply came within 500 ms. It takes the command the
        /// reader would check next, stack first, and pushes it onto the resend stack. It then
        /// throws away every chunk received so far, so a late reply cannot be matched to the resent
        /// command, and makes sure the send timer runs. With no command waiting, it only stops the
        /// timer.
        /// </summary>
        private void AsyncCommunicationTimeOutOccured(object sender, ElapsedEventArgs e)
        {
            _AsyncCommunicationTimer.Stop();
            _AsyncCommunicationTimer.Enabled = false;
            Command_Base TimeOutCommand;
            //reschedule running command
            if (_ResponseStack.TryPop(out TimeOutCommand) || _ResponseQueue.TryDequeue(out TimeOutCommand))
            {
                _DeviceCommandStack.Push(TimeOutCommand);

                _ReceivedDataQueue = new ConcurrentQueue<DataEventArgs>();
                _ReceivedDataStack = new ConcurrentStack<DataEventArgs>();
                // Makes sure the send timer runs, so the writer picks up the resend on its next
                // tick.
                ExecuteCommand();
            }
        }

        public PeltebexTester_DeviceState DeviceState { get { return _TesterState; } }

        /// <summary>
        /// Does nothing unless the state is DISCONNECTED, so calling it again while connected
        /// neither starts the threads twice nor reconnects the device.
        /// </summary>
        public override void Connect()
        {
            if (TargetState == eDeviceStates.DISCONNECTED)
            {
                // A Thread can be started only once, so after a Disconnect has ended them new
                // threads take the place of the old ones.
                if (_exitReaderThread)
                {
                    // Waits for the old threads to return; Disconnect pulsed both locks, so each
                    // thread leaves its wait and sees its exit flag.
                    _DeviceReaderThread.Join();
                    _DeviceWriterThread.Join();
                    _exitReaderThread = _exitWriterThread = false;
                    _DeviceReaderThread = new Thread(ReadData) { Name = _DeviceReaderThread.Name };
                    _DeviceWriterThread = new Thread(WriteData) { Name = _DeviceWriterThread.Name };
                }
                _DeviceReaderThread.IsBackground = true;
                _DeviceReaderThread.Start();
                _DeviceWriterThread.IsBackground = true;
                _DeviceWriterThread.Start();
                // Data that arrives before the reader reaches its wait is not lost, because
                // OnNewDataReceived queues each chunk before it pulses.
                _device.Connect();

                _TesterState.DeviceConnected = true;

                TargetState = eDeviceStates.CONNECTED;
            }
        }

        /// <summary>
        /// Send-timer tick. Pulse wakes the writer only if it is already in Monitor.Wait; a tick
        /// that finds it busy sending has no effect, and the next tick 100 ms later wakes it.
        /// </summary>
        private void TriggerWriterThread(object sender, ElapsedEventArgs e)
        {
            lock (_WriteLock)
            {
                Monitor.Pulse(_WriteLock);
            }
        }
        /// <summary>
        /// Returns at once after Dispose, which sets _device to null. Every pending command and
        /// received chunk is dropped by replacing the collections. Both threads are then woken so
        /// they leave their waits and return, which lets a later Connect join them and replace
        /// them.
        /// </summary>
        public override void Disconnect()
        {
            if (_device == null)
                return;   
            _CommandQueue = new ConcurrentQueue<Command_Base>();
            _DeviceCommandStack = new ConcurrentStack<Command_Base>();
            _ResponseQueue = new ConcurrentQueue<Command_Base>();
            _ResponseStack = new ConcurrentStack<Command_Base>();
            _ReceivedDataQueue = new ConcurrentQueue<DataEventArgs>();
            _RequestQueue = new ConcurrentQueue<Command_Base>();
            _ReceivedDataStack = new ConcurrentStack<DataEventArgs>();

            _exitReaderThread = true;
            _exitWriterThread = true;

            lock (_WriteLock)
            {
                Monitor.Pulse(_WriteLock);
            }
            lock (_ReadLock)
            {
                Monitor.Pulse(_ReadLock);
            }
     

            _SendTimer.Stop();
            _SendTimer.Enabled = false;
            _device.Disconnect();
            // Raises OnDeviceStateChangedEvent with DISCONNECTED; this state is also what allows a
            // later Connect to run.
            TargetState = eDeviceStates.DISCONNECTED;
            _TesterState.DeviceConnected = false;
        }

        /// <summary>
        /// Reader loop: each pass pairs one waiting command with received chunks and then raises
        /// events, queues a resend, or waits. It sleeps only when no command is waiting or no chunk
        /// has come for the waiting one. Only OnNewDataReceived, Disconnect and Dispose wake it,
        /// never the writer, so a command that was just sent is first looked at when the next chunk
        /// arrives.
        /// </summary>
        private void ReadData()
        {
            try
            {
                while (true)
                {
                    // Checked at the top of every pass, so after a pulse from Disconnect or
                    // Dispose the thread ends once the pass in progress is finished.
                    if (_exitReaderThread)
                        return;

                    // The reply timer stops on every pass. The writer starts it again after its
                    // next send, and the reader while it waits for a reply.
                    _AsyncCommunicationTimer.Stop();
                    _AsyncCommunicationTimer.Enabled = false;

                    bool ResponsePopped = false;
                    bool DataRecieved = false;
                    Command_Base ResponseCommand;
                    DataEventArgs ReceivedData;
                    eCommunicationErrors error = eCommunicationErrors.None;
                    // The stack holds resent commands and any command put back below for lack of a
                    // reply, so those stay ahead of older entries in _ResponseQueue.
                    ResponsePopped = _ResponseStack.TryPop(out ResponseCommand);
                    if (!ResponsePopped)
                    {
                        ResponsePopped = _ResponseQueue.TryDequeue(out ResponseCommand);
                    }

                    if (ResponsePopped)
                    {
                        // Each chunk taken here is consumed: a chunk that fails ValidateResponse
                        // is dropped and the next one is tried, until one passes or none are left.
                        // Example: chunks A (bad) and B (good) end with error None and B as the
                        // reply; chunk A alone ends with DataRecieved false and A's error.
                        do
                        {
                            DataRecieved = _ReceivedDataStack.TryPop(out ReceivedData);
                            if (!DataRecieved)
                            {
                                DataRecieved = _ReceivedDataQueue.TryDequeue(out ReceivedData);
                            }
                            if (!DataRecieved)
                            {
                                //no need to loop longer
                                break;
                            }
                            error = ResponseCommand.ValidateResponse(ReceivedData.Data.ToArray<byte>());
                        } while (!(error == eCommunicationErrors.None));

                        // Reached only when nothing at all was received for this command, since
                        // any checked chunk leaves either an error or a match.
                        if (!DataRecieved && error == eCommunicationErrors.None)
                        {
                            // No reply yet: the command keeps waiting for its own reply, and is
                            // resent if none arrives in time.
                            _ResponseStack.Push(ResponseCommand);
                            _AsyncCommunicationTimer.Start();
                            lock (_ReadLock)
                            {
                                // Checked under the lock, so a chunk queued just before this point
                                // stops the wait, and a chunk queued after it can only pulse once
                                // Wait has released the lock.
                                if (_ReceivedDataQueue.IsEmpty && !_exitReaderThread)
                                    Monitor.Wait(_ReadLock);
                            }
                            continue;
                        }

                        // An error here means every available chunk was checked and the last one
                        // failed, so ReceivedData holds nothing and the event carries the
                        // command's own raw bytes instead.
                        if (error != eCommunicationErrors.None)
                        {
                            if (DataRecieved)
                            {
                                if (OnMessageErrorEvent != null)
                                    OnMessageErrorEvent(this, error, new MessageEventArgs(ResponseCommand.Command, ReceivedData));
                            }
                            else
                            {
                                if (OnMessageErrorEvent != null)
                                    OnMessageErrorEvent(this, error, new MessageEventArgs(ResponseCommand.Command, new DataEventArgs(ResponseCommand.RawData)));
                            }


                            //error so resend message, unless the device refused it
                            if (error != eCommunicationErrors.CommandNAK)
                                _DeviceCommandStack.Push(ResponseCommand);
                        }
                        else
                        {
                            if (DataRecieved)
                            {
                                if (OnMessageReceivedEvent != null)
                                    OnMessageReceivedEvent(this, new MessageEventArgs(ResponseCommand.Command, ReceivedData));
                            }

                            // Maps confirmed commands to events. The rotation commands report the
                            // angle stored in the command object and SetPushPosition reports its
                            // position. The three push PWM calibration commands report Up, Middle
                            // and Down for max, mid and min. Test_SetRotationMidAngle and all
                            // other commands raise nothing more.
                            switch ((ePeltebexTesterCommands)ResponseCommand.Command)
                            {
                                case ePeltebexTesterCommands.Test_SetRotationAngle:
                                    if (OnRotationAngleSet != null)
                                        OnRotationAngleSet(this, (ResponseCommand as CMD_Test_SetRotationAngle).Angle);
                                    break;
                                case ePeltebexTesterCommands.Test_SetRotationMinAngle:
                                    if (OnRotationAngleSet != null)
                                        OnRotationAngleSet(this, (ResponseCommand as CMD_Test_SetRotationMinAngle).Angle);
                                    break;
                                case ePeltebexTesterCommands.Test_SetRotationMidAngle:
                                    break;
                                case ePeltebexTesterCommands.Test_SetRotationMaxAngle:
                                    if (OnRotationAngleSet != null)
                                        OnRotationAngleSet(this, (ResponseCommand as CMD_Test_SetRotationMaxAngle).Angle);
                                    break;
                                case ePeltebexTesterCommands.Test_SetPushPosition:
                                    if (OnPushPositionSet != null)
                                        OnPushPositionSet(this, (ResponseCommand as CMD_Test_SetPushPosition).Position);
                                    break;
                                case ePeltebexTesterCommands.Calib_SetPushMaxPWMValue:
                                    if (OnPushPositionSet != null)
                                        OnPushPositionSet(this, ePeltebexTesterPush.Up);
                                    break;
                                case ePeltebexTesterCommands.Calib_SetPushMidPWMValue:
                                    if (OnPushPositionSet != null)
                                        OnPushPositionSet(this, ePeltebexTesterPush.Middle);
                                    break;
                                case ePeltebexTesterCommands.Calib_SetPushMinPWMValue:
                                    if (OnPushPositionSet != null)
                                        OnPushPositionSet(this, ePeltebexTesterPush.Down);
                                    break;
                                default:
                                    break;
                            }
                        }
                        // Keeps the send timer running so the writer can go on to the next
                        // command; ExecuteCommand starts the timer only if it is off.
                        ExecuteCommand();
                    }
                    else
                    {
                        // No command is waiting for a reply, so the thread sleeps until data,
                        // Disconnect or Dispose pulses. Chunks that come in meanwhile stay queued
                        // and are checked against the next command that waits for a reply.
                        lock (_ReadLock)
                        {
                            if (!_exitReaderThread)
                                Monitor.Wait(_ReadLock);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Writer loop: each wake sends at most one command, then sleeps until the next send-timer
        /// tick, Disconnect or Dispose pulses _WriteLock. With three commands queued and the timer
        /// running, they go out on three successive ticks, about 100 ms apart.
        /// </summary>
        private void WriteData()
        {
            try
            {
                while (true)
                {
                    if (_exitWriterThread)
                        return;

                    Command_Base sCommandToSend;
                    // A failed TryPop or TryDequeue leaves the variable null, which the check
                    // below uses to skip sending on this tick.
                    if (!_DeviceCommandStack.TryPop(out sCommandToSend))
                    {
                        _CommandQueue.TryDequeue(out sCommandToSend);
                    }

                    if (sCommandToSend != null)
                    {
                        if (OnMessageSendEvent != null)
                            OnMessageSendEvent(this, new MessageEventArgs(sCommandToSend.Command, sCommandToSend.Length, sCommandToSend.RawData));


                        sCommandToSend.Send(_device);

                        // A command whose ErrorCount is above zero goes onto _ResponseStack, so
                        // the reader checks it before first-time commands in _ResponseQueue.
                        if (sCommandToSend.ResponseExpected)
                        {
                            if (sCommandToSend.ErrorCount > 0)
                                _ResponseStack.Push(sCommandToSend);
                            else
                                _ResponseQueue.Enqueue(sCommandToSend);
                        }
                        else
                            _AsyncCommunicationTimer.Enabled = true;

                        // The reply timer starts after every send, with or without an expected
                        // reply, and the reader stops it again at the top of each pass.
                        _AsyncCommunicationTimer.Start();


                    }

                    // The flag is checked under the lock, so a Disconnect that set it and pulsed
                    // before this point does not leave the writer waiting.
                    lock (_WriteLock)
                    {
                        if (!_exitWriterThread)
                            Monitor.Wait(_WriteLock);
                    }
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }

        }

        /// <summary>
        /// Halts sending and drops pending commands and received chunks, while the threads keep
        /// running and the device stays connected. The next command method starts the send timer
        /// again. Always returns true.
        /// </summary>
        public bool Stop()
        {
            _SendTimer.Stop();
            _SendTimer.Enabled = false;
            _AsyncCommunicationTimer.Stop();
            _AsyncCommunicationTimer.Enabled = false;
            _CommandQueue = new ConcurrentQueue<Command_Base>();
            _ResponseQueue = new ConcurrentQueue<Command_Base>();
            _ResponseStack = new ConcurrentStack<Command_Base>();
            _DeviceCommandStack.Clear();
            _RequestQueue = new ConcurrentQueue<Command_Base>();
            _ReceivedDataQueue = new ConcurrentQueue<DataEventArgs>();
            
            return true;
        }

        /// <summary>
        /// Set once Dispose has run, so any later call does nothing.
        /// </summary>
        private bool _disposed = false;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// With disposing true, it detaches from the device, tells both threads to exit, wakes them
        /// and stops the timers. In both cases it then disconnects the device and sets _device to
        /// null, which also makes a later Disconnect return at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _device.OnDataReceived -= OnNewDataReceived;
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
                    _SendTimer.Stop();
                    _AsyncCommunicationTimer.Stop();
                }

                _device.Disconnect();
                _device = null;
                _disposed = true;
            }
        }

        /// <summary>
        /// Finalizer path: Dispose(false) skips the event, thread and timer steps and only
        /// disconnects the device.
        /// </summary>
        ~PeltebexTester_CommunicationHandler()
        {
            Dispose(false);
        }

        /// <summary>
        /// Unlike most of the command methods below, this one and the next two always call
        /// ExecuteCommand, which returns true, so their result is always true.
        /// </summary>
        public bool SetPosition(sbyte Angle)
        {
            _CommandQueue.Enqueue(new CMD_Test_SetRotationAngle(Angle));
            return ExecuteCommand();
        }

        public bool SetTouchPosition(ePeltebexTesterPush Position)
        {
            _CommandQueue.Enqueue(new CMD_Test_SetPushPosition(Position));
            return ExecuteCommand();
        }

        public bool SetTouchPWMValue(byte PWMValue)
        {
            _CommandQueue.Enqueue(new CMD_Calib_SetPushPWMValue(PWMValue));
            return ExecuteCommand();
        }

        public bool SetMinPosition()
        {
            _CommandQueue.Enqueue(new CMD_Test_SetRotationMinAngle());
            // A count above one means an earlier command is still queued, and its own call already
            // started the send timer, so this command just waits its turn; either way the result
            // is true.
            if (_CommandQueue.Count > 1)
                return true;
            return ExecuteCommand();
        }

        public bool SetMaxPosition()
        {
            _CommandQueue.Enqueue(new CMD_Test_SetRotationMaxAngle());
            if (_CommandQueue.Count > 1)
                return true;
            return ExecuteCommand();
        }

        public bool SetMidPosition()
        {
            _CommandQueue.Enqueue(new CMD_Test_SetRotationMidAngle());
            if (_CommandQueue.Count > 1)
                return true;
            return ExecuteCommand();
        }

        public bool StopTestCycles()
        {
            _CommandQueue.Enqueue(new CMD_Test_StopTestCycles());
            if (_CommandQueue.Count > 1)
                return true;
            return ExecuteCommand();
        }

        public bool StartTestCycles()
        {
            _CommandQueue.Enqueue(new CMD_Test_StartTestCycles());
            if (_CommandQueue.Count > 1)
                return true;
            return ExecuteCommand();
        }

        public bool SetParameterTestCycleParam(int TestCycleIndex, int RotationPosition, ePeltebexTesterPush PushPosition, int DurationInMilliSeconds)
        {
            _CommandQueue.Enqueue(new CMD_Param_TestCyleParameter(TestCycleIndex, RotationPosition, PushPosition, DurationInMilliSeconds));
            if (_CommandQueue.Count > 1)
                return true;
            return ExecuteCommand();
        }

        public bool SetParameterTestCylceCount(int TestCycleCount)
        {
            _CommandQueue.Enqueue(new CMD_Param_TestCyleCount(TestCycleCount));
            if (_CommandQueue.Count > 1)
                return true;
            return ExecuteCommand();
        }

        public bool SetParameterMinPosition(int MinAngle)
        {
            _CommandQueue.Enqueue(new CMD_Param_TestRotationMinAngle(MinAngle));
            if (_CommandQueue.Count > 1)
                return true;
            return ExecuteCommand();
        }

        public bool SetParameterMidPosition(int MidAngle)
        {
            _CommandQueue.Enqueue(new CMD_Param_TestRotationMidAngle(MidAngle));
            if (_CommandQueue.Count > 1)
                return true;
            return ExecuteCommand();
        }

        public bool SetParameterMaxPosition(int MaxAngle)
        {
            _CommandQueue.Enqueue(new CMD_Param_TestRotationMaxAngle(MaxAngle));
            if (_CommandQueue.Count > 1)
                return true;
            return ExecuteCommand();
        }

        public bool CalibrationSetRotationAnglePWMValue(UInt16 PWMValue)
        {
            _CommandQueue.Enqueue(new CMD_Calib_SetRotationPWMValue(PWMValue));
            if (_CommandQueue.Count > 1)
                return true;
            return ExecuteCommand();
        }

        public bool CalibrationSetRotationMinPWMValue(UInt16 PWMValue)
        {
            _CommandQueue.Enqueue(new CMD_Calib_SetRotationMinPWMValue(PWMValue));
            if (_CommandQueue.Count > 1)
                return true;
            return ExecuteCommand();
        }

        public bool CalibrationSetRotationMaxPWMValue(UInt16 PWMValue)
        {
            _CommandQueue.Enqueue(new CMD_Calib_SetRotationMaxPWMValue(PWMValue));
            if (_CommandQueue.Count > 1)
                return true;
            return ExecuteCommand();
        }

        public bool CalibrationSetRotationMinAngle(int MinAngle)
        {
            _CommandQueue.Enqueue(new CMD_Calib_SetRotationMinAngle(MinAngle));
            if (_CommandQueue.Count > 1)
                return true;
            return ExecuteCommand();
        }

        public bool CalibrationSetRotationMaxAngle(int MaxAngle)
        {
            _CommandQueue.Enqueue(new CMD_Calib_SetRotationMaxAngle(MaxAngle));
            if (_CommandQueue.Count > 1)
                return true;
            return ExecuteCommand();
        }

        public bool CalibrationSetPushPositonPWMValue(byte PWMValue)
        {
            if (PWMValue < 0 || PWMValue > 255)
                return false;
            _CommandQueue.Enqueue(new CMD_Calib_SetPushPWMValue(PWMValue));
            if (_CommandQueue.Count > 1)
                return true;
            return ExecuteCommand();
        }

        public bool CalibrationSetPushMinPositionPWMValue(int PWMValue)
        {
            // Values outside 0 to 255 return false and queue nothing: for example, 256 is refused
            // while 255 is queued.
            if (PWMValue < 0 || PWMValue > 255)
                return false;
            _CommandQueue.Enqueue(new CMD_Calib_SetPushMinPWMValue(PWMValue));
            if (_CommandQueue.Count > 1)
                return true;
            return ExecuteCommand();
        }

        public bool CalibrationSetPushMidPositionPWMValue(int PWMValue)
        {
            if (PWMValue < 0 || PWMValue > 255)
                return false;
            _CommandQueue.Enqueue(new CMD_Calib_SetPushMidPWMValue(PWMValue));
            if (_CommandQueue.Count > 1)
                return true;
            return ExecuteCommand();
        }

        public bool CalibrationSetPushMaxPositionPWMValue(int PWMValue)
        {
            if (PWMValue < 0 || PWMValue > 255)
                return false;
            _CommandQueue.Enqueue(new CMD_Calib_SetPushMaxPWMValue(PWMValue));
            if (_CommandQueue.Count > 1)
                return true;
            return ExecuteCommand();
        }

        public bool CalibrationWriteCalibrationSettings()
        {
            _CommandQueue.Enqueue(new CMD_Calib_WriteCalibration());
            if (_CommandQueue.Count > 1)
                return true;
            return ExecuteCommand();
        }

        /// <summary>
        /// Starts the repeating send timer if it is off. The timer stays on until Stop, Disconnect
        /// or Dispose, and a tick with nothing to send only wakes the writer. Always returns true.
        /// </summary>
        private bool ExecuteCommand()
        {
            if (!_SendTimer.Enabled)
            {
                _SendTimer.Enabled = true;
                _SendTimer.Start();
            }

            return true;
        }

        public override event OnMessageReceivedEventHandler OnMessageReceivedEvent;
        public override event OnMessageSendEventHandler OnMessageSendEvent;
        public override event OnDeviceStateChangedEventHandler OnDeviceStateChangedEvent;
        public override event OnAsyncActionCompletedEventHandler OnAsyncActionCompletedEvent;
        public override event OnMessageErrorEventHandler OnMessageErrorEvent;

        /// <summary>
        /// Runs on the device's event thread for each chunk. Chunks from any other sender are
        /// ignored. Each accepted chunk is queued before the pulse, so one that arrives while the
        /// reader is busy is picked up on its next pass.
        /// </summary>
        public override void OnNewDataReceived(object sender, DataEventArgs ReceivedData)
        {
            if (sender != _device)
                return;
            _ReceivedDataQueue.Enqueue(ReceivedData);

            lock (_ReadLock)
            {
                Monitor.Pulse(_ReadLock);
            }


        }

        /// <summary>
        /// Gap in milliseconds between send-timer ticks, read by the constructor when it builds
        /// _SendTimer.
        /// </summary>
        private int _minSendInterval = 100;
        private System.Timers.Timer _SendTimer;

        /// <summary>
        /// Raised from the reader thread after a matching reply; the angle comes from the command
        /// that was sent, not from the reply bytes.
        /// </summary>
        public event OnPeltebexTesterRotationAngleSetEventHandler OnRotationAngleSet;
        /// <summary>
        /// Also raised from the reader thread; for the push PWM calibration commands it reports a
        /// fixed position for each command, not the PWM value that was sent.
        /// </summary>
        public event OnPeltebexTesterPushPositionSetEventHandler OnPushPositionSet;
    }
}
