/*
 * Drives a serial touch controller by queueing command objects, sending them one at a time and
 * decoding replies in send order. Each public request enqueues a command and calls ExecuteCommand,
 * which moves the oldest command to the response queue and writes it to the port. Incoming chunks
 * from the device's receive event are appended to a byte buffer. Once the oldest pending command's
 * ResponseLength is reached, ReadData dequeues commands, validates their bytes, updates the shared
 * device state and raises touch, calibration and state events. Connect opens the port and starts
 * identification; Disconnect detaches the receive handler before closing.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;

using WellaVan.Device.Communication;
using WellaVan.Device.Communication.DeviceEventArgs;
using WellaVan.Device.RS232.KT18600_Medical_Touchcontroller.Data;
using WellaVan.Device.RS232.KT18600_Medical_Touchcontroller.CMD;
using WellaVan.Interface;
using WellaVan.Interface.RS232;
using System.Timers;

namespace WellaVan.Device.RS232.KT18600_Medical_Touchcontroller
{
    public class MedicalTouchControl_CommunicationHandler : CommunicationHandler_Base
    {
        public override event OnMessageReceivedEventHandler OnMessageReceivedEvent;
        public override event OnMessageSendEventHandler OnMessageSendEvent;
        public override event OnDeviceStateChangedEventHandler OnDeviceStateChangedEvent;
        public override event OnAsyncActionCompletedEventHandler OnAsyncActionCompletedEvent;
        public override event OnMessageErrorEventHandler OnMessageErrorEvent;

        /// <summary>
        /// Serial port wrapper shared with the commands: they write to it in Send, and only data
        /// events from this same instance are decoded.
        /// </summary>
        private WelvonixSerialDevice _device;
              

        /// <summary>
        /// Single state object written as replies are decoded; GetTouchControlInfo returns its
        /// DeviceInfo.
        /// </summary>
        private MedicalTouchControl_DeviceState _DeviceState;
        /// <summary>
        /// Commands waiting to be written; WriteData takes one per call.
        /// </summary>
        private ConcurrentQueue<Command_Base> _CommandQueue;
        /// <summary>
        /// Commands already written and awaiting replies, in send order. The receive path only
        /// peeks at its head, and ReadData dequeues.
        /// </summary>
        private ConcurrentQueue<Command_Base> _ResponseQueue;
        private ConcurrentQueue<DataEventArgs> _ReceivedDataQueue;


        /// <summary>
        /// Received bytes not yet matched to a command. ReadData consumes ResponseLength bytes per
        /// command and replaces the whole queue after some replies.
        /// </summary>
        private ConcurrentQueue<byte> _tmpFrameBuffer;
        private ConcurrentQueue<byte> _DataFrameBuffer;

        private readonly object _ReadLock = new object();
        private readonly object _WriteLock = new object();

        private Timer _AsyncCommunicationTimer;
        /// <summary>
        /// True between Disconnect and the next Connect, while the receive handler is unsubscribed.
        /// </summary>
        private bool _detached = false;

        /// <summary>
        /// Interval given to the one-shot timer in Connect, in milliseconds.
        /// </summary>
        private double _timeout = 200.0; //ms

        #region mandatory functions

        public MedicalTouchControl_CommunicationHandler(WelvonixSerialDevice SerialDevice)
        {
            _device = SerialDevice;

            _DeviceState = new MedicalTouchControl_DeviceState();
            _AsyncCommunicationTimer = new Timer();

            _CommandQueue = new ConcurrentQueue<Command_Base>();
            _ResponseQueue = new ConcurrentQueue<Command_Base>();
            _ReceivedDataQueue = new ConcurrentQueue<DataEventArgs>();
            _DataFrameBuffer = new ConcurrentQueue<byte>();
            _tmpFrameBuffer = new ConcurrentQueue<byte>();

            // Attached before Connect, so the reply to the identify request written at the end of
            // Connect is received.
            _device.OnDataReceived += OnNewDataReceived;
        }

        public override void Connect()
        {
            
            // One-shot (AutoReset false) and left disabled here; OnNewDataReceived stops it on
            // each incoming chunk.
            _AsyncCommunicationTimer.Interval = _timeout;
            _AsyncCommunicationTimer.AutoReset = false;
            _AsyncCommunicationTimer.Enabled = false;

            // The constructor attaches the receive handler; after a Disconnect it is attached again.
            if (_detached) _device.OnDataReceived += OnNewDataReceived;
            _detached = false;
            // The port is opened before IdentifyDevice, whose request is written at once.
            _device.Connect();
            // CONNECTED is raised from ReadData only when the identify reply validates.
            IdentifyDevice();


        }

        public override void Disconnect()
        {
            _AsyncCommunicationTimer.Enabled = false;
            // Unsubscribing before closing the port stops late data from reaching the handler
            // during or after Disconnect, until the next Connect.
            _device.OnDataReceived -= OnNewDataReceived;
            _detached = true;
            _device.Disconnect();

            // Raised after the port is closed, and only if someone subscribed.
            if (OnDeviceStateChangedEvent != null) OnDeviceStateChangedEvent(this, eDeviceStates.DISCONNECTED);
            
        }

        public override void OnNewDataReceived(object sender, DataEventArgs data)
        {
            // Events from any other sender are ignored.
            if (sender == this._device)
            {
                _AsyncCommunicationTimer.Stop();
                Command_Base response;
                // With no command awaiting a reply, the chunk is dropped, so bytes arriving while
                // nothing is pending are not kept for a later reply.
                if (_ResponseQueue.TryPeek(out response))
                {

                    // Decoding starts once at least the expected length is buffered, on a fresh
                    // frame as when filling up one, so a chunk holding several replies is decoded.
                    if (_tmpFrameBuffer.Count == 0) //first frame
                    {
                        foreach (byte b in data.Data) _tmpFrameBuffer.Enqueue(b);
                        // Example: identify expects 2 bytes. A chunk of 1 byte waits in the
                        // buffer, the next chunk of 1 byte makes 2, and ReadData decodes it.
                        if (_tmpFrameBuffer.Count >= response.ResponseLength) ReadData();
                    }
                    else
                    {
                        //fill up frame
                        foreach (byte b in data.Data) _tmpFrameBuffer.Enqueue(b);
                        if (_tmpFrameBuffer.Count >= response.ResponseLength) ReadData();
                    }
                }
            }
        }

      

        #endregion 

        public event OnTouchPositionChangedEventHandler OnTouchPositionChanged;
        public event OnTouchEventHandler OnTouchDetected;

        public event OnCalibrationPointSetEventHandler OnCalibrationPointSet;        

        #region public functions

        /// <summary>
        /// Identify device and add identification into queue. client needs to process queue  after this funciton 
        /// </summary>
        /// <returns></returns>
        public bool IdentifyDevice()
        {
            // Queued behind any commands still waiting; ExecuteCommand writes only the oldest one.
            _CommandQueue.Enqueue(new CMD_Identify());
            return ExecuteCommand();
        }

        /// <summary>
        /// Read touch position and add command into queue
        /// </summary>
        /// <returns></returns>
        public bool ReadTouchPosition()
        {
            _CommandQueue.Enqueue(new CMD_ReadPosition());
            return ExecuteCommand();
        }

        /// <summary>
        /// Read device parameter and add reading into queues
        /// </summary>
        /// <returns></returns>
        public bool ReadDeviceParameter()
        {
            _CommandQueue.Enqueue(new CMD_ReadCalibrationSet());
            return ExecuteCommand();
        }

        /// <summary>
        /// Read device  signature and add reading into queues
        /// </summary>
        /// <returns></returns>
        public bool ReadDeviceSignature()
        {
            _CommandQueue.Enqueue(new CMD_ReadSignature());
            return ExecuteCommand();
        }

        /// <summary>
        /// Set top calibration point by sending calibration command. Read feedback by OnCalibrationPointSet event
        /// </summary>
        /// <returns></returns>
        public bool SetCalibrationTop()
        {
            _CommandQueue.Enqueue(new CMD_SetCalibrationMinMin());
            return ExecuteCommand();
        }

        /// <summary>
        /// Set middle calibration point by sending calibration command. Read feedback by OnCalibrationPointSet event
        /// </summary>
        /// <returns></returns>
        public bool SetCalibrationMiddle()
        {
            _CommandQueue.Enqueue(new CMD_SetCalibrationMidMid());
            return ExecuteCommand();
        }

        /// <summary>
        /// Set bottom calibration point by sending calibration command. Read feedback by OnCalibrationPointSet event
        /// </summary>
        /// <returns></returns>
        public bool SetCalibrationBottom()
        {
            _CommandQueue.Enqueue(new CMD_SetCalibrationMaxMax());
            return ExecuteCommand();
        }

        public bool StartCalibration()
        {
            _CommandQueue.Enqueue(new CMD_StartCalibration());
            return ExecuteCommand();
        }

        /// <summary>
        /// Write calibration data to device. First you need to start calibration by calling StartCalibration(). Read feedback by OnCalibrationPointSet event.
        /// </summary>
        /// <returns></returns>
        public bool WriteCalibrationSet(string Serial)
        {
            // Serial must be exactly nine characters; anything else returns false with nothing
            // queued or sent, and a null serial throws.
            if (Serial.Length != 9) return false;
            _CommandQueue.Enqueue(new CMD_WriteCalibrationSet(Serial));
            return ExecuteCommand();
        }

        /// <summary>
        /// Returns touchcontroler information like calibration set, firmware version, etc.
        /// </summary>
        /// <returns></returns>
        public TouchControlDataSet GetTouchControlInfo()
        {
            // Returns the stored object itself, not a copy; the handler replaces it rather than
            // editing it when new info arrives.
            return _DeviceState.DeviceInfo;
        }

        #endregion
        #region private functions

        private bool ExecuteCommand()
        {

            WriteData();
            // WRITE_MODE is raised after WriteData even when the command queue was empty and
            // nothing was written; the method always returns true.
            if (OnDeviceStateChangedEvent != null) OnDeviceStateChangedEvent(this, eDeviceStates.WRITE_MODE);
            return true;
        }
        
        private void WriteData()
        {
            Command_Base cmd;
            if (_CommandQueue.TryDequeue(out  cmd))
            {
                // Subscribers get the command byte, length and raw bytes before the write happens.
                if (OnMessageSendEvent != null) OnMessageSendEvent(this, new MessageEventArgs(cmd.Command, cmd.Length, cmd.RawData));

                // The command is added to the response queue before Send, so a quick reply finds
                // it waiting.
                _ResponseQueue.Enqueue(cmd);
                cmd.Send(this._device);
                
            }
        }

        private void ReadData()
        {
            Command_Base cmd;


            // Takes pending commands in send order, each only once its ResponseLength bytes are in
            // the frame buffer.
            while (_ResponseQueue.TryPeek(out cmd) && _tmpFrameBuffer.Count >= cmd.ResponseLength && _ResponseQueue.TryDequeue(out cmd))
            {
                if (OnDeviceStateChangedEvent != null) OnDeviceStateChangedEvent(this, eDeviceStates.READ_MODE);

                eCommunicationErrors ret;
                byte bRet;
                List<byte> bytes;

                // Starts empty; it is replaced with decoded values only in the calibration-set and
                // signature cases below.
                TouchControlDataSet dataSet = new TouchControlDataSet();

                // Two-byte replies are decoded here by command byte. Longer ones go to the else
                // branch, which validates first and then switches.
                if (cmd.ResponseLength == 2) // after read touch, identify
                {
                    switch ((eMedicalTouchControlCommands)cmd.Command)
                    {
                        case eMedicalTouchControlCommands.GetPosition :
                            bytes = new List<byte>(cmd.ResponseLength);
                            for (int b = 0; b < cmd.ResponseLength; b++)
                            {
                                // The loop above takes a command only once its ResponseLength
                                // bytes are buffered, so the copy is not cut short.
                                if (!_tmpFrameBuffer.TryDequeue(out bRet)) break;
                                else bytes.Add(bRet);
                            }
                            ret = cmd.ValidateResponse(bytes.ToArray());
                            if (ret == eCommunicationErrors.None)
                            {
                                // Coordinates come from the command's X and Y, which the
                                // ValidateResponse call just above has set.
                                _DeviceState.CurrentTouchPosition = new Point(((CMD_ReadPosition)cmd).X, ((CMD_ReadPosition)cmd).Y);
                                if (OnTouchDetected != null) 
                                {
                                    // Both coordinates must be nonzero for true, so (12,0) reports
                                    // false, while the device state counts only (0,0) as pen up.
                                    if (_DeviceState.CurrentTouchPosition.X != 0 && _DeviceState.CurrentTouchPosition.Y != 0) OnTouchDetected(this, true);
                                    else OnTouchDetected(this, false);
                                }
                                // True only when the new point differs from the stored one, so a
                                // touch that holds still raises no position event.
                                if (_DeviceState.TouchPositionChanged)
                                {
                                    if (OnTouchPositionChanged != null) OnTouchPositionChanged(this, _DeviceState.CurrentTouchPosition);
                                }
                                
                            }
                            // Raised after every position reply, valid or not.
                            if (OnDeviceStateChangedEvent != null) OnDeviceStateChangedEvent(this, eDeviceStates.APPLICATION_MODE);
                            break;

                        case eMedicalTouchControlCommands.Identify: //check identification
                            bytes = new List<byte>(cmd.ResponseLength);
                            for (int b = 0; b < cmd.ResponseLength; b++)
                            {
                                if (!_tmpFrameBuffer.TryDequeue(out bRet)) break;
                                else bytes.Add(bRet);
                            }
                            ret = cmd.ValidateResponse(bytes.ToArray());
                            // An invalid identify reply raises no event, but its two bytes are
                            // still consumed.
                            if (ret == eCommunicationErrors.None)
                            {
                                if (OnDeviceStateChangedEvent != null) OnDeviceStateChangedEvent(this, eDeviceStates.CONNECTED);
                            }
                            break;

                        default:
                            // A two-byte command without a case here is put back at the head of
                            // the command queue and written again; its reply bytes stay in the
                            // buffer.
                            this.InsertCommandQueueHead(cmd);
                            break;
                    }
                    
                }
                else
                {
                    

                    // Bytes are taken before validation, so a failed reply still consumes its
                    // length.
                    bytes = new List<byte>(cmd.ResponseLength); // read data for device command
                    for (int b = 0; b < cmd.ResponseLength; b++)
                    {
                        if (!_tmpFrameBuffer.TryDequeue(out bRet)) break;
                        else bytes.Add(bRet);
                    }

                                      

                    // On a failed validation the whole buffer is emptied, dropping any later
                    // replies already received.
                    ret = cmd.ValidateResponse(bytes.ToArray());
                    if (ret == eCommunicationErrors.None)
                    {

                        switch ((eMedicalTouchControlCommands)cmd.Command)
                        {
                            case eMedicalTouchControlCommands.StartCalibration :
                                // The three calibration point cases and this one all leave
                                // calibration mode on; only WriteCalibrtionSet switches it off
                                // below.
                                _DeviceState.DeviceInCalibrationMode = true;
                                if (OnDeviceStateChangedEvent != null) OnDeviceStateChangedEvent(this, eDeviceStates.CALIBRATION_MODE);
                                if (OnCalibrationPointSet != null) OnCalibrationPointSet(this, eMedicalTouchControlCommands.StartCalibration);
                                break;

                            case eMedicalTouchControlCommands.SetCalibrationMinMin :
                                _DeviceState.DeviceInCalibrationMode = true;
                                if (OnCalibrationPointSet != null) OnCalibrationPointSet(this, eMedicalTouchControlCommands.SetCalibrationMinMin);
                                break;

                            case eMedicalTouchControlCommands.SetCalibrationMidMid :
                                _DeviceState.DeviceInCalibrationMode = true;
                                if (OnCalibrationPointSet != null) OnCalibrationPointSet(this, eMedicalTouchControlCommands.SetCalibrationMidMid);
                                break;
                            case eMedicalTouchControlCommands.SetCalibrationMaxMax :
                                _DeviceState.DeviceInCalibrationMode = true;
                                if (OnCalibrationPointSet != null) OnCalibrationPointSet(this, eMedicalTouchControlCommands.SetCalibrationMaxMax);
                                break;


                            case eMedicalTouchControlCommands.WriteCalibrtionSet:
                                _DeviceState.DeviceInCalibrationMode = false;
                                if (OnCalibrationPointSet != null) OnCalibrationPointSet(this, eMedicalTouchControlCommands.WriteCalibrtionSet);
                                if (OnDeviceStateChangedEvent != null) OnDeviceStateChangedEvent(this, eDeviceStates.APPLICATION_MODE);
                                break;




                            case eMedicalTouchControlCommands.ReadCalibrationSet:
                                // A successful read marks the device ready. DEVICE_IDENTIFIED
                                // follows only if the decoded set differs from the stored one
                                // under CompareTo.
                                _DeviceState.DeviceReady = true;
                                dataSet = new TouchControlDataSet();
                                CMD_ReadCalibrationSet calibrationSetCmd = (CMD_ReadCalibrationSet)cmd;
                                dataSet.CalibrationPoint_Top_X = calibrationSetCmd.Top_X;
                                dataSet.CalibrationPoint_Top_Y = calibrationSetCmd.Top_Y;
                                dataSet.CalibrationPoint_Middle_X = calibrationSetCmd.Middle_X;
                                dataSet.CalibrationPoint_Middle_Y = calibrationSetCmd.Middle_Y;
                                dataSet.CalibrationPoint_Bottom_X = calibrationSetCmd.Bottom_X;
                                dataSet.CalibrationPoint_Bottom_Y = calibrationSetCmd.Bottom_Y;
                                dataSet.CalibrationTimeStamp = calibrationSetCmd.TimeStamp;
                                dataSet.Serial = calibrationSetCmd.Serial;
                                dataSet.FirmwareVersion = calibrationSetCmd.FirmwareVersion;
                                _DeviceState.DeviceInfo = dataSet;
                                if (_DeviceState.DeviceInfoChanged)
                                {
                                    if (OnDeviceStateChangedEvent != null) OnDeviceStateChangedEvent(this, eDeviceStates.DEVICE_IDENTIFIED);
                                    
                                }
                                // Any bytes after this reply are discarded; with the buffer empty,
                                // the loop stops at the next command that needs bytes.
                                _tmpFrameBuffer = new ConcurrentQueue<byte>();

                                break;


                            case eMedicalTouchControlCommands.ReadSignature:
                                _DeviceState.DeviceReady = true;
                                // Starts from a copy of the stored info so the calibration points
                                // survive; only serial, time stamp and firmware are taken from the
                                // reply.
                                dataSet = _DeviceState.DeviceInfo.Clone;
                                CMD_ReadSignature signatureCmd = (CMD_ReadSignature)cmd;
                                dataSet.Serial = signatureCmd.Serial;
                                dataSet.CalibrationTimeStamp = signatureCmd.TimeStamp;
                                dataSet.FirmwareVersion = signatureCmd.FirmwareVersion;
                                _DeviceState.DeviceInfo = dataSet;
                                if (_DeviceState.DeviceInfoChanged)
                                {
                                    if (OnDeviceStateChangedEvent != null) OnDeviceStateChangedEvent(this, eDeviceStates.DEVICE_IDENTIFIED);

                                }
                                _tmpFrameBuffer = new ConcurrentQueue<byte>();
                                break;


                            default: 
                                break;
                        }

                    }
                    else _tmpFrameBuffer = new ConcurrentQueue<byte>();
                }
            }
        }

        private void InsertCommandQueueHead(Command_Base Command)
        {
            // lastInQueue tracks the last instance added, so an item that is the same instance is
            // skipped. With Command C and queue [C, C, D] the result is [C, D], and with queue [A,
            // A, B] it is [C, A, B].
            Command_Base lastInQueue = Command;
            ConcurrentQueue<Command_Base> tmp = new ConcurrentQueue<Command_Base>();
            tmp.Enqueue(Command);
            foreach (var cmd in _CommandQueue)
            {
                if (lastInQueue != cmd)
                {
                    tmp.Enqueue(cmd);
                    lastInQueue = cmd;
                }
            }

            // The field now points at the rebuilt queue, and the old queue object is dropped.
            _CommandQueue = tmp;

            // tmp holds at least Command, so this always runs and writes the head command at once.
            if (tmp.Count > 0) ExecuteCommand();
        }
        

        #endregion
    }
}
