/*
 * Declares the members shared by the USB device wrappers: connect and disconnect, connection and
 * busy state, raw byte Write and Read, and events for received data, sent data and a lost
 * connection.
 */
using System;
using System.Collections.Generic;

namespace WellaVan.Interface
{
    public abstract class WelvonixDevice
    {
        // Event Functions
        /// <summary>
        /// Occurs when data was received.
        /// </summary>
        public abstract event OnDataReceivedEventHandler OnDataReceived;
        public abstract event OnDataSendEventHandler OnDataSend;
        public abstract event OnConnectionLostEventHandler OnConnectionLost;

        // Functions
        public abstract bool Connect();
        public abstract bool Disconnect();

        // Properties
        public abstract bool IsConnected { get; }
        public abstract bool IsBusy { get; }

        public abstract void Write(List<Byte> Data);
        public abstract List<Byte> Read();
    }
}
