/*
 * Simulates a WelvonixDevice in memory: Connect and Disconnect only flip a flag, Write answers
 * each recognized command byte with a canned frame, and Read hands back the last frame. Each frame
 * is stored in _response and pushed to OnDataReceived at once, so callers can either listen or
 * read. The only state shared between commands is the status byte set by 0xB0 or 0xB1 and reported
 * by 0xB4.
 */
using WellaVan.Interface;
using WellaVan.Device.Communication.DeviceEventArgs;
using WellaVan.Util;
using System.Collections.Generic;

namespace WellaVan.Simulation
{
    public class WelvonixSimulationDevice : WelvonixDevice
    {
        /// <summary>
        /// Starts empty; Read returns this same list object until a recognized command replaces it.
        /// </summary>
        private List<byte> _response;
        private bool _isconnected = false;
        /// <summary>
        /// Set to 0xBB by command 0xB0 and to 0x00 by 0xB1, and reported as the third byte of the
        /// 0xB4 reply.
        /// </summary>
        private byte status = 0x00;

        public WelvonixSimulationDevice()
        {
            _response = new List<byte>();
        }

        #region Override

        public override bool Connect()
        {
            _isconnected = true;
            return true;
        }

        public override bool Disconnect()
        {
            _isconnected = false;
            return true;
        }

        public override bool IsConnected
        {
            get { return _isconnected; }
        }

        public override void Write(List<byte> Data)
        {
            // parseCmd runs first, so OnDataReceived fires before OnDataSend, both synchronously
            // on the caller's thread; an empty list throws at Data[0] before either event.
            parseCmd(Data);
            if(OnDataSend != null)
                OnDataSend(this, new DataEventArgs(Data.ToArray()));
        }

        public override List<byte> Read()
        {
            return _response;
        }

        private void parseCmd(List<byte> Data)
        {
            byte crc;
            List<byte> l;
            byte DeviceAddress = 0xAA;
            // Only the first byte selects a reply, and any other code leaves _response unchanged
            // and raises no received event.
            switch(Data[0])
            {
                case 0xB0:
                case 0xB1:
                    if(Data[0] == 0xB0)
                        status = 0xBB;
                    else
                        status = 0x00;
                    // Reply frames are the address 0xAA, the echoed command, a payload, then one
                    // byte from CRC.GetCRC over everything before it.
                    l = new List<byte>(){DeviceAddress, Data[0], 0x04};
                    crc = CRC.GetCRC(l);
                    l.Add(crc);
                    _response = l;
                    raiseInputEvent();
                    break;
                case 0xB2:
                    l = new List<byte>() { DeviceAddress, Data[0], 0x01, 0x23, 0x45, 0x67, 0x89 };
                    crc = CRC.GetCRC(l);
                    l.Add(crc);
                    _response = l;
                    raiseInputEvent();
                    break;
                case 0xB3:
                    byte Hour = System.Convert.ToByte(System.DateTime.Now.Hour);
                    byte Minute = System.Convert.ToByte(System.DateTime.Now.Minute);
                    byte Day = System.Convert.ToByte(System.DateTime.Now.Day);
                    byte Month = System.Convert.ToByte(System.DateTime.Now.Month);
                    byte Year = System.Convert.ToByte(System.DateTime.Now.Year-2000);
                    // Same frame shape as the 0xB0 and 0xB1 reply: address, echo, 0x04, CRC.
                    l = new List<byte>() { DeviceAddress, Data[0], 0x04 };
                    crc = CRC.GetCRC(l);
                    l.Add(crc);
                    _response = l;
                    raiseInputEvent();
                    break;
                case 0xB4:
                    // Reports status as last set by 0xB0 or 0xB1, or 0x00 if neither has been
                    // sent.
                    l = new List<byte>() { DeviceAddress, Data[0], this.status, 0xCA, 0xFE, 0xCA, 0xFE};
                    crc = CRC.GetCRC(l);
                    l.Add(crc);
                    _response = l;
                    raiseInputEvent();
                    break;
                case 0xBD:
                    // This reply has no address or echo: 0x00, then 0x00 through 0x3C, making 62
                    // bytes before the CRC.
                    l = new List<byte>() { 0x00 };
                    for( byte i = 0x00; i < 0x3D; i++)
                        l.Add(i);
                    crc = CRC.GetCRC(l);
                    l.Add(crc);
                    _response = l;
                    raiseInputEvent();
                    break;
                case 0xBE:
                    l = new List<byte>() { DeviceAddress, Data[0], 0x00, 0x01, 0x00, 0x00, 0x00 };
                    crc = CRC.GetCRC(l);
                    l.Add(crc);
                    _response = l;
                    raiseInputEvent();
                    break;
                case 0xBF:
                    // Identical to the 0xBE reply except for the fourth byte, 0x3F instead of
                    // 0x01.
                    l = new List<byte>() { DeviceAddress, Data[0], 0x00, 0x3F, 0x00, 0x00, 0x00 };
                    crc = CRC.GetCRC(l);
                    l.Add(crc);
                    _response = l;
                    raiseInputEvent();
                    break;


            }
        }

        private void raiseInputEvent()
        {
            if (OnDataReceived != null)
                OnDataReceived(this, new DataEventArgs(_response.ToArray()));
        }
        
        public override event OnDataReceivedEventHandler OnDataReceived;

        public override event OnDataSendEventHandler  OnDataSend;

        public override event OnConnectionLostEventHandler OnConnectionLost;


        public override bool IsBusy
	    {
            // Always false, because every reply is produced synchronously inside Write.
            get { return false; }
	    }

        #endregion
    }
}
