/*
 * Holds one process-wide buffer that collects reply payload bytes for a single command at a time.
 * InitPayloadBuffer clears everything and records the command and how many frames to expect. Each
 * AddPayload appends bytes and counts one frame down, optionally noting the frame number, until
 * Reset or the next Init starts over. Three lock objects guard separate fields, and the getters
 * read without locking.
 */
using System;
using System.Collections.Generic;
using IxvoLia.WelvonixDecoder32_Communication.CMD;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD
{
    public class PayloadBuffer
    {
        private static PayloadBuffer _instance;
        private eSTM32Commands _payloadBufferCommand;
        private STM32_Command_Base _payloadBufferCommandObject;
        /// <summary>
        /// Buffer returns this list itself, so callers see and can change the live contents.
        /// </summary>
        private List<byte> _rawPayloadDataBuffer;

        /// <summary>
        /// Counts down with each AddPayload and is never clamped, so adding more frames than
        /// expected makes it negative: Init with 2 followed by three adds leaves -1.
        /// </summary>
        private int _ExpectedPayloadFrames = 0;
        private int _LastPayloadFramesNr = 0;

        private readonly object _payloadBufferCommandLock = new object();
        private readonly object _payloadBufferCommandObjectLock = new object();
        private readonly object _payloadBufferLock = new object();

        private PayloadBuffer()
        {
            _rawPayloadDataBuffer = new List<byte>();   
        }

        /// <summary>
        /// Leaves the payload collected so far as it is. The lazy creation takes no lock.
        /// </summary>
        public static PayloadBuffer GetInstance()
        {
            if (_instance == null)
            {
                _instance = new PayloadBuffer();                
            }

            return _instance;
        }

        /// <summary>
        /// Resets the buffer; a single frame is expected.
        /// </summary>
        public void InitPayloadBuffer(STM32_Command_Base Command)
        {
            if (Command != null)
            {
                this.Reset();
                // The header's raw command number is cast straight to the enum, so a value with no
                // named member is stored as is.
                this.PayloadBufferCommand = (eSTM32Commands)(Command.Header.Command);
                this.PayloadBufferCommandObject = Command;
                // Reset, the two setters and this assignment each run separately, not under one
                // lock.
                _ExpectedPayloadFrames = 1;
            }
            else
            {
                this.Reset();
            }
        }

        public void InitPayloadBuffer(STM32_Command_Base Command, int FrameCount)
        {
            if (Command != null)
            {
                this.Reset();
                this.PayloadBufferCommand = (eSTM32Commands)Command.Header.Command;
                this.PayloadBufferCommandObject = Command;
                // FrameCount is taken as given; 0 or a negative value is stored too.
                _ExpectedPayloadFrames = FrameCount;
            }
            else
            {                
                this.Reset();
            }
        }

        /// <summary>
        /// Takes the buffer's lock, as AddPayload does.
        /// </summary>
        public void Reset() 
        {
            lock (_payloadBufferLock)
            {
                _LastPayloadFramesNr = 0;
                _ExpectedPayloadFrames = 0;
                _rawPayloadDataBuffer.Clear();
                // This writes the field directly under _payloadBufferLock, not through the setter
                // and its own lock.
                _payloadBufferCommand = eSTM32Commands.Unknown;
                _payloadBufferCommandObject = null;
            }
        }

        public void AddPayload(IEnumerable<byte> Data)
        {            
            lock (_payloadBufferLock)
            {                
                _rawPayloadDataBuffer.AddRange(Data);
                _ExpectedPayloadFrames--;
            }
        }

        public void AddPayload(IEnumerable<byte> Data, int FrameNr)
        {
            lock (_payloadBufferLock)
            {
                _rawPayloadDataBuffer.AddRange(Data);
                _ExpectedPayloadFrames--;
                // Records the last frame number passed in; it is not compared with the previous
                // one.
                _LastPayloadFramesNr = FrameNr;
            }
        }

        public int LastPayloadFrameNr
        {
            get
            {
                return _LastPayloadFramesNr;
            }
        }

        public int ExpectedPayloadFrames
        {
            get
            {
                return _ExpectedPayloadFrames ;
            }
        }

        public eSTM32Commands PayloadBufferCommand 
        { 
            get{return _payloadBufferCommand;}
            set
            {
                lock (_payloadBufferCommandLock)
                {
                    _payloadBufferCommand = value;
                }

            }
        }

        public STM32_Command_Base PayloadBufferCommandObject
        {
            get { return _payloadBufferCommandObject; }
            set
            {
                lock (_payloadBufferCommandObjectLock)
                {
                    _payloadBufferCommandObject = value;
                }
            }
        }

        /// <summary>
        /// The setter swaps the whole list under the lock, and AddPayload and Reset then work on
        /// the new list.
        /// </summary>
        public List<byte> Buffer        
        { 
            get 
            { 
                return _rawPayloadDataBuffer; 
            }
            set 
            { 
                lock (_payloadBufferLock)
                {
                    _rawPayloadDataBuffer = value; 
                }
            }
        }
    }
}
