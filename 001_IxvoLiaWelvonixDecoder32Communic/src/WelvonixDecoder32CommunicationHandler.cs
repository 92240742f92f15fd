/*
 * Queues requests for one USB decoder, sends them from a single background worker and turns the
 * device's reports into parsed settings, target info and progress events. Callers go through the
 * bootloader, config and command interface views, which build a frame and pass it to
 * EnqueueRequest. The worker writes the frame and waits on _ReceiveControlLock for the report that
 * USB_Target_OnDataReceived queues and pulses. ParseResponse then routes each report by its
 * four-byte header to bootloader info, CONF reassembly in _Payload, or ICMD handling in
 * HandleCommandResponse. Multi-frame transfers go forward because the parsing code queues confirm
 * frames as new requests, so both queues and both monitors form one shared state machine. TRACE is
 * defined so the Trace.WriteLine calls stay compiled in.
 */
#define TRACE

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IxvoLia.WelvonixDecoder32_Communication.CMD;
using IxvoLia.WelvonixDecoder32_Communication.Info;
using Command_Interface = IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface;
using WellaVan.Device.Communication.DeviceEventArgs;
using WellaVan.Interface;
using WellaVan;

namespace IxvoLia.WelvonixDecoder32_Communication
{
    /// <summary>
    /// Drives one decoder through a Welvonix_USB_Device. Callers only queue requests. A single
    /// background thread sends them one at a time. Replies from the device's receive event are
    /// paired with the oldest outstanding request in _commandResponseQueue, strictly first in,
    /// first out. Any path that writes without expecting a reply must therefore keep its request
    /// out of the response queue.
    /// </summary>
    public class WelvonixDecoder32CommunicationHandler : IDisposable
             , ITargetInterface_Bootloader
            , ITargetInterface_Config
            , ITargetInterface_Command
    {
        public delegate void OnWelvonixDecoder32CommunicationHandler_TargetInfoChangedEventHandler(object sender);
        /// <summary>
        /// Raised from the TargetInfo setter, on the worker thread, once a BOOT_GetDeviceInfos
        /// reply has been parsed.
        /// </summary>
        public event OnWelvonixDecoder32CommunicationHandler_TargetInfoChangedEventHandler OnTargetInfoChanged;

        public delegate void OnWelvonixDecoder32CommunicationHandler_TargetConfigReceiveDoneEventHandler(object sender);
        /// <summary>
        /// Raised by either Parse_ConfigData overload after DeviceConfig, Keymap or Sounds has been
        /// rebuilt. Each handler runs on its own task, and a handler's exception is swallowed.
        /// </summary>
        public event OnWelvonixDecoder32CommunicationHandler_TargetConfigReceiveDoneEventHandler OnTargetConfigReceiveDone;

        public delegate void OnWelvonixDecoder32CommunicationHandler_TargetConfigTransmitDoneEventHandler(object sender);
        /// <summary>
        /// Raised when the device acknowledges the last CONF data frame of an upload. Handlers run
        /// as tasks, and the worker waits for all of them before it parses the next report.
        /// </summary>
        public event OnWelvonixDecoder32CommunicationHandler_TargetConfigTransmitDoneEventHandler OnTargetConfigTransmitDone;

        public delegate void OnWelvonixDecoder32CommunicationHandler_TargetConfigReceivingEventHandler(object sender, int FrameNumber, int FrameCount);
        /// <summary>
        /// FrameNumber is one-based, because callers pass the frame's zero-based number plus one.
        /// With three frames, the handlers see 1/3, 2/3 and 3/3.
        /// </summary>
        public event OnWelvonixDecoder32CommunicationHandler_TargetConfigReceivingEventHandler OnTargetReceiving;

        public delegate void OnWelvonixDecoder32CommunicationHandler_TargetConfigTransmittingEventHandler(object sender, int FrameNumber, int FrameCount);
        /// <summary>
        /// Reports upload progress in the same one-based way as OnTargetReceiving, counted from the
        /// device's acknowledgements of data frames.
        /// </summary>
        public event OnWelvonixDecoder32CommunicationHandler_TargetConfigTransmittingEventHandler OnTargetTransmitting;

        public event OnWelvonixDecoder32CommunicationHandler_TargetConfigTransmitDoneEventHandler OnTargetConfigTransmitted;

        public delegate void OnWelvonixDecoder32CommunicationHandler_TransmissionFailed();
        public event OnWelvonixDecoder32CommunicationHandler_TransmissionFailed OnTargetTransmissionFailed;

      

        public delegate void OnWelvonixDecoder32CommunicationHandler_ConnectionLost(object sender);
        /// <summary>
        /// Raised from the device's own connection-lost event and from CheckConnectionStatus. The
        /// raising thread blocks until every handler has finished.
        /// </summary>
        public event OnWelvonixDecoder32CommunicationHandler_ConnectionLost OnConnectionLost;

        /// <summary>
        /// Attaches to the device's events before connecting, so a report that arrives straight
        /// after Connect is already queued. The worker starts last, after every queue it dequeues
        /// from exists.
        /// </summary>
        public WelvonixDecoder32CommunicationHandler(Welvonix_USB_Device USB_Device)
        {
            _USB_Device = USB_Device;
            // The CONF read state, meaning the frames collected, the expected frame count and the
            // request they belong to, lives in the object GetInstance returns and not in this
            // handler's own fields.
            _Payload = PayloadBuffer.GetInstance();

            _USB_Device.OnDataReceived += new OnDataReceivedEventHandler(USB_Target_OnDataReceived);
            _USB_Device.OnDataSend += new OnDataSendEventHandler(USB_Target_OnDataSend);
            _USB_Device.OnConnectionLost += new OnConnectionLostEventHandler(USB_Target_OnConnectionLost);

            _cfgdataFrameQueue = new ConcurrentQueue<CMD_Config_DataFrame>();
            _icmddataFrameQueue = new ConcurrentQueue<CMD_ICMD_DataFrame>();
            _commandResponseQueue = new ConcurrentQueue<STM32_Command_Base>();
            _commandRequestQueue = new ConcurrentQueue<STM32_Command_Base>();
            _responseDataQueue = new ConcurrentQueue<DataEventArgs>();

            // This thread is the only caller of TransmitCommand, and through it of ParseResponse
            // and HandleCommandResponse, so all reply parsing runs on this one thread.
            _CommunicationControlThread = new Thread(TransmitCommand);
            _CommunicationControlThread.IsBackground = true;
            _CommunicationControlThread.Name = "WelvonixDecoderCommandHandler_Ctrl_Thread";

            

            // A device that is already open is used as it is. Connect is called only when the
            // device reports itself disconnected.
            if (!_USB_Device.IsConnected)
            {
                _USB_Device.Connect();
            }

            _CommunicationControlThread.Start();
        }

        /// <summary>
        /// Forwards the device's event. TriggerConnectionLost blocks the device's event thread
        /// until every handler has returned.
        /// </summary>
        void USB_Target_OnConnectionLost(object sender)
        {
            TriggerConnectionLost();
          
        }

        void USB_Target_OnDataSend(object sender, DataEventArgs e)
        {

        }

        /// <summary>
        /// Runs on the thread the device raises OnDataReceived on. The report is queued before the
        /// pulse because the worker checks _responseDataQueue.Count after each wake-up and before
        /// it waits at all. A pulse sent while the worker is not waiting is lost, but the queued
        /// report is still found on that check.
        /// </summary>
        void USB_Target_OnDataReceived(object sender, DataEventArgs e)
        {
            Trace.WriteLine("DataReceived..");
            _responseDataQueue.Enqueue(e);

            lock (_ReceiveControlLock)
            {
                Monitor.PulseAll(_ReceiveControlLock);
            }
        }

        /// <summary>
        /// Wakes an idle worker. Pulsed by EnqueueRequest, the isBusy getter, Dispose and several
        /// parse branches whenever new requests were queued.
        /// </summary>
        readonly object _SendControlLock = new object();
        /// <summary>
        /// Wakes a worker that is waiting for a reply. Pulsed by the receive event, the isBusy
        /// getter and Dispose.
        /// </summary>
        readonly object _ReceiveControlLock = new object();
        readonly object _CommunicationControlTimeOutLock = new object();
        /// <summary>
        /// These three locks guard only the setters of PayloadBuff, PayloadBufferCommand and
        /// PayloadBufferCommandObject. The getters read the fields without them.
        /// </summary>
        readonly object _payloadBufferLock = new object();       
        readonly object _payloadBufferCommandLock = new object();
        readonly object _payloadBufferCommandObjectLock = new object();

        /// <summary>
        /// Both these constants and ParseResponse read four bytes with BitConverter in the
        /// machine's byte order, so a report's header matches when its first four bytes are these
        /// ASCII letters in this order.
        /// </summary>
        private UInt32 BootLoaderHeader = BitConverter.ToUInt32(Encoding.ASCII.GetBytes("BOOT"), 0);
        private UInt32 ConfigHeader = BitConverter.ToUInt32(Encoding.ASCII.GetBytes("CONF"), 0);
        private UInt32 CommandHeader = BitConverter.ToUInt32(Encoding.ASCII.GetBytes("ICMD"), 0);
        private Object thisLock = new Object();
        /// <summary>
        /// Read and written only through isBusy, under lockObject.
        /// </summary>
        private bool _busy = false;

        private bool _disposed;

        /// <summary>
        /// Set by Disconnect and Dispose. The worker loop checks it at the end of each pass and
        /// before its idle wait, and EnqueueRequest refuses new requests once it is set.
        /// </summary>
        private bool _exitCommunicationControlThread = false;
        private Thread _CommunicationControlThread;

        /// <summary>
        /// Replaced wholesale from the payload of a BOOT_GetDeviceInfos reply. It stays null until
        /// the first such reply arrives.
        /// </summary>
        private STM32TargetInfo _TargetInfoSet = null;
        /// <summary>
        /// The two top bits of a command word give its kind. 0x8000 marks the device answering one
        /// of our requests and 0x4000 a refusal (ICMD retires the refused request, CONF ignores it).
        /// With neither bit set, the device is sending data of its own. Masking with ~0xC000 leaves
        /// the plain command, so 0x8000 | CMD_DataFrame masks back to CMD_DataFrame.
        /// </summary>
        private const UInt16 CommandIdentifier = 0xC000;

        private ConcurrentQueue<CMD_Config_DataFrame> _cfgdataFrameQueue;
        private ConcurrentQueue<CMD_ICMD_DataFrame> _icmddataFrameQueue;
        /// <summary>
        /// Requests that have been sent and are still owed a reply, oldest at the head. Every reply
        /// retires the head entry, so a request enqueued here that the device never answers shifts
        /// every later match by one.
        /// </summary>
        private ConcurrentQueue<STM32_Command_Base> _commandResponseQueue;
        /// <summary>
        /// Requests waiting to be sent. Filled by EnqueueRequest and also by the parsing code,
        /// which queues confirm frames, retries and timed-out requests.
        /// </summary>
        private ConcurrentQueue<STM32_Command_Base> _commandRequestQueue;
        /// <summary>
        /// Raw reports from the device. Filled on the device's event thread and drained on the
        /// worker thread by ParseResponse.
        /// </summary>
        private ConcurrentQueue<DataEventArgs> _responseDataQueue;

        private Welvonix_USB_Device _USB_Device = null;
        /// <summary>
        /// Reassembly buffer for ICMD replies. PayloadBufferCommand and PayloadBufferCommandObject
        /// record the request it belongs to and pick the parser in ParsePayloadBuffer. CONF replies
        /// are collected in _Payload instead.
        /// </summary>
        private List<Byte> _payloadBuffer = new List<Byte>();
        private eSTM32Commands _payloadBufferCommand = eSTM32Commands.Unknown;
        private STM32_Command_Base _payloadBufferCommandObject = null;
        private PayloadBuffer _Payload = null;

        /// <summary>
        /// Stays None until a caller sets Command_InterfaceType. Until then, every
        /// ITargetInterface_Command call builds no frame and sends nothing.
        /// </summary>
        private eCommandInterfaceType targetCommandInterfaceType = eCommandInterfaceType.None;

        /// <summary>
        /// These three hold the latest CONF data parsed by Parse_ConfigData. SetKeyMap and
        /// SetSounds serialize Keymap and Sounds, so each must be set, by a read or by a caller,
        /// before its upload.
        /// </summary>
        private Config_DeviceSettings _deviceCfg = null;
        private IxdaVel.KeyMapping.KeyMap _deviceKeyMap = null;
        private IxdaVel.SoundMapping.SoundMapping _deviceSounds = null;

        /// <summary>
        /// CommandInterfaceTypeLock guards only the setter of Command_InterfaceType. The other
        /// three locks guard add and remove of the explicit interface events.
        /// </summary>
        object CommandInterfaceTypeLock = new object();
        object OnSettingsChangedLock = new object();
        object OnCommandExecutedLock = new object();
        object OnCommandFailedLock = new object();
        /// <summary>
        /// used for ensure threadsave access
        /// </summary>
        ReaderWriterLockSlim lockObject = new ReaderWriterLockSlim();



        /// <summary>
        /// readonly public access for the busy flag
        /// </summary>
        public bool isBusy
        {
            // Spins on 10 ms read-lock attempts until one succeeds, then returns _busy. The
            // finally block also nudges the worker, so any read of isBusy, including the one
            // inside EnqueueRequest, can wake it.
            get
            {
                try
                {
                    //entered lock mode at first try
                    while (!lockObject.TryEnterReadLock(10));


                    return _busy;
                }
                finally
                {
                    lockObject.ExitReadLock();

                    // Nothing is outstanding but requests are waiting, so the idle worker is woken
                    // to send the next one.
                    if(_commandResponseQueue.Count == 0 && _commandRequestQueue.Count > 0)
                    {
                        lock(_SendControlLock)
                        {
                            Monitor.Pulse(_SendControlLock);
                        }
                    }
                    // Replies are owed but nothing else is queued, so a worker waiting for a reply
                    // re-checks the report queue. The wait loop keeps waiting if that queue is
                    // still empty.
                    if(_commandResponseQueue.Count > 0 && _commandRequestQueue.Count == 0)
                    {
                        lock(_ReceiveControlLock)
                        {
                            Monitor.Pulse(_ReceiveControlLock);
                        }
                    }
                }
            }
            // Spins on 10 ms write-lock attempts. Set true by EnqueueRequest and by the worker
            // when it takes a request. Set false when the worker finds the request queue empty,
            // and around the direct writes in StartBootLoader.
            private set
            {
                try
                {
                    while (!lockObject.TryEnterWriteLock(10));


                    _busy = value;
                }
                finally
                {
                    lockObject.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Becomes false once Dispose has set _USB_Device to null.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return _USB_Device != null && _USB_Device.IsConnected;
            }
        }

        /// <summary>
        /// Parse_ICMD_Config_Data reads versionNumber from here to choose between the two C7507
        /// config layouts.
        /// </summary>
        public HIDInterfaceDetails InterfaceInfo
        {
            get { return _USB_Device.DeviceInfo; }
        }

        public STM32TargetInfo TargetInfo
        {
            get
            {
                return _TargetInfoSet;
            }

            // Assigned on the worker thread while ParseResponse runs. OnTargetInfoChanged handlers
            // are called directly, so a slow handler delays the parsing of the next report.
            private set
            {
                _TargetInfoSet = value;
                
                if (OnTargetInfoChanged != null)
                    OnTargetInfoChanged(this);

               
            }
        }

        /// <summary>
        /// Replaced by Parse_ConfigData when DeviceSettings data arrives, either from a CONF read
        /// or from a report the device sends on its own.
        /// </summary>
        public Config_DeviceSettings DeviceConfig
        {
            get { return this._deviceCfg; }
            set { this._deviceCfg = value; }
        }

        public IxdaVel.KeyMapping.KeyMap Keymap
        {
            get { return this._deviceKeyMap; }
            set { this._deviceKeyMap = value; }
        }

        public IxdaVel.SoundMapping.SoundMapping Sounds
        {
            get { return this._deviceSounds; }
            set { this._deviceSounds = value; }
        }

        #region PayloadBuffer

        /// <summary>
        /// The getter returns the live list, so the AddRange calls and InitPayloadBuffer's Clear
        /// all work on the same instance.
        /// </summary>
        private List<Byte> PayloadBuff
        {
            get
            {
                return this._payloadBuffer;
            }

            set
            {
                lock (this._payloadBufferLock)
                {
                    this._payloadBuffer = value;
                }
            }
        }
        
        private eSTM32Commands PayloadBufferCommand
        {
            get
            {
                return this._payloadBufferCommand;
            }

            set
            {
                lock(_payloadBufferCommandLock)
                {
                    this._payloadBufferCommand = value;
                }
            }
        }

        private STM32_Command_Base PayloadBufferCommandObject
        {
            get
            {
                return this._payloadBufferCommandObject;
            }

            set
            {
                lock (this._payloadBufferCommandObjectLock)
                {
                    this._payloadBufferCommandObject = value;
                }
            }
        }

        #endregion
        

        /// <summary>
        /// Binds the ICMD reassembly buffer to one request. The request's header command picks the
        /// parser in ParsePayloadBuffer, and the request object passes request-side data, such as
        /// an LED configuration index or a calibration state, on to the parsers. A null request
        /// resets the binding to Unknown, so a stray final frame reaches ParsePayloadBuffer's
        /// default branch and is dropped.
        /// </summary>
        private void InitPayloadBuffer(STM32_Command_Base Command)
        {
            if (Command != null)
            {
                this.PayloadBufferCommand = (eSTM32Commands)Command.Header.Command;
                PayloadBufferCommandObject = Command;
            }
            else
            {
                this.PayloadBufferCommand = eSTM32Commands.Unknown;
                PayloadBufferCommandObject = null;
            }
            // Empties the existing list in place instead of replacing it.
            this.PayloadBuff.Clear();

        }

        
        /// <summary>
        /// Worker loop. Each pass sends at most one request. If that request expects a reply, the
        /// pass waits for the reply or its timeout before the next pass. The idle wait has no
        /// timeout; once _exitCommunicationControlThread is set it is skipped and the loop ends. Any
        /// exception, such as a failed Write, ends only its pass and is not rethrown. A
        /// ThreadAbortException from Disconnect is caught here and raised again by the runtime at
        /// the end of the catch, which ends the thread.
        /// </summary>
        private void TransmitCommand()
        {
            do
            {
                try
                {
                    Trace.WriteLine("TransmitCommand: Next Cycle..");
                    STM32_Command_Base d = null;

                    //Retransmit Loop
                    if (this._commandRequestQueue.TryDequeue(out d))
                    {
                        // Marked busy before anything is written, so EnqueueRequest sees a running
                        // transfer and leaves the outstanding queues alone.
                        isBusy = true;

                        Trace.WriteLine("TransmitCommand: Execute Next Command..");

                        // Polls in 2 ms steps with no timeout. The worker sends nothing until the
                        // device stops reporting busy.
                        while (_USB_Device.IsBusy)
                            Thread.Sleep(2);



                        if (d.ResponseExpected)
                        {
                            // Recorded as outstanding before Write, so a reply that arrives while
                            // Write is still running already finds its request at the head of the
                            // response queue.
                            _commandResponseQueue.Enqueue(d);                          

                        }




                        while (_USB_Device.IsBusy)
                            Thread.Sleep(2);

                        Trace.WriteLine("TransmitCommand: Send Command..");
                        // If GetBytes or Write throws, the catch below ends the pass. A request
                        // that expects a reply is then already in _commandResponseQueue.
                        _USB_Device.Write(d.GetBytes());

                        Trace.WriteLine("TransmitCommand: Response handling..");
                        // A request that expects no reply ends the pass right after Write, and the
                        // next request goes out on the following pass.
                        if (d.ResponseExpected)
                        {

                            bool result = false;

                            Trace.WriteLine("TransmitCommand: wait for response..");

                            // A report already queued, for example one that arrived during Write,
                            // skips the wait completely.
                            if (_responseDataQueue.Count == 0)
                            {
                                // The deadline is fixed once, so each extra wake-up only shortens
                                // the remaining wait. With ResponseTimeout_ms 500 and an isBusy
                                // pulse after 200 ms, the next Monitor.Wait gets about 300 ms.
                                DateTime waitUntil = DateTime.Now.AddMilliseconds(d.ResponseTimeout_ms);
                                lock (_ReceiveControlLock)
                                {
                                    
                                    // Returns false when no pulse arrives within
                                    // ResponseTimeout_ms. A pulse with no report queued (from the
                                    // isBusy getter) does not end the wait.
                                    do
                                        result = Monitor.Wait(_ReceiveControlLock, (int)Math.Max(0, (waitUntil - DateTime.Now).TotalMilliseconds));
                                    while (result && _responseDataQueue.Count == 0);
                                }
                            }
                            else
                                result = true;

                            // The report count is checked again because a report can be queued
                            // between the wait timing out and this test.
                            if (!result)
                            {
                                if (_responseDataQueue.Count == 0)
                                {
                                    Trace.WriteLine("TransmitCommand: response timout..");

                                    //retransmission
                                    if (_commandResponseQueue.TryDequeue(out d))
                                    {
                                        // When data frames wait at the head (its own upload's, or
                                        // the later frames of a lost one), what waits is moved
                                        // behind it again, so it goes out first. Any other request
                                        // goes to the back of the queue.
                                        int waiting = _commandRequestQueue.TryPeek(out STM32_Command_Base next) && (next is CMD_ICMD_DataFrame || next is CMD_Config_DataFrame) ? _commandRequestQueue.Count : 0;
                                        _commandRequestQueue.Enqueue(d);
                                        // Rotates the waiting entries behind d. With F2 and F3
                                        // queued and d timed out, waiting is 2 and the queue
                                        // becomes F2, F3, d. Two rotations then leave d, F2, F3,
                                        // so d goes out next. The variable d is reused as the
                                        // rotation temporary.
                                        while (waiting-- > 0 && _commandRequestQueue.TryDequeue(out d))
                                            _commandRequestQueue.Enqueue(d);
                                    }
                                }
                                else
                                {
                                    //response received
                                    Trace.WriteLine("TransmitCommand: parse response..");
                                    // A report that landed just after the timeout is parsed, and
                                    // the request is not sent again.
                                    ParseResponse();
                             
                                }
                            }
                            else
                            {
                                //response received
                                Trace.WriteLine("TransmitCommand: parse response..");
                                // A report arrived in time, so every queued report is parsed now.
                                ParseResponse();
                            }

                        }
                       
                    }
                    else
                    {
                        //wait for new commands

                        Trace.WriteLine("TransmitCommand: Waiting..");
                        // Marked idle before waiting. The next EnqueueRequest then reads isBusy as
                        // false and clears stale outstanding requests and reports before it queues
                        // its own.
                        isBusy = false;
                        
                        lock (_SendControlLock)
                        {
                            // No timeout. Only a pulse on _SendControlLock wakes the worker, from
                            // EnqueueRequest, the isBusy getter or Dispose; a request queued or a
                            // Dispose before this point left no pulse to wait for.
                            if (!_exitCommunicationControlThread && _commandRequestQueue.IsEmpty) Monitor.Wait(_SendControlLock);
                        }
                        
                    }


                }
                catch (Exception ex)
                {

                }
            }
            while (!_exitCommunicationControlThread);
        }

        /// <summary>
        /// Drains _responseDataQueue on the worker thread, one report per pass, and matches each
        /// report against the head of _commandResponseQueue. Each continue jumps to the loop
        /// condition and so moves on to the next queued report. An exception, for example from a
        /// report shorter than eight bytes, ends the method through the outer catch and leaves the
        /// remaining reports queued until the next call.
        /// </summary>
        private void ParseResponse()
        {
            try
            {
                Trace.WriteLine("TryParseResponse..");
                do
                {
                    DataEventArgs response;

                    if (_responseDataQueue.TryDequeue(out response))
                    {
                        STM32_Command_Base lastRequest;
                        STM32CommandHeader ResponseHeader = new STM32CommandHeader();

                        int d = 0;
                        // Every report starts with an eight-byte header: a 32-bit marker, a 16-bit
                        // command word and a 16-bit length. After it, d is 8.
                        ResponseHeader.Header = BitConverter.ToUInt32(response.Data, d);
                        d += 4;

                        ResponseHeader.Command = BitConverter.ToUInt16(response.Data, d);
                        d += 2;

                        ResponseHeader.Length = BitConverter.ToUInt16(response.Data, d);
                        d += 2;


                        Byte[] segm;

                        // Of the BOOT replies, only BOOT_GetDeviceInfos is handled. Any other BOOT
                        // command retires no request and changes nothing.
                        if (ResponseHeader.Header == BootLoaderHeader)
                        {
                            eSTM32Commands command = (eSTM32Commands)ResponseHeader.Command;

                            if (command == eSTM32Commands.BOOT_GetDeviceInfos)
                            {
                                // Takes bytes 8 to 63, 56 bytes, whatever the header's Length
                                // says.
                                segm = response.Data.Skip(d).Take(64 - d).ToArray();

                                // TargetInfo is assigned before the request is retired, and it is
                                // assigned even when no request is outstanding.
                                this.TargetInfo = new STM32TargetInfo(segm);

                                if (!_commandResponseQueue.TryDequeue(out lastRequest))
                                    continue;

                            }

                        }

                        else if (ResponseHeader.Header == ConfigHeader)
                        {


                            // Bits 0x8000 and 0x4000 are tested together, so a command word with
                            // both set matches neither ACK nor NAK and is handled as
                            // device-initiated.
                            if ((ResponseHeader.Command & CommandIdentifier) == (UInt16)eCommandIdentifier.ACK)
                            {
                                switch ((eSTM32Commands)(ResponseHeader.Command & ~CommandIdentifier))
                                {
                                    case eSTM32Commands.CONF_SetParameter:

                                        // Retires the CONF_SetParameter request. The data frames
                                        // that EnqueueRequest queued behind it go out on the
                                        // worker's next passes.
                                        _commandResponseQueue.TryDequeue(out lastRequest);

                                        //confirm last Command response
                                        lock (_SendControlLock)
                                        {
                                            Monitor.Pulse(_SendControlLock);
                                            continue;
                                        }
                                    case eSTM32Commands.CONF_GetParameter:

                                        //retransmission last request due to timeout from device
                                        if ((UInt16)_Payload.PayloadBufferCommand != (UInt16)(ResponseHeader.Command & ~CommandIdentifier) || _Payload.ExpectedPayloadFrames != 0)
                                            continue;

                                        //dequeue associated response from 

                                        _commandResponseQueue.TryDequeue(out lastRequest);
                                        // The target comes from the request stored when frame 0
                                        // started _Payload, not from the entry just retired from
                                        // the response queue.
                                        CMD_Config_GetParameter confReq = _Payload.PayloadBufferCommandObject as CMD_Config_GetParameter;

                                        // Parse_ConfigData rebuilds DeviceConfig, Keymap or Sounds
                                        // for that target and raises OnTargetConfigReceiveDone.
                                        Parse_ConfigData(confReq.ConfigTarget, _Payload.Buffer);

                                        continue;
                                    // The device acknowledges one uploaded CONF data frame. The
                                    // head of the response queue is taken to be that frame's
                                    // request.
                                    case eSTM32Commands.CMD_DataFrame:
                                        //confirm last Command response
                                        if (_commandResponseQueue.TryDequeue(out lastRequest))
                                        {

                                            CMD_Config_DataFrame confData = lastRequest as CMD_Config_DataFrame;
                                            // Progress is one-based. An acknowledgement of FrameNr
                                            // 0 in a three-frame upload reports 1 of 3.
                                            TriggerSendingEvent(confData.FrameNr + 1, confData.FrameCount);

                                            // FrameNr counts from zero, so with FrameCount 3 the
                                            // upload is done when frame 2 is acknowledged.
                                            if (confData.FrameNr == confData.FrameCount - 1 && OnTargetConfigTransmitDone != null)
                                            {

                                                List<Task> waitHandels = new List<Task>();
                                                foreach (OnWelvonixDecoder32CommunicationHandler_TargetConfigTransmitDoneEventHandler yourEvent in OnTargetConfigTransmitDone.GetInvocationList().Cast<OnWelvonixDecoder32CommunicationHandler_TargetConfigTransmitDoneEventHandler>())
                                                {
                                                    waitHandels.Add(Task.Factory.StartNew(() =>
                                                        {
                                                            return yourEvent.DynamicInvoke(new Object[] { this });
                                                        }
                                                     ));
                                                }
                                                // The worker blocks until every transmit-done
                                                // handler has finished. A handler exception surfaces
                                                // here as an AggregateException and ends
                                                // ParseResponse through its catch.
                                                Task.WaitAll(waitHandels.ToArray());

                                            }
                                        }

                                        lock (_SendControlLock)
                                        {
                                            Monitor.Pulse(_SendControlLock);
                                            continue;
                                        }
                                    // Any other acknowledged CONF command is skipped, and no
                                    // request is retired for it.
                                    default:

                                        continue;
                                }
                            }
                            else if ((ResponseHeader.Command & CommandIdentifier) == (UInt16)eCommandIdentifier.NAK)
                            {
                                continue;
                            }
                            else
                            {
                                // With neither top bit set, the device is sending CONF data of its
                                // own accord, either a settings report or a data frame of a read.
                                switch ((eSTM32Commands)(ResponseHeader.Command & ~CommandIdentifier))
                                {
                                    case eSTM32Commands.CONF_GetParameter:

                                        // Length - d < 64 - d is the same as Length < 64. Length
                                        // counts from the start of the report, so a shorter report
                                        // yields Length - d bytes after the header, and Length 30
                                        // gives 22 bytes. Otherwise the rest of the report is
                                        // taken, 56 bytes.
                                        if (ResponseHeader.Length - d < 64 - d)
                                            segm = response.Data.Skip(d).Take(ResponseHeader.Length - d).ToArray();
                                        else
                                            segm = response.Data.Skip(d).Take(64 - d).ToArray();

                                        // A device-initiated CONF_GetParameter report is always
                                        // parsed as DeviceSettings, whatever was requested.
                                        Parse_ConfigData(eConfigTarget.DeviceSettings, segm.ToList());
                                        continue;

                                    // Read frames are only collected here. The payload is parsed
                                    // when the device's CONF_GetParameter ACK arrives after the
                                    // last frame.
                                    case eSTM32Commands.CMD_DataFrame:

                                        // The frame number and count sit at bytes 8 to 11, so the
                                        // payload starts at byte 12.
                                        UInt16 FrmNr = BitConverter.ToUInt16(response.Data, d);
                                        d += 2;
                                        UInt16 FrmCnt = BitConverter.ToUInt16(response.Data, d);
                                        d += 2;

                                        // With d at 12, Length 30 gives 18 payload bytes. A Length
                                        // of 64 or more gives the remaining 52.
                                        if (ResponseHeader.Length - d < 64 - d)
                                            segm = response.Data.Skip(d).Take(ResponseHeader.Length - d).ToArray();
                                        else
                                            segm = response.Data.Skip(d).Take(64 - d).ToArray();

                                        // Frame 0 retires the GetParameter request and starts
                                        // _Payload with it and the announced count. When nothing
                                        // is outstanding, the frame is dropped but still confirmed
                                        // below.
                                        if (FrmNr == 0)
                                        {
                                            if (_commandResponseQueue.TryDequeue(out lastRequest))
                                            {
                                                _Payload.InitPayloadBuffer(lastRequest, FrmCnt);
                                                _Payload.AddPayload(segm, FrmNr);
                                            }
                                        }
                                        else
                                        {
                                            // A frame out of sequence is skipped without a
                                            // confirm. If LastPayloadFrameNr is 2, a frame
                                            // numbered 4 is ignored.
                                            if (FrmNr != _Payload.LastPayloadFrameNr + 1)
                                                continue;

                                            _Payload.AddPayload(segm, FrmNr);
                                            // Each later frame retires the head of the response
                                            // queue, the entry sent most recently with a reply
                                            // expected.
                                            _commandResponseQueue.TryDequeue(out lastRequest);
                                        }

                                        // Progress is one-based, so frame 0 of 4 reports 1 of 4.
                                        TriggerReceivingEvent(FrmNr + 1, FrmCnt);

                                        //send configuration data frame accepted message
                                        _commandRequestQueue.Enqueue(new CMD_Config_ConfirmDataFrame(FrmNr, FrmCnt, (ushort)eCommandIdentifier.ACK));

                                        lock (_SendControlLock)
                                        {
                                            Monitor.Pulse(_SendControlLock);
                                            continue;
                                        }
                                    default:

                                        continue;
                                }
                            }
                        }
                        else if (ResponseHeader.Header == CommandHeader)
                        {
                            // An ICMD acknowledgement retires the head request and passes it on.
                            // With nothing outstanding, the answer cannot be matched and is
                            // reported as failed.
                            if ((ResponseHeader.Command & CommandIdentifier) == (UInt16)eCommandIdentifier.ACK)
                            {
                                //device response received                            
                                if (_commandResponseQueue.TryDequeue(out lastRequest))
                                {
                                    HandleCommandResponse(ResponseHeader, lastRequest, response);
                                }
                                else
                                {
                                    if (OnCommandFailed != null)
                                        OnCommandFailed(this, new Command_Interface_CommandArgs((eSTM32Commands)(ResponseHeader.Command & ~CommandIdentifier)));
                                }


                            }

                            else
                            {
                                // A command word without the 0x8000 bit is either a data frame
                                // sent by the device or a refusal.
                                UInt16 FrmNr = 0;
                                UInt16 FrmCnt = 0;

                                switch ((eSTM32Commands)(ResponseHeader.Command & ~CommandIdentifier))
                                {
                                    case eSTM32Commands.CMD_DataFrame:
                                        // This frame answers the confirm sent for the one before,
                                        // so that confirm is retired.
                                        if (_commandResponseQueue.TryPeek(out lastRequest) && lastRequest is CMD_ICMD_ConfirmFrame)
                                            _commandResponseQueue.TryDequeue(out lastRequest);

                                        //send confirm frame
                                        FrmNr = BitConverter.ToUInt16(response.Data, d);
                                        d += 2;
                                        FrmCnt = BitConverter.ToUInt16(response.Data, d);
                                        d += 2;

                                        // Progress is raised before the payload is stored, so the
                                        // handlers run while the frame is not yet in the buffer.
                                        TriggerReceivingEvent(FrmNr + 1, FrmCnt);
                                        // Appends the bytes from offset 12 up to Length. A Length
                                        // below 12 makes the Take count negative, which appends
                                        // nothing.
                                        if (PayloadBuff != null)
                                            PayloadBuff.AddRange(response.Data.Skip(d).Take(ResponseHeader.Length - d));

                                        // The buffer is parsed after the final frame with whatever
                                        // request it is bound to. With FrmCnt 3, that happens
                                        // after frame 2.
                                        if (FrmNr + 1 == FrmCnt)
                                        {
                                            ParsePayloadBuffer();
                                        }

                                        // Every frame is confirmed, the last one included. The
                                        // confirm is a new request and goes out on a later worker
                                        // pass.
                                        CMD_ICMD_ConfirmFrame Response = new CMD_ICMD_ConfirmFrame(eSTM32Commands.CMD_DataFrame, FrmNr, FrmCnt, (ushort)eCommandIdentifier.ACK);
                                        _commandRequestQueue.Enqueue(Response);

                                        lock (_SendControlLock)
                                        {
                                            Monitor.Pulse(_SendControlLock);
                                        }

                                        break;
                                    default:

                                        // A refusal (0x4000) retires the request it refuses. It,
                                        // like any other device-initiated ICMD command, is
                                        // reported as failed.
                                        if ((ResponseHeader.Command & CommandIdentifier) == (UInt16)eCommandIdentifier.NAK)
                                            _commandResponseQueue.TryDequeue(out lastRequest);
                                        // Raised for every device-initiated ICMD command except
                                        // CMD_DataFrame, refusals included.
                                        if (OnCommandFailed != null)
                                            OnCommandFailed(this, new Command_Interface_CommandArgs((eSTM32Commands)(ResponseHeader.Command & ~CommandIdentifier)));

                                        break;
                                }
                            }

                        }
                        else
                        {

                            STM32_Command_Base sr;
                            // A report with an unknown header sends the oldest outstanding request
                            // back to the end of the request queue. Only one request is moved per
                            // such report.
                            if (_commandResponseQueue.Count > 0)
                            {
                                if (_commandResponseQueue.TryDequeue(out sr))
                                {
                                    _commandRequestQueue.Enqueue(sr);

                                    lock (_SendControlLock)
                                    {
                                        Monitor.Pulse(_SendControlLock);

                                    }

                                }
                            }


                        }
                    }
                }
                while (_responseDataQueue.Count > 0);
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Finishes an acknowledged ICMD request. It checks the report with the request's
        /// ValidateResponse, raises OnCommandExecuted, then branches on the masked command.
        /// Single-frame reads are parsed at once. Multi-frame reads append each frame's payload,
        /// parse after the last frame and queue a confirm frame, which prompts the device for the
        /// next frame. A report that fails validation requeues the request.
        /// </summary>
        private void HandleCommandResponse(STM32CommandHeader ReceivedFrameHeader, STM32_Command_Base LastCommand, DataEventArgs ReceivedData)
        {
            // Confirm frames can sit at the head of the response queue ahead of the real request.
            // Entries are taken while they are confirm frames and more remain. The last one taken
            // stands in as the request being answered; with none left, the confirm itself, which
            // the read's next frame answers. The confirm's own echo (0x8CDF) only retires the
            // confirm.
            if (LastCommand is CMD_ICMD_ConfirmFrame && ReceivedFrameHeader.Command == ((UInt16)eCommandIdentifier.ACK | (UInt16)eSTM32Commands.CMD_DataFrame))
                return;
            if(LastCommand.GetType() == typeof(CMD_ICMD_ConfirmFrame))
            {
               //drop ack frames
                STM32_Command_Base  d;
                // Worked case: LastCommand is confirm C1 and the queue holds C2, R. The first
                // TryDequeue takes C2, one entry is left and C2 is a confirm, so the loop runs
                // again. The next TryDequeue takes R and the queue is empty. R becomes
                // LastCommand. When the queue is already empty, d stays null and C1 is kept.
                do
                {
                    Trace.WriteLine("drop ack frames ..");
                }

                while (_commandResponseQueue.TryDequeue(out d) && _commandResponseQueue.Count > 0 && d.GetType() == typeof(CMD_ICMD_ConfirmFrame));

                LastCommand = d ?? LastCommand;
            }

         

            // Validation sees the whole report, header included. A rejected report goes to the
            // retry branch at the end.
            if (LastCommand.ValidateResponse(ReceivedData.Data))
            {

               
                // The delegate is copied to a local, so the null check and the call use the same
                // invocation list.
                Command_Interface_CommandEventHandler commandExecuted = this.OnCommandExecuted;


                Int32 d = 0;
                UInt16 FrmNr = 0;
                UInt16 FrmCount = 0;
               

                // Skips the eight-byte header, so d points at the first byte after it.
                d += 8;


                if (commandExecuted != null)
                    commandExecuted(this, new Command_Interface_CommandArgs((eSTM32Commands)(ReceivedFrameHeader.Command & ~CommandIdentifier)));


                eSTM32Commands command = (eSTM32Commands)(ReceivedFrameHeader.Command & ~CommandIdentifier);
                              
                switch (command)
                {
                    // The settings reply carries four more bytes before its payload. With d at 12,
                    // the 52 bytes up to byte 64 are taken whatever Length says, and they are
                    // parsed at once.
                    case eSTM32Commands.ICMD_GetDeviceSettings:

                        d += 4;
                        // Binding the buffer to LastCommand makes ParsePayloadBuffer choose
                        // Parse_ICMD_Settings_Data. ParsePayloadBuffer resets the binding
                        // afterwards.
                        this.InitPayloadBuffer(LastCommand);
                        PayloadBuff.AddRange(ReceivedData.Data.Skip(d).Take(64 - d));

                        ParsePayloadBuffer();
                       
                        break;

                    // Same layout and handling as the settings reply. The binding routes the data
                    // to Parse_ICMD_Status_Data.
                    case eSTM32Commands.ICMD_GetDeviceState:

                        d += 4;
                        this.InitPayloadBuffer(LastCommand);
                        PayloadBuff.AddRange(ReceivedData.Data.Skip(d).Take(64 - d));

                        ParsePayloadBuffer();

                        break;

                    // This and the following single-step commands raise OnCommandExecuted again
                    // through TriggerCommandExecuted, which waits for every handler.
                    case eSTM32Commands.ICMD_SetDeviceSettings:
                        TriggerCommandExecuted(eSTM32Commands.ICMD_SetDeviceSettings);

                        break;

                    // Sample replies come in numbered frames. The number and count are read at
                    // bytes 8 to 11, and the payload runs from byte 12 up to Length.
                    case eSTM32Commands.ICMD_GetSamples:

                        FrmNr = BitConverter.ToUInt16(ReceivedData.Data, d);
                        d += 2;
                        FrmCount = BitConverter.ToUInt16(ReceivedData.Data, d);
                        d += 2;
                        TriggerReceivingEvent(FrmNr + 1, FrmCount);

                        // Frame 0 rebinds and empties the buffer, so a new sample read discards
                        // anything left from an unfinished one.
                        if (FrmNr == 0)
                        {
                            InitPayloadBuffer(LastCommand);

                        }

                        // Bytes are appended only when Length reaches past the frame header.
                        // Length 40 appends 28 bytes, and Length 12 appends none.
                        if (PayloadBuff != null && ReceivedFrameHeader.Length > d)
                        {
                            PayloadBuff.AddRange(ReceivedData.Data.Skip(d).Take(ReceivedFrameHeader.Length - d));
                        }


                        // Parsed after the final frame. With FrmCount 5, that happens after frame
                        // 4.
                        if (FrmNr + 1 == FrmCount)
                        {
                            ParsePayloadBuffer();
                        }

                        // A confirm is queued for every sample frame, even when the reply has only
                        // one frame.
                        _commandRequestQueue.Enqueue(new CMD_ICMD_ConfirmFrame(eSTM32Commands.CMD_DataFrame, FrmNr, FrmCount, (ushort)eCommandIdentifier.ACK));


                        lock (_SendControlLock)
                        {

                            Monitor.PulseAll(_SendControlLock);

                        }
                        break;



                    // Handled like the sample frames, except that a confirm is queued only for
                    // multi-frame replies.
                    case eSTM32Commands.ICMD_GetLEDConfig:
                        FrmNr = BitConverter.ToUInt16(ReceivedData.Data, d);
                        d += 2;
                        FrmCount = BitConverter.ToUInt16(ReceivedData.Data, d);
                        d += 2;
                        TriggerReceivingEvent(FrmNr + 1, FrmCount);

                        if (FrmNr == 0)
                            InitPayloadBuffer(LastCommand);
                         

                        if (PayloadBuff != null && ReceivedFrameHeader.Length > d)
                        {
                            PayloadBuff.AddRange(ReceivedData.Data.Skip(d).Take(ReceivedFrameHeader.Length - d));
                        }

                        if (FrmNr + 1 == FrmCount)
                        {
                            ParsePayloadBuffer();
                        }

                        // With FrmCount 1, nothing is confirmed. With FrmCount 3, frames 0, 1 and
                        // 2 are each confirmed.
                        if (FrmCount > 1)
                            _commandRequestQueue.Enqueue(new CMD_ICMD_ConfirmFrame(eSTM32Commands.CMD_DataFrame, FrmNr, FrmCount, (ushort)eCommandIdentifier.ACK));


                        lock (_SendControlLock)
                        {

                            Monitor.PulseAll(_SendControlLock);

                        }
                        break;

                    // The LED state reply carries no data this code reads. The buffer is bound
                    // only so ParsePayloadBuffer picks the LED status parser, and that parser
                    // builds the state from the request.
                    case eSTM32Commands.ICMD_GetLEDState:
                        this.InitPayloadBuffer(LastCommand);
                        ParsePayloadBuffer();
                        break;

                    // The set reply is handled like the get reply, and the state reported comes
                    // from the request that set it.
                    case eSTM32Commands.ICMD_SetLEDState:
                        this.InitPayloadBuffer(LastCommand);
                        ParsePayloadBuffer();
                        break;

                    case eSTM32Commands.ICMD_ClearSamples:
                        TriggerCommandExecuted(eSTM32Commands.ICMD_ClearSamples);
                        break;

                    case eSTM32Commands.ICMD_StartSampling:
                        TriggerCommandExecuted(eSTM32Commands.ICMD_StartSampling);
                        break;

                    case eSTM32Commands.ICMD_StopSampling:
                        TriggerCommandExecuted(eSTM32Commands.ICMD_StopSampling);
                        break;

                    case eSTM32Commands.ICMD_StartSamplingSequence:
                        TriggerCommandExecuted(eSTM32Commands.ICMD_StartSamplingSequence);
                        break;

                    case eSTM32Commands.ICMD_StopSamplingSequence:
                        TriggerCommandExecuted(eSTM32Commands.ICMD_StopSamplingSequence);
                        break;

                    case eSTM32Commands.ICMD_StartZeroSequence:
                        TriggerCommandExecuted(eSTM32Commands.ICMD_StartZeroSequence);
                        break;

                    case eSTM32Commands.ICMD_SetCalibration_1:
                        TriggerCommandExecuted(eSTM32Commands.ICMD_SetCalibration_1);
                        break;

                    case eSTM32Commands.ICMD_SetCalibration_2:
                        TriggerCommandExecuted(eSTM32Commands.ICMD_SetCalibration_2);
                        break;

                    case eSTM32Commands.ICMD_FactoryReset:
                        TriggerCommandExecuted(eSTM32Commands.ICMD_FactoryReset);
                        break;


                    // Only the command is acknowledged here. Its LED data frames, queued behind it
                    // by EnqueueRequest, follow on the worker's next passes.
                    case eSTM32Commands.ICMD_SetLEDConfig:

                        lock (_SendControlLock)
                        {

                            Monitor.PulseAll(_SendControlLock);

                        }
                        break;



                    case eSTM32Commands.ICMD_SetDeviceConfig:

                        lock (_SendControlLock)
                        {

                            Monitor.PulseAll(_SendControlLock);
                        }

                        break;

                    // Handled like the LED config frames. It appends without checking Length
                    // against the offset, but a negative Take count appends nothing anyway.
                    case eSTM32Commands.ICMD_GetDeviceConfig:

                        FrmNr = BitConverter.ToUInt16(ReceivedData.Data, d);
                        d += 2;
                        FrmCount = BitConverter.ToUInt16(ReceivedData.Data, d);
                        d += 2;
                        TriggerReceivingEvent(FrmNr + 1, FrmCount);

                        if (FrmNr == 0)
                            InitPayloadBuffer(LastCommand);

                        if (PayloadBuff != null)
                        {
                            PayloadBuff.AddRange(ReceivedData.Data.Skip(d).Take(ReceivedFrameHeader.Length - d));
                        }

                        if (FrmNr + 1 == FrmCount)
                        {
                            ParsePayloadBuffer();
                        }


                        if (FrmCount > 1)
                        {
                            _commandRequestQueue.Enqueue(new CMD_ICMD_ConfirmFrame(eSTM32Commands.CMD_DataFrame, FrmNr, FrmCount, (ushort)eCommandIdentifier.ACK));
                        }


                        lock (_SendControlLock)
                        {

                            Monitor.PulseAll(_SendControlLock);
                        }
                        break;

                    // The device acknowledges one uploaded ICMD data frame. Progress is one-based,
                    // and after the last frame OnCommandExecuted is raised a second time, now with
                    // CMD_DataFrame.
                    case eSTM32Commands.CMD_DataFrame:

                        FrmNr = BitConverter.ToUInt16(ReceivedData.Data, d);
                        d += 2;
                        FrmCount = BitConverter.ToUInt16(ReceivedData.Data, d);
                        d += 2;
                        TriggerSendingEvent(FrmNr + 1, FrmCount);

                        lock (_SendControlLock)
                        {

                            Monitor.PulseAll(_SendControlLock);
                        }

                        // With FrmCount 4, the completion event fires when frame 3 is
                        // acknowledged. The worker then waits for every handler.
                        if(FrmNr + 1 == FrmCount && OnCommandExecuted != null)
                        {
                            List<Task> waitHandels = new List<Task>();

                            Command_Interface_CommandArgs args = new Command_Interface_CommandArgs((eSTM32Commands)(ReceivedFrameHeader.Command & ~CommandIdentifier));
                            foreach (Command_Interface_CommandEventHandler yourEvent in OnCommandExecuted.GetInvocationList().Cast<Command_Interface_CommandEventHandler>())
                            {
                                waitHandels.Add(Task.Factory.StartNew(() =>
                                {
                                    return yourEvent.DynamicInvoke(new Object[] { this, args });
                                }
                                 ));
                            }
                            Task.WaitAll(waitHandels.ToArray());
                        }

                        break;
                }
            }
            else
            {

                // A rejected reply queues the same request again, except for a data frame,
                // which is dropped. Nothing limits how often a request is requeued.
                if (LastCommand.Header.Command != (UInt16)eSTM32Commands.CMD_DataFrame)
                {
                    Trace.WriteLine("Retry ..");
                    this._commandRequestQueue.Enqueue(LastCommand);
                }

                lock (_SendControlLock)
                {
                    Monitor.PulseAll(_SendControlLock);

                }
            }
        }

        #region Bootloader Interface

        /// <summary>
        /// Returns this handler as its bootloader view.
        /// </summary>
        public ITargetInterface_Bootloader Bootloader_Interface
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Writes straight to the device and bypasses both queues and the worker. No reply is
        /// awaited, so nothing enters _commandResponseQueue. isBusy is true only for the duration
        /// of the write.
        /// </summary>
        void ITargetInterface_Bootloader.StartBootLoader(UInt16 PID)
        {
            isBusy = true;

            CMD_Boot_StartBootloader frame = new CMD_Boot_StartBootloader(PID);

            // The write can overlap a frame the worker is sending at the same moment, because this
            // path does not wait for the worker.
            this._USB_Device.Write(frame.GetBytes());

            isBusy = false;

        }

        void ITargetInterface_Bootloader.StartBootLoader()
        {
            isBusy = true;

            // Same direct write as the other overload, but with the fixed PID 0x3200 instead of a
            // caller's value.
            CMD_Boot_StartBootloader frame = new CMD_Boot_StartBootloader(0x3200);

            this._USB_Device.Write(frame.GetBytes());

            isBusy = false;

        }

        /// <summary>
        /// Uses the connected device's own PID. The reply is handled in ParseResponse's BOOT branch
        /// and replaces TargetInfo.
        /// </summary>
        void ITargetInterface_Bootloader.GetTargetInfo()
        {
            CMD_Boot_GetTargetInfoSet infos = new CMD_Boot_GetTargetInfoSet(this._USB_Device.DeviceInfo.PID);
            EnqueueRequest(infos);


        }

        /// <summary>
        /// Same as the other overload, but with a PID the caller supplies.
        /// </summary>
        void ITargetInterface_Bootloader.GetTargetInfo(UInt16 PID)
        {
            CMD_Boot_GetTargetInfoSet infos = new CMD_Boot_GetTargetInfoSet(PID);
            EnqueueRequest(infos);
        }

        #endregion

        /// <summary>
        /// Drops outstanding requests and unparsed reports, but leaves requests still waiting to be
        /// sent. A new transfer then does not match stale replies.
        /// </summary>
        private void ClearInQueues()
        {
            STM32_Command_Base sr;
            while (this._commandResponseQueue.TryDequeue(out sr)) ;


            DataEventArgs dr;
            while (this._responseDataQueue.TryDequeue(out dr)) ;
        }

        /// <summary>
        /// Queues one request and wakes the worker. The request is ignored when it
        /// is null, after Disconnect or Dispose, or while the device is not connected. Errors are
        /// swallowed, so the caller gets no sign that nothing was queued.
        /// </summary>
        private void EnqueueRequest(STM32_Command_Base Command)
        {
            if (Command != null)
            {
                try
                {
                    if (!_exitCommunicationControlThread && this._USB_Device.IsConnected)
                    {
                       
                        // Read before the flag is set, so only the caller that finds the worker
                        // idle clears the queues. Every caller pulses: the flag may have been
                        // read just before a worker going idle cleared it.
                        bool IFree = !this.isBusy;

                        //internal busy state
                        this.isBusy = true;
                    
                        // Cleared before queuing: a worker just started may already send the
                        // request and await its reply.
                        if (IFree) ClearInQueues();

                        this._commandRequestQueue.Enqueue(Command);
                        {
                            lock (this._SendControlLock)
                            {
                                Monitor.Pulse(this._SendControlLock);

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

      

        /// <summary>
        /// Queues the command followed by its data frames in order. Each frame goes out on its own
        /// pass after the previous reply or timeout. A null frame list falls back to the
        /// single-request overload.
        /// </summary>
        private void EnqueueRequest(STM32_Command_Base Command, List<CMD_ICMD_DataFrame> DataFrames)
        {

            if (Command != null && DataFrames != null)
            {
                try
                {
                    if (!_exitCommunicationControlThread && this._USB_Device.IsConnected)
                    {   
                        bool IFree = !this.isBusy;

                        //internal busy state
                        this.isBusy = true;

                        if (IFree) ClearInQueues();
                        this._commandRequestQueue.Enqueue(Command);

                        // The frames are queued in list order, which is the order the device
                        // receives them.
                        foreach (CMD_ICMD_DataFrame fr in DataFrames)
                        {
                            this._commandRequestQueue.Enqueue(fr);
                        }
                       
                        {

                            lock (this._SendControlLock)
                            {
                                Monitor.Pulse(this._SendControlLock);

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    

                }
            }
            else if (Command != null && DataFrames == null)
            {
                EnqueueRequest(Command);
            }
        }

        /// <summary>
        /// CONF upload: the SetParameter command is queued first, then its frames. Unlike the ICMD
        /// overload, a null frame list queues nothing, not even the command.
        /// </summary>
        private void EnqueueRequest(STM32_Command_Base Command, List<CMD_Config_DataFrame> DataFrames)
        {

           
            if (Command != null && DataFrames != null)
            {
                try
                {
                    if (!_exitCommunicationControlThread && this._USB_Device.IsConnected)
                    {
                      
                        bool IFree = !this.isBusy;

                        //internal busy state
                        this.isBusy = true;

                        if (IFree) ClearInQueues();
                        this._commandRequestQueue.Enqueue(Command);
                        foreach (CMD_Config_DataFrame fr in DataFrames)
                        {
                            this._commandRequestQueue.Enqueue(fr);
                        }
                       
                        {
                            lock (this._SendControlLock)
                            {
                                Monitor.Pulse(this._SendControlLock);

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                                     

                }
            }
        }

        /// <summary>
        /// Disconnect the target device and stop the communication.
        /// </summary>
        public void Disconnect()
        {
            // Only OnDataReceived is detached. OnDataSend and OnConnectionLost stay attached, and
            // the device itself is not disconnected.
            if (this._USB_Device != null)
                this._USB_Device.OnDataReceived -= USB_Target_OnDataReceived;

            // Set before the abort, so EnqueueRequest refuses new requests from this point on.
            this._exitCommunicationControlThread = true;

            if (_CommunicationControlThread != null)
                _CommunicationControlThread.Abort();

          
        }


        /// <summary>
        /// Polls whether the device still offers its command interface. If it does not and the
        /// device still counts as connected, the device is disconnected and OnConnectionLost is
        /// raised synchronously. After Dispose, _USB_Device is null and nothing is done.
        /// </summary>
        public void CheckConnectionStatus()
        {
            if (this._USB_Device != null)
            {
                if (!Welvonix_USB_Device.isInterfaceAvailable(this._USB_Device.DeviceInfo, eWELVONIX_USB_Device_TargetInterface.IF_Command))
                {
                    if (this.IsConnected)
                    {
                        _USB_Device.Disconnect();
                        TriggerConnectionLost();
                    }
                }
            }
        }


        /// <summary>
        /// Chooses the frame class each command method builds and the parameter class each parser
        /// creates. The parsers read it when a reply arrives, so it should stay unchanged while
        /// replies are outstanding.
        /// </summary>
        public eCommandInterfaceType Command_InterfaceType
        {
            get
            {
                return this.targetCommandInterfaceType;
            }

            set
            {
                lock (CommandInterfaceTypeLock)
                {
                    this.targetCommandInterfaceType = value;
                }
            }
        }

        public ITargetInterface_Command Command_Interface
        {
            get { return this; }
        }

        /// <summary>
        /// An interface type without a case leaves Frame null, and EnqueueRequest ignores null, so
        /// the call does nothing.
        /// </summary>
        void ITargetInterface_Command.GetStatus()
        {
            STM32_Command_Base Frame = null;

            try
            {

                switch (this.Command_InterfaceType)
                {
                    case eCommandInterfaceType.C7083_Wolf:
                    case eCommandInterfaceType.C7507_Wolf:
                        Frame = new CMD_ICMD_GetDeviceState();
                        break;
                    case eCommandInterfaceType.C7374_JALVOTRO:
                        Frame = new CMD_ICMD_GetDeviceState();
                        break;
                    case eCommandInterfaceType.C7483_Alvira:
                        // The Alvira request object is kept as the payload's request, and
                        // Parse_ICMD_Status_Data reads its DeviceCalibrationState when it builds
                        // the state.
                        Frame = new Command_Interface.CMD_C7483_GetDeviceState();
                        break;
                    case eCommandInterfaceType.WELVONIX_OptSwitch:
                        Frame = new CMD_ICMD_GetDeviceState();
                        break;

                }


                EnqueueRequest(Frame);
            }
            catch (Exception e)
            {
            }

        }

        /// <summary>
        /// The settings reply is parsed by HandleCommandResponse's ICMD_GetDeviceSettings branch or
        /// by the matching Wolf command's branch, and it ends in OnSettingsChanged.
        /// </summary>
        void ITargetInterface_Command.GetSettings()
        {

            STM32_Command_Base Frame = null;

            try
            {

                switch (this.Command_InterfaceType)
                {
                    case eCommandInterfaceType.C7083_Wolf:
                    case eCommandInterfaceType.C7507_Wolf:
                        Frame = new Command_Interface.CMD_C7083_GetDeviceSettings();
                        break;
                    case eCommandInterfaceType.C7374_JALVOTRO:
                        Frame = new Command_Interface.CMD_C7374_GetDeviceSettings();
                        break;
                    case eCommandInterfaceType.WELVONIX_Touchpad:
                        Frame = new CMD_ICMD_GetDeviceSettings();
                        break;
                }

                EnqueueRequest(Frame);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// The config reply arrives in numbered frames, is reassembled, and is parsed by
        /// Parse_ICMD_Config_Data after the last frame.
        /// </summary>
        void ITargetInterface_Command.GetConfig()
        {
            STM32_Command_Base Frame = null;

            try
            {

                switch (this.Command_InterfaceType)
                {
                    case eCommandInterfaceType.C7083_Wolf:
                    case eCommandInterfaceType.C7507_Wolf:
                        Frame = new Command_Interface.CMD_C7083_GetDeviceConfig();
                        break;

                    case eCommandInterfaceType.WELVONIX_OptSwitch:
                        Frame = new CMD_ICMD_GetDeviceConfig();
                        break;
                }

           
                EnqueueRequest(Frame);
            }
            catch (Exception e)
            {
            }

        }

        /// <summary>
        /// The cast throws InvalidCastException when Settings is of another class. The catch
        /// swallows it and nothing is sent.
        /// </summary>
        void ITargetInterface_Command.SetSettings(STM32_Parameter_Base Settings)
        {

            STM32_Command_Base Frame = null;



            try
            {

                switch (this.Command_InterfaceType)
                {
                   
                    case eCommandInterfaceType.C7507_Wolf:
                        // C7507 reuses the C7083 set command, passing C7507 settings to it.
                        Frame = new Command_Interface.CMD_C7083_SetDeviceSettings((Command_Interface.C7507_DeviceSettings)Settings);
                        break;
                    case eCommandInterfaceType.C7083_Wolf:
                        Frame = new Command_Interface.CMD_C7083_SetDeviceSettings((Command_Interface.C7083_DeviceSettings)Settings);
                        break;
                    case eCommandInterfaceType.WELVONIX_Touchpad:
                        Frame = new CMD_ICMD_SetDeviceSettings((Command_Interface.WELVONIX_Touchpad_GetAzoteq_DeviceParameter)Settings);
                        break;
                  
                }

                EnqueueRequest(Frame);
            }
            catch (Exception e)
            {
            }

        }

        /// <summary>
        /// The Wolf types split the config bytes into data frames sent after the command. OptSwitch
        /// carries the config inside the command and leaves the frame list null.
        /// </summary>
        void ITargetInterface_Command.SetConfig(STM32_Parameter_Base Config)
        {
            STM32_Command_Base Frame = null;
            List<CMD_ICMD_DataFrame> UploadDataFrames = null;

            try
            {

           
                switch (this.Command_InterfaceType)
                {
                    case eCommandInterfaceType.C7083_Wolf:
                    case eCommandInterfaceType.C7507_Wolf:
                        Frame = new Command_Interface.CMD_C7083_SetDeviceConfig();
                        UploadDataFrames = CMD_ICMD_DataFrame.GenerateDataFrames(Config.GetBytes());
                        break;

                    case eCommandInterfaceType.WELVONIX_OptSwitch:
                        // A Config that is not the OptSwitch V2 config throws
                        // InvalidCastException, which is swallowed, and nothing is sent.
                        Frame = new Command_Interface.CMD_OptSwitch_SetDeviceConfig((Command_Interface.WELVONIX_OptSwitch_DeviceConfig_V2)Config);
                     
                        break;
                }
                // A null UploadDataFrames routes to the single-request overload. A null Frame
                // queues nothing at all.
                EnqueueRequest(Frame, UploadDataFrames);
            }
            catch (Exception e)
            {
            }

        }

        /// <summary>
        /// Sample replies come back as numbered frames that HandleCommandResponse confirms one by
        /// one before parsing.
        /// </summary>
        void ITargetInterface_Command.GetSamples()
        {
            STM32_Command_Base Frame = null;

            try
            {
                switch (this.Command_InterfaceType)
                {
                    case eCommandInterfaceType.C7083_Wolf:
                    case eCommandInterfaceType.C7507_Wolf:
                        Frame = new Command_Interface.CMD_C7083_GetSamples();
                        break;

                    case eCommandInterfaceType.WELVONIX_Touchpad:
                        Frame = new CMD_ICMD_GetSamples();
                        break;
                }


                EnqueueRequest(Frame);
            }
            catch (Exception e)
            {
            }

        }

        /// <summary>
        /// Only the Wolf types have a clear command. For any other type nothing is sent.
        /// </summary>
        void ITargetInterface_Command.ClearSamples()
        {

            STM32_Command_Base Frame = null;

            try
            {
                switch (this.Command_InterfaceType)
                {
                    case eCommandInterfaceType.C7083_Wolf:
                    case eCommandInterfaceType.C7507_Wolf:
                        Frame = new Command_Interface.CMD_C7083_ClearSamples();
                        break;

                }

                EnqueueRequest(Frame);
            }
            catch (Exception e)
            {
            }

        }

        /// <summary>
        /// Supported for Wolf and Touchpad. Other types leave Frame null, so nothing is queued.
        /// </summary>
        void ITargetInterface_Command.StartSampling()
        {
            STM32_Command_Base Frame = null;

            try
            {
                switch (this.Command_InterfaceType)
                {
                    case eCommandInterfaceType.C7083_Wolf:
                    case eCommandInterfaceType.C7507_Wolf:
                        Frame = new Command_Interface.CMD_C7083_StartSampling();
                        break;

                    case eCommandInterfaceType.WELVONIX_Touchpad:
                        Frame = new CMD_ICMD_StartSampling();
                        break;
                }

                EnqueueRequest(Frame);
            }
            catch (Exception e)
            {
            }

        }

        /// <summary>
        /// Same coverage as StartSampling.
        /// </summary>
        void ITargetInterface_Command.StopSampling()
        {

            STM32_Command_Base Frame = null;

            try
            {
                switch (this.Command_InterfaceType)
                {
                    case eCommandInterfaceType.C7083_Wolf:
                    case eCommandInterfaceType.C7507_Wolf:
                        Frame = new Command_Interface.CMD_C7083_StopSampling();
                        break;
                    case eCommandInterfaceType.WELVONIX_Touchpad:
                        Frame = new CMD_ICMD_StopSampling();
                        break;
                }

                EnqueueRequest(Frame);
            }
            catch (Exception e)
            {
            }

        }

        /// <summary>
        /// Wolf types only.
        /// </summary>
        void ITargetInterface_Command.StartSamplingSequence()
        {

            STM32_Command_Base Frame = null;

            try
            {
                switch (this.Command_InterfaceType)
                {
                    case eCommandInterfaceType.C7083_Wolf:
                    case eCommandInterfaceType.C7507_Wolf:
                        Frame = new Command_Interface.CMD_C7083_StartSamplingSequence();
                        break;

                }

                EnqueueRequest(Frame);
            }
            catch (Exception e)
            {
            }

        }

        void ITargetInterface_Command.StopSamplingSequence()
        {

            STM32_Command_Base Frame = null;

            try
            {
                switch (this.Command_InterfaceType)
                {
                    case eCommandInterfaceType.C7083_Wolf:
                    case eCommandInterfaceType.C7507_Wolf:
                        Frame = new Command_Interface.CMD_C7083_StopSamplingSequence();
                        break;

                }

                EnqueueRequest(Frame);
            }
            catch (Exception e)
            {
            }

        }

        /// <summary>
        /// Wolf types only. The acknowledgement raises OnCommandExecuted with
        /// ICMD_StartZeroSequence.
        /// </summary>
        void ITargetInterface_Command.StartZeroSequence()
        {

            STM32_Command_Base Frame = null;

            try
            {
               switch(this.Command_InterfaceType)
               {
                   case eCommandInterfaceType.C7083_Wolf:
                   case eCommandInterfaceType.C7507_Wolf:
                        Frame = new Command_Interface.CMD_C7083_StartZeroSequence();
                       break;

               }

                EnqueueRequest(Frame);
            }
            catch (Exception e)
            {
            }

        }

        /// <summary>
        /// This overload serves JALVOTRO and OptSwitch. The Decoder uses the overload that takes an
        /// index.
        /// </summary>
        void ITargetInterface_Command.GetLEDConfig()
        {

            STM32_Command_Base Frame = null;

            try
            {
                switch (this.Command_InterfaceType)
                {
                    case eCommandInterfaceType.C7374_JALVOTRO:
                        Frame = new Command_Interface.CMD_C7374_GetLEDConfig();
                        break;

                    case eCommandInterfaceType.WELVONIX_OptSwitch:
                        Frame = new CMD_OptSwitch_GetLEDConfig();
                        break;
                }

                EnqueueRequest(Frame);
            }
            catch (Exception e)
            {
            }

        }

        /// <summary>
        /// The index travels in the request, and Parse_ICMD_LED_Config_Data reads it back from
        /// there to build the parameter.
        /// </summary>
        void ITargetInterface_Command.GetLEDConfig(UInt16 ConfigurationIndex)
        {
            STM32_Command_Base Frame = null;

            try
            {
                switch (this.Command_InterfaceType)
                {
                    case eCommandInterfaceType.WELVONIX_Decoder:
                        Frame = new CMD_ICMD_GetLEDConfig(ConfigurationIndex);
                        break;
                }

                EnqueueRequest(Frame);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// JALVOTRO and Decoder send the LED bytes as data frames after the command; Alvira and
        /// OptSwitch carry them inside the command. For Decoder, a parameter of any other type
        /// leaves Frame null, so nothing is sent.
        /// </summary>
        void ITargetInterface_Command.SetLEDConfig(STM32_Parameter_Base LEDConfig)
        {

            STM32_Command_Base Frame = null;
            List<CMD_ICMD_DataFrame> UploadDataFrames = null;
            try
            {
                switch (this.Command_InterfaceType)
                {

                    case eCommandInterfaceType.C7374_JALVOTRO:
                        Frame = new Command_Interface.CMD_C7374_SetLEDConfig();
                        UploadDataFrames = CMD_ICMD_DataFrame.GenerateDataFrames(LEDConfig.GetBytes());
                        break;

                    case eCommandInterfaceType.WELVONIX_Decoder:
                        Command_Interface.WELVONIX_Decoder_LED_Parameter ldconfig = LEDConfig as Command_Interface.WELVONIX_Decoder_LED_Parameter;
                        if (ldconfig != null)
                        {
                            Frame = new CMD_ICMD_SetLEDConfig(ldconfig.ConfigurationIndex);
                            UploadDataFrames = CMD_ICMD_DataFrame.GenerateDataFrames(LEDConfig.GetBytes());
                        }
                        break;

                    case eCommandInterfaceType.C7483_Alvira:
                        Frame = new Command_Interface.CMD_C7483_SetLEDConfig(LEDConfig.GetBytes());
                        break;

                    case eCommandInterfaceType.WELVONIX_OptSwitch:
                        Frame = new Command_Interface.CMD_OptSwitch_SetLEDConfig(LEDConfig.GetBytes());
                        break;
                }

                EnqueueRequest(Frame, UploadDataFrames);
            }
            catch (Exception e)
            {
            }

        }

        /// <summary>
        /// Decoder only. The reply's state comes from the request object, not from report data.
        /// </summary>
        void ITargetInterface_Command.GetLEDState()
        {
            STM32_Command_Base Frame = null;

            try
            {
                switch (this.Command_InterfaceType)
                {

                    case eCommandInterfaceType.WELVONIX_Decoder:
                        Frame = new CMD_ICMD_GetLEDState();
                        break;
                }


                EnqueueRequest(Frame);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Decoder only. The new state is kept in the request and reported back through
        /// OnSettingsChanged once the device acknowledges it.
        /// </summary>
        void ITargetInterface_Command.SetLEDState(UInt16 NewLEDState)
        {

            STM32_Command_Base Frame = null;

            try
            {
                switch (this.Command_InterfaceType)
                {

                    case eCommandInterfaceType.WELVONIX_Decoder:
                        Frame = new CMD_ICMD_SetLEDState(NewLEDState);
                        break;
                }


                EnqueueRequest(Frame);
            }
            catch (Exception e)
            {
            }

        }

    

        /// <summary>
        /// C7483
        /// Ist die Mittelstellung korrekt eingestellt wird mit diesem Kommando über den ICMD Interface die Kalibrierung der Erfassung der Mittenlage eingestellt
        /// </summary>
        void ITargetInterface_Command.SetCalibration_1()
        {
         

            STM32_Command_Base  frame = null;

            try
            {


                // Supported only for Alvira and OptSwitch. Other types queue nothing.
                switch (this.Command_InterfaceType)
                {
                    case eCommandInterfaceType.C7483_Alvira:
                        frame = new Command_Interface.CMD_C7483_SetCalibration1();

                        break;
                    case eCommandInterfaceType.WELVONIX_OptSwitch:
                        frame = new Command_Interface.CMD_OptSwitch_SetCalibration1();
                      
                        break;
                }

                EnqueueRequest(frame);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// C7483
        /// Wird kurz nach SetCalibration_1 die Einlernung der oberen und unteren Endanschlagmarken ausgeführt werden.
        /// </summary>
        void ITargetInterface_Command.SetCalibration_2()
        {


            STM32_Command_Base frame = null;

            try
            {


                // Same coverage as SetCalibration_1.
                switch (this.Command_InterfaceType)
                {
                    case eCommandInterfaceType.C7483_Alvira:
                        frame = new Command_Interface.CMD_C7483_SetCalibration2();

                        break;
                    case eCommandInterfaceType.WELVONIX_OptSwitch:
                        frame = new Command_Interface.CMD_OptSwitch_SetCalibration2();

                        break;
                }

                EnqueueRequest(frame);
            }
            catch (Exception e)
            {
            }
        }

        void ITargetInterface_Command.FactoryReset()
        {


            STM32_Command_Base frame = null;

            try
            {


                // Only OptSwitch has a reset command here.
                switch (this.Command_InterfaceType)
                {
                    case eCommandInterfaceType.WELVONIX_OptSwitch:
                        frame = new Command_Interface.CMD_OptSwitch_ResetDeviceConfig();

                        break;

                }

                EnqueueRequest(frame);
            }
            catch (Exception e)
            {
            }
        }
     
        #region ITargetInterface_Configuration

        /// <summary>
        /// Returns this handler as its config view.
        /// </summary>
        public ITargetInterface_Config Configuration_Interface
        {
            get { return this; }

        }

        /// <summary>
        /// A CONF read. Its frames are collected in _Payload, and the result lands in DeviceConfig
        /// before OnTargetConfigReceiveDone is raised.
        /// </summary>
        void ITargetInterface_Config.GetDeviceSettings()
        {
            CMD_Config_GetParameter frame = new CMD_Config_GetParameter(eConfigTarget.DeviceSettings);
            EnqueueRequest(frame);
        }

        /// <summary>
        /// Same read flow, with the result parsed into Keymap.
        /// </summary>
        void ITargetInterface_Config.GetKeyMap()
        {
            CMD_Config_GetParameter frame = new CMD_Config_GetParameter(eConfigTarget.Keymap);
            EnqueueRequest(frame);
        }

        /// <summary>
        /// Same read flow, with the result parsed into Sounds.
        /// </summary>
        void ITargetInterface_Config.GetSounds()
        {
            CMD_Config_GetParameter frame = new CMD_Config_GetParameter(eConfigTarget.Sound);
            EnqueueRequest(frame);
        }

        /// <summary>
        /// Serializes the current Keymap into CONF data frames sent after the SetParameter command.
        /// There is no try block, so a null Keymap throws to the caller.
        /// </summary>
        void ITargetInterface_Config.SetKeyMap()
        {
            CMD_Config_SetParameter targetRequest = new CMD_Config_SetParameter(eConfigTarget.Keymap);
            // Each frame is acknowledged by the device, and the acknowledgement of the last one
            // raises OnTargetConfigTransmitDone.
            List<CMD_Config_DataFrame> dataframes = CMD_Config_DataFrame.GenerateDataFrames(Keymap.GetKeyMapBytes().ToArray());

            EnqueueRequest(targetRequest, dataframes) ;
        }

        /// <summary>
        /// Same upload flow for Sounds, which must be set beforehand.
        /// </summary>
        void ITargetInterface_Config.SetSounds()
        {
            CMD_Config_SetParameter targetRequest = new CMD_Config_SetParameter(eConfigTarget.Sound);
            List<CMD_Config_DataFrame> dataframes = CMD_Config_DataFrame.GenerateDataFrames(Sounds.GetKeySoundMappingBytes().ToArray());

            EnqueueRequest(targetRequest, dataframes);
        }


        /// <summary>
        /// Dispatches the reassembled ICMD payload to the parser chosen by the bound command,
        /// raises OnCommandExecuted with that command, and then resets the binding. An unbound or
        /// unknown command only resets it.
        /// </summary>
        void ParsePayloadBuffer()
        {
            Trace.WriteLine("ParsePayloadBuffer");
            switch (PayloadBufferCommand)
            {

                
                case eSTM32Commands.ICMD_GetDeviceConfig:
                    Parse_ICMD_Config_Data(PayloadBufferCommandObject, PayloadBuff.ToArray());
                    break;

                case eSTM32Commands.ICMD_GetSamples:
                    Parse_ICMD_Samples_Data(PayloadBufferCommandObject, PayloadBuff.ToArray());

                    break;

                case eSTM32Commands.ICMD_GetLEDConfig:
                    Parse_ICMD_LED_Config_Data(PayloadBufferCommandObject, PayloadBuff.ToArray());
                    break;

                case eSTM32Commands.ICMD_GetLEDState:
                case eSTM32Commands.ICMD_SetLEDState:
                    // The LED status parser gets null data, so the state comes only from the
                    // request object.
                    Parse_ICMD_LED_Status_Data(PayloadBufferCommandObject, null);
                    break;

                case eSTM32Commands.ICMD_GetDeviceSettings:
                    Parse_ICMD_Settings_Data(PayloadBufferCommandObject, PayloadBuff.ToArray());
                    break;
          
                case eSTM32Commands.ICMD_GetDeviceState:
                    Parse_ICMD_Status_Data(PayloadBufferCommandObject, PayloadBuff.ToArray());
                    break;

                default:
                    Trace.WriteLine("Unknown CMD");
                    this.InitPayloadBuffer(null);
                    return;
            }

            // Still reads the bound command, because none of the parsers resets the binding.
            TriggerCommandExecuted(this.PayloadBufferCommand);

            this.InitPayloadBuffer(null);

        }

      

        /// <summary>
        /// Builds the settings class for the current interface type, fills it from the payload and
        /// raises OnSettingsChanged. Types without a case raise nothing, and an exception from
        /// Parse is swallowed.
        /// </summary>
        void Parse_ICMD_Settings_Data(STM32_Command_Base Command, Byte[] PayloadData)
        {
            STM32_Parameter_Base parameter = null;

            try
            {


                switch (this.Command_InterfaceType)
                {

                    case eCommandInterfaceType.C7507_Wolf:
                        parameter = new Command_Interface.C7507_DeviceSettings();

                        break;
                    case eCommandInterfaceType.C7083_Wolf:
                        parameter = new Command_Interface.C7083_DeviceSettings();
                        break;
                    case eCommandInterfaceType.WELVONIX_Touchpad:
         
                        parameter = new Command_Interface.WELVONIX_Touchpad_GetAzoteq_DeviceParameter();
                        break;

                }

                if (parameter != null)
                {
                    parameter.Parse(PayloadData);
                    TriggerSettingsChanged(new Command_Interface_ParameterArgs(parameter));
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Builds the state class for the current interface type. JALVOTRO and types without a case
        /// leave parameter null, so no event is raised.
        /// </summary>
        void Parse_ICMD_Status_Data(STM32_Command_Base Command, Byte[] PayloadData)
        {

            STM32_Parameter_Base parameter = null;

            try
            {

                switch (this.Command_InterfaceType)
                {
                  

                    case eCommandInterfaceType.C7083_Wolf:
                    case eCommandInterfaceType.C7507_Wolf:
                        parameter = new Command_Interface.C7083_DeviceState();
                        break;
                    case eCommandInterfaceType.C7483_Alvira:

                        // The Alvira state is built with the calibration state kept in the
                        // request that asked for it.
                        if (Command as Command_Interface.CMD_C7483_GetDeviceState != null)
                        {
                            Command_Interface.CMD_C7483_GetDeviceState con = Command as Command_Interface.CMD_C7483_GetDeviceState;

                            parameter = new Command_Interface.C7483_DeviceState(con.DeviceCalibrationState);
                        }
                        break;
                    case eCommandInterfaceType.WELVONIX_OptSwitch:

                        parameter = new Command_Interface.WELVONIX_OptSwitch_DeviceState();

                        break;
                    // JALVOTRO has no state class here, so its status reply raises no settings
                    // event.
                    case eCommandInterfaceType.C7374_JALVOTRO:

                        break;


                }


                if (parameter != null)
                {
                    parameter.Parse(PayloadData);
                    TriggerSettingsChanged(new Command_Interface_ParameterArgs(parameter));
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Parses sample data for the Wolf types and Touchpad. Other types produce no event.
        /// </summary>
        void Parse_ICMD_Samples_Data(STM32_Command_Base Command, Byte[] PayloadData)
        {

            STM32_Parameter_Base parameter = null;

            try
            {


                switch (this.Command_InterfaceType)
                {
                    case eCommandInterfaceType.C7083_Wolf:
                    case eCommandInterfaceType.C7507_Wolf:
                        parameter = new Command_Interface.C7083_Samples();

                        break;

                    case eCommandInterfaceType.WELVONIX_Touchpad:

                        parameter = new Command_Interface.WELVONIX_Touchpad_Samples();

                        break;
                }

                if (parameter != null)
                {
                    parameter.Parse(PayloadData);
                    TriggerSettingsChanged(new Command_Interface_ParameterArgs(parameter));
                }
            }
            catch (Exception e)
            {
            }

        }

        /// <summary>
        /// Picks the config class by interface type, and for C7507 also by the interface's version
        /// number.
        /// </summary>
        void Parse_ICMD_Config_Data(STM32_Command_Base Command, Byte[] PayloadData)
        {
            STM32_Parameter_Base parameter = null;

            try
            {


                switch (this.Command_InterfaceType)
                {
                    case eCommandInterfaceType.C7507_Wolf:
                        // Version 0x0102 selects the _V102 layout. Any other version uses the
                        // plain C7507 layout.
                        if (InterfaceInfo.versionNumber == 0x0102)
                        {
                            parameter = new Command_Interface.C7507_DeviceConfig_V102();
                        }
                        else
                        {
                            parameter = new Command_Interface.C7507_DeviceConfig();
                        }
                        break;
                    case eCommandInterfaceType.C7083_Wolf:
                        parameter = new Command_Interface.C7083_DeviceConfig();
                        break;
                    case eCommandInterfaceType.WELVONIX_OptSwitch:
                        parameter = new Command_Interface.WELVONIX_OptSwitch_DeviceConfig_V2();
                        break;
                }

                if (parameter != null)
                {
                    parameter.Parse(PayloadData);
                    TriggerSettingsChanged(new Command_Interface_ParameterArgs(parameter));
                }
            }
            catch (Exception e)
            {
            }

        }

        /// <summary>
        /// Unlike the other parsers, this one raises OnSettingsChanged directly on the worker
        /// thread and waits for the handlers inline.
        /// </summary>
        void Parse_ICMD_LED_Config_Data(STM32_Command_Base Command, Byte[] PayloadData)
        {

            STM32_Parameter_Base parameter = null;

            try
            {
                switch (this.Command_InterfaceType)
                {
                    case eCommandInterfaceType.C7374_JALVOTRO:
                        parameter = new Command_Interface.C7374_LED_Config();
                        break;

                    case eCommandInterfaceType.WELVONIX_Decoder:

                        // The Decoder parameter takes its configuration index from the request.
                        // Without a matching request, the parameterless constructor is used.
                        CMD_ICMD_GetLEDConfig confCommand = Command as CMD_ICMD_GetLEDConfig;

                        if (confCommand != null)
                        {
                            parameter = new Command_Interface.WELVONIX_Decoder_LED_Parameter(confCommand.ConfigurationIndex);
                        }
                        else
                        {
                            parameter = new Command_Interface.WELVONIX_Decoder_LED_Parameter();
                        }

                        break;
                    case eCommandInterfaceType.WELVONIX_OptSwitch:
                        parameter = new Command_Interface.WELVONIX_OptSwitch_LED_Config();
                        break;


                }

                if (parameter != null)
                {
                    parameter.Parse(PayloadData);
                    // A local copy of the delegate keeps the null check and the call on the same
                    // invocation list.
                    Command_Interface_ParameterEventHandler OnSettingsChanged = this.OnSettingsChanged;

                    if (OnSettingsChanged != null)
                        OnSettingsChanged(this, new Command_Interface_ParameterArgs(parameter));
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// For the Decoder, builds the LED status from the request's LEDStatus and falls back to
        /// eLEDTargets.Unknown when the request is neither a get nor a set.
        /// </summary>
        void Parse_ICMD_LED_Status_Data(STM32_Command_Base Command, Byte[] PayloadData)
        {

            STM32_Parameter_Base parameter = null;

            try
            {


                switch (this.Command_InterfaceType)
                {

                    case eCommandInterfaceType.WELVONIX_Decoder:

                        // At most one of these casts succeeds, because the request is of one class
                        // or neither.
                        CMD_ICMD_GetLEDState getCommand = Command as CMD_ICMD_GetLEDState;
                        CMD_ICMD_SetLEDState setCommand = Command as CMD_ICMD_SetLEDState;

                        if (getCommand != null)
                            parameter = new Command_Interface.WELVONIX_Decoder_LED_Status(getCommand.LEDStatus);
                        else if (setCommand != null)
                            parameter = new Command_Interface.WELVONIX_Decoder_LED_Status(setCommand.LEDStatus);
                        else
                            parameter = new Command_Interface.WELVONIX_Decoder_LED_Status(CMD.Command_Interface.eLEDTargets.Unknown);

                        break;


                }

                if (parameter != null)
                {
                    parameter.Parse(PayloadData);
                    Command_Interface_ParameterEventHandler OnSettingsChanged = this.OnSettingsChanged;

                    if (OnSettingsChanged != null)
                        OnSettingsChanged(this, new Command_Interface_ParameterArgs(parameter));
                }
            }
            catch (Exception e)
            {
            }

        }

        /// <summary>
        /// Starts each handler on its own task through DynamicInvoke and blocks until all have
        /// finished. A handler exception is not caught here, so WaitAll throws an
        /// AggregateException to the caller.
        /// </summary>
        void TriggerCommandExecuted(eSTM32Commands Command)
        {

            if (OnCommandExecuted != null)
            {


                List<Task> waitHandels = new List<Task>();

                Command_Interface_CommandArgs args = new Command_Interface_CommandArgs(Command);
                foreach (Command_Interface_CommandEventHandler yourEvent in OnCommandExecuted.GetInvocationList().Cast<Command_Interface_CommandEventHandler>())
                {
                    waitHandels.Add(Task.Factory.StartNew(() =>
                    {
                        return yourEvent.DynamicInvoke(new Object[] { this, args });
                    }
                     ));
                }
                // Called on the worker, this keeps any new request from being sent until every
                // handler has returned.
                Task.WaitAll(waitHandels.ToArray());
            }
        }

        /// <summary>
        /// Same fan-out as TriggerCommandExecuted. The raising thread waits for every handler, and
        /// a handler exception reaches it from WaitAll.
        /// </summary>
        void TriggerConnectionLost()
        {


            if (OnConnectionLost != null)
            {


                List<Task> waitHandels = new List<Task>();


                foreach (OnWelvonixDecoder32CommunicationHandler_ConnectionLost yourEvent in OnConnectionLost.GetInvocationList().Cast<OnWelvonixDecoder32CommunicationHandler_ConnectionLost>())
                {
                    waitHandels.Add(Task.Factory.StartNew(() =>
                    {
                        return yourEvent.DynamicInvoke(new Object[] { this });
                    }
                     ));
                }
                Task.WaitAll(waitHandels.ToArray());
            }
        }

        /// <summary>
        /// Each handler gets its own task, and the worker waits for all of them. Handler exceptions
        /// are caught inside the task, so they never reach the parsing code.
        /// </summary>
        void TriggerReceivingEvent(int FrameNumber, int FrameCount)
        {

            if (OnTargetReceiving != null)
            {


                List<Task> waitHandels = new List<Task>();


                foreach (OnWelvonixDecoder32CommunicationHandler_TargetConfigReceivingEventHandler yourEvent in OnTargetReceiving.GetInvocationList().Cast<OnWelvonixDecoder32CommunicationHandler_TargetConfigReceivingEventHandler>())
                {
                    // Copies taken per handler, so each task's closure has its own values.
                    Int32 frmNr = FrameNumber;
                    Int32 frmCnt = FrameCount;

                    if (yourEvent != null)
                        waitHandels.Add(Task.Factory.StartNew(
                             () =>
                             {
                                 try
                                 {
                                     yourEvent.DynamicInvoke(new Object[] { this, frmNr, frmCnt });
                                 }
                                 catch (Exception e)
                                 {

                                 }
                             }

                     ));
                }
                Task.WaitAll(waitHandels.ToArray());
            }
        }

        /// <summary>
        /// Same pattern as TriggerReceivingEvent, for upload progress.
        /// </summary>
        void TriggerSendingEvent(int FrameNumber, int FrameCount)
        {

            if (OnTargetTransmitting != null)
            {


                List<Task> waitHandels = new List<Task>();


                foreach (OnWelvonixDecoder32CommunicationHandler_TargetConfigTransmittingEventHandler yourEvent in OnTargetTransmitting.GetInvocationList().Cast<OnWelvonixDecoder32CommunicationHandler_TargetConfigTransmittingEventHandler>())
                {
                    Int32 frmNr = FrameNumber;
                    Int32 frmCnt = FrameCount;

                    if (yourEvent != null)
                        waitHandels.Add(Task.Factory.StartNew(
                             () =>
                             {
                                 try
                                 {
                                     yourEvent.DynamicInvoke(new Object[] { this, frmNr, frmCnt });
                                 }
                                 catch (Exception e)
                                 {

                                 }
                             }

                     ));
                }
                Task.WaitAll(waitHandels.ToArray());
            }
        }

        /// <summary>
        /// Starts each handler on its own task and does not wait for them, so a handler can still
        /// be running while the worker parses later reports.
        /// </summary>
        void TriggerSettingsChanged(Command_Interface_ParameterArgs args)
        {

            if (OnSettingsChanged != null)
            {


                List<Task> waitHandels = new List<Task>();


                foreach (Command_Interface_ParameterEventHandler yourEvent in OnSettingsChanged.GetInvocationList().Cast<Command_Interface_ParameterEventHandler>())
                {
                  

                    if (yourEvent != null)
                        waitHandels.Add(Task.Factory.StartNew(
                             () =>
                             {
                                 try
                                 {
                                     yourEvent.DynamicInvoke(new Object[] { this, args });
                                 }
                                 catch (Exception e)
                                 {

                                 }
                             }

                     ));
                }
            }
        }

        /// <summary>
        /// Private backing event. The explicit interface accessors add and remove under
        /// OnSettingsChangedLock, but raising reads the field without that lock.
        /// </summary>
        event Command_Interface_ParameterEventHandler OnSettingsChanged;
        event Command_Interface_ParameterEventHandler ITargetInterface_Command.OnSettingsChanged
        {
            add
            {
                lock (OnSettingsChangedLock)
                {
                    OnSettingsChanged += value;
                }
            }
            remove
            {
                lock (OnSettingsChangedLock)
                {
                    OnSettingsChanged -= value;
                }
            }
        }







        /// <summary>
        /// Backing event for OnCommandExecuted. It is raised from HandleCommandResponse,
        /// ParsePayloadBuffer and TriggerCommandExecuted.
        /// </summary>
        event Command_Interface_CommandEventHandler OnCommandExecuted;

        event Command_Interface_CommandEventHandler ITargetInterface_Command.OnCommandExecuted
        {
            add
            {
                lock (OnCommandExecutedLock)
                {
                    OnCommandExecuted += value;
                }
            }
            remove
            {
                lock (OnCommandExecutedLock)
                {
                    OnCommandExecuted -= value;
                }
            }
        }

        /// <summary>
        /// Backing event for OnCommandFailed. It is raised for unmatched ICMD acknowledgements and
        /// for every device-initiated ICMD command except data frames.
        /// </summary>
        event Command_Interface_CommandEventHandler OnCommandFailed;

        event Command_Interface_CommandEventHandler ITargetInterface_Command.OnCommandFailed
        {
            add
            {
                lock (OnCommandFailedLock)
                {
                    OnCommandFailed += value;
                }
            }
            remove
            {
                lock (OnCommandFailedLock)
                {
                    OnCommandFailed -= value;
                }
            }
        }

        /// <summary>
        /// Joins the Data of each frame in list order, rebuilds the object for the target and
        /// raises OnTargetConfigReceiveDone, waiting for every handler.
        /// </summary>
        private void Parse_ConfigData(eConfigTarget TargetParameter, List<CMD_Config_DataFrame> ReceivedDataFrames)
        {

            List<Byte> Data = new List<Byte>();

            //collect data from dataframes
            foreach (CMD_Config_DataFrame dF in ReceivedDataFrames)
            {
                Data.AddRange(dF.Data);
            }


            //parse collected data and trigger corresponding events

            switch (TargetParameter)
            {
                case eConfigTarget.DeviceSettings:
                    DeviceConfig = new Config_DeviceSettings(Data.ToArray());

                    break;

                case eConfigTarget.Keymap:
                    // The key map is always created with these four fixed constructor arguments
                    // before the data is parsed into it.
                    Keymap = new IxdaVel.KeyMapping.KeyMap(8, 32, 3, 2);
                    Keymap.ParseKeyMap(Data);

                    break;

                case eConfigTarget.Sound:
                    // Sized by frame count rather than by byte count. With three frames it is
                    // three times MaximumFramePayloadBytes, even when the last frame is short.
                    Sounds = new IxdaVel.SoundMapping.SoundMapping(ReceivedDataFrames.Count * CMD_Config_DataFrame.MaximumFramePayloadBytes);
                    Sounds.ParseData(Data);

                    break;
            }

            if (OnTargetConfigReceiveDone != null)
            {
                List<Task> waitHandels = new List<Task>();

                foreach (OnWelvonixDecoder32CommunicationHandler_TargetConfigReceiveDoneEventHandler yourEvent in OnTargetConfigReceiveDone.GetInvocationList().Cast<OnWelvonixDecoder32CommunicationHandler_TargetConfigReceiveDoneEventHandler>())
                {

                    waitHandels.Add(Task.Factory.StartNew(
                     () =>
                     {
                         try
                         {
                             yourEvent.DynamicInvoke(new Object[] { this });
                         }
                         catch (Exception e)
                         {

                         }
                     }

                    ));
                }
                Task.WaitAll(waitHandels.ToArray());


            }

        }

        /// <summary>
        /// The byte-list overload. Device-initiated DeviceSettings reports come here directly, and
        /// the sound map is sized by the actual byte count.
        /// </summary>
        private void Parse_ConfigData(eConfigTarget TargetParameter, List<Byte> PayloadData)
        {
            switch (TargetParameter)
            {
                case eConfigTarget.DeviceSettings:
                    DeviceConfig = new Config_DeviceSettings(PayloadData.ToArray());

                    break;

                case eConfigTarget.Keymap:
                    Keymap = new IxdaVel.KeyMapping.KeyMap(8, 32, 3, 2);
                    Keymap.ParseKeyMap(PayloadData);

                    break;

                case eConfigTarget.Sound:
                    // Sized by the bytes received. For example, 120 payload bytes give a
                    // SoundMapping of 120.
                    Sounds = new IxdaVel.SoundMapping.SoundMapping(PayloadData.Count);
                    Sounds.ParseData(PayloadData);

                    break;
            }


            if (OnTargetConfigReceiveDone != null)
            {
                List<Task> waitHandels = new List<Task>();

                foreach (OnWelvonixDecoder32CommunicationHandler_TargetConfigReceiveDoneEventHandler yourEvent in OnTargetConfigReceiveDone.GetInvocationList().Cast<OnWelvonixDecoder32CommunicationHandler_TargetConfigReceiveDoneEventHandler>())
                {

                    waitHandels.Add(Task.Factory.StartNew(
                     () =>
                     {
                         try
                         {
                             yourEvent.DynamicInvoke(new Object[] { this });
                         }
                         catch (Exception e)
                         {

                         }
                     }

                    ));
                }
                Task.WaitAll(waitHandels.ToArray());

            }


        }

        #endregion


        #region Dispose
        /// <summary>
        /// Managed disposal sets the exit flag, detaches all three device handlers, pulses both
        /// monitors so a waiting worker returns, and then closes the device. The worker is not
        /// joined. The finalizer path only sets _USB_Device to null and marks the handler disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {



                    this._exitCommunicationControlThread = true;
                    // Detached before the device is closed, so a late report is not queued for a
                    // worker that is shutting down.
                    this._USB_Device.OnDataSend -= USB_Target_OnDataSend;
                    this._USB_Device.OnDataReceived -= USB_Target_OnDataReceived;
                    this._USB_Device.OnConnectionLost -= USB_Target_OnConnectionLost;
                    

                    // Wakes an idle worker, which then sees the exit flag and leaves its loop.
                    lock (_SendControlLock)
                    {

                        Monitor.Pulse(_SendControlLock);
                    }
                    lock (_ReceiveControlLock)
                    {
                        Monitor.Pulse(_ReceiveControlLock);
                    }
                    // Gives the woken worker 5 ms before the device is disconnected and disposed.
                    Thread.Sleep(5);
                    _USB_Device.Disconnect();
                    _USB_Device.Dispose();



                }


                // After this, IsConnected is false, and EnqueueRequest's device check throws
                // inside its catch, so new requests are ignored.
                this._USB_Device = null;
                this._disposed = true;
            }
        }

        /// <summary>
        /// Runs managed disposal once, because _disposed guards it, and then tells the runtime the
        /// finalizer is no longer needed.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only if Dispose was never called. It passes false, so the device is neither
        /// disconnected nor disposed here.
        /// </summary>
        ~WelvonixDecoder32CommunicationHandler()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }
        #endregion


    }
}
