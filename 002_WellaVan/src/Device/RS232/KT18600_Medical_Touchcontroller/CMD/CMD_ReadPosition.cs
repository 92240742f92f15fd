/*
 * Builds the single-byte position request and turns its two-byte reply into an X and a Y
 * coordinate. The handler sends it and waits until two bytes are buffered. It then calls
 * ValidateResponse with them and, on success, reads X and Y to update the stored touch position.
 */
using System;
using System.Collections.Generic;
using WellaVan.Device.Communication;
using WellaVan.Interface;

namespace WellaVan.Device.RS232.KT18600_Medical_Touchcontroller.CMD
{
    public class CMD_ReadPosition : Command_Base
    {

        /// <summary>
        /// Command byte sent alone; the handler matches it against its GetPosition command to route
        /// the reply.
        /// </summary>
        private const byte _cmd = 0x55;
        private const byte _len = 0x01;
        private const int _responseLen = 2;  //response only read position part

        /// <summary>
        /// Stay 0 until a reply of at least two bytes has been validated, and keep the last values
        /// after that.
        /// </summary>
        private byte _xPosition = 0x00;
        private byte _yPosition = 0x00;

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
                // A fresh one-byte list is built on each read.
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

            // A reply that is too short is reported as InvalidFrame, and X, Y and ValidationDone
            // keep their earlier values.
            if (ReceivedData.Length < 2) return eCommunicationErrors.InvalidFrame;
            else
            {
                _validationDone = true;
                // The byte values are taken as they come, so any two bytes pass; (0,0) is later
                // read by the device state as no touch.
                _xPosition = ReceivedData[0];
                _yPosition = ReceivedData[1];

                return eCommunicationErrors.None;
            }
        }


        public override int FrameNumber
        {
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
        #region command specific functions

        /// <summary>
        /// Raw byte coordinate from the last validated reply, in the range 0 to 255.
        /// </summary>
        public byte X
        {
            get { return _xPosition; }
        }

        public byte Y
        {
            get { return _yPosition; }
        }


        #endregion
    }
}
