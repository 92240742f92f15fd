/*
 * Builds the single-byte identify request and checks the two-byte reply that the communication
 * handler passes back. The handler sends it through Send and keeps it in its response queue. Once
 * ResponseLength bytes are buffered, the handler calls ValidateResponse with exactly those bytes,
 * and ValidationDone then reports that a long-enough reply was seen.
 */
using System;
using System.Collections.Generic;
using WellaVan.Device.Communication;
using WellaVan.Interface;

namespace WellaVan.Device.RS232.KT18600_Medical_Touchcontroller.CMD
{
    public class CMD_Identify : Command_Base
    {

        /// <summary>
        /// Command byte sent as the whole request; the handler also casts it to its command enum to
        /// choose how to decode the reply.
        /// </summary>
        private const byte _cmd = 0xAA;
        private const byte _len = 0x01;
        /// <summary>
        /// The handler waits for this many buffered bytes before decoding, and its two-byte branch
        /// routes this command by its byte.
        /// </summary>
        private const int _responseLen = 2;  
        
        private bool _validationDone = false;



        #region mandatory functions

        public override byte Command
        {
            get { return _cmd; }
        }

        public override byte Length
        {
            get { return _len; }
        }

        public override byte CRC
        {
            get { throw new NotImplementedException(); }
        }

        public override int ResponseLength
        {
            get { return _responseLen; }
        }


        public override List<byte> RawData
        {
            get 
            {
                // A new list is built on each read, so a caller can change the returned list
                // without touching later sends.
                List<byte> defaultList = new List<byte>(_len);
                defaultList.Add(_cmd);
                return defaultList;                
            }
        }

        /// <summary>
        /// Sends Command to target device
        /// </summary>
        /// <param name="TargetDevice">device to send</param>        
        /// <returns></returns>
        public override bool Send(WelvonixDevice TargetDevice)
        {
            // Returns true in every case after the write call.
            TargetDevice.Write(this.RawData);
            return true;
        }


        /// <summary>
        /// validate response data
        /// </summary>
        /// <param name="ReceivedData"></param>
        /// <returns></returns>
        public override eCommunicationErrors ValidateResponse(byte[] ReceivedData)
        {

            // A null array would throw here. Only the first byte is checked below, and bytes past
            // the second are ignored.
            if (ReceivedData.Length < 2) return eCommunicationErrors.InvalidFrameLength;
            else
            {
                // Set as soon as the length check passes, so it is also true when the frame check
                // below fails.
                _validationDone = true;

                // The high four bits of the first byte must all be set: 0xF3 & 0xF0 = 0xF0 passes,
                // while 0xE3 & 0xF0 = 0xE0 gives InvalidFrame.
                if ((ReceivedData[0] & 0xF0) != 0xF0) return eCommunicationErrors.InvalidFrame;
                else return eCommunicationErrors.None;
            }
        }


        public override int FrameNumber
        {
            // The reply fits in one frame, so this frame is both the first and the last.
            get { return 1; }            
        }

        public override int FrameCount
        {
            get { return 1; }
        }

        public override bool ResponseExpected
        {
            get { return true; }
        }

        
        public override bool ValidationDone
        {
            get { return _validationDone; }
        }

        public override byte TargetAddr
        {
            get { return 0; }
        }
        

        #endregion

    }
}
