using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Collections.Concurrent;
using System.IO.Ports;
using Reporting;
using RenbeRen.Device;
using IxvoLia.RS232_Bootloader.CMD;

namespace IxvoLia
{
    /// <summary>
    /// Talks to the serial bootloader over a caller-owned port: each command is sent with its
    /// complement byte, and every step waits for a one-byte reply where 0x79 moves on and 0x1F ends
    /// the attempt.
    /// </summary>
    public class WELVONIXDecoder32_RS232Update    
    {
        public event OnRS232BootloaderResponseReceivedEventHandler OnRS232BootloaderResponseReceived;
        public event OnRS232BootloaderDataBlockReadEventHandler OnRS232BootloaderDataBlockRead;
        public event OnRS232BootloaderDataBlockWriteEventHandler OnRS232BootloaderDataBlockWrite;

        //This enum is used for reading a data block in the Bootloader mode using a state machine
        private enum eReadSteps
        {
            SendCommand = 0,                        //<CMD>,<!CMD>
            SetAddr,                                //<ADDR0>,<ADDR1>,<ADDR2>,<ADDR3>,<XOR>
            SetByteCnt,                             //<COUNT>,<!COUNT>
            ReadBlock,                              //Wait for the received # of bytes and extract them from the serial buffer
            ReadDone,
            ReadExit,
        }

        //This enum is used for writing a data block in the Bootloader mode using a state machine
        private enum eWriteSteps
        {
            SendCommand = 0,                        //<CMD>,<!CMD>
            SetAddr,                                //<ADDR0>,<ADDR1>,<ADDR2>,<ADDR3>,<XOR>
            WriteBlock,                             //<COUNT>,<DATA>..n,<XOR>
            WriteDone,
            WriteExit,
        }

        RS232_Bootloader.CMD.eRS232_BootloaderStates currentState;
        SerialPort serialPort;           
        const int timeOut_ms = 1000;                    //Communication timeout in ms

        /// <summary>
        /// Set by DataReceiveHandler on each call.
        /// </summary>
        public AutoResetEvent DataReceivedEvent = new AutoResetEvent(false); //Event which is raised whenever data is received

        /// <summary>
        /// DataReceiveHandler queues a chunk of at least this many bytes, so a lone reply byte is
        /// queued too.
        /// </summary>
        int expectedResponseLen = 1;

        /// <summary>
        /// Filled by DataReceiveHandler and drained by Erase and LeaveBootLoader.
        /// </summary>
        ConcurrentQueue<DeviceRawData> inBuffer;


        //Constructor which accepts an existing serial interface, which has been preconfigured.
        public WELVONIXDecoder32_RS232Update(ref SerialPort COMPort)
        {
            currentState = RS232_Bootloader.CMD.eRS232_BootloaderStates.Default_State;
            serialPort = COMPort;
            inBuffer = new ConcurrentQueue<DeviceRawData>();
        }

 

        /// <summary>
        /// Called by ReceiveResponse. Reads whatever is pending at that moment, so one reply can
        /// arrive split across several queued chunks.
        /// </summary>
        void DataReceiveHandler(object sender, SerialDataReceivedEventArgs e)
        {
            //This code should make sure, that only data from the serial port is handled, which the instance was created with
            SerialPort sp = (SerialPort)sender;
            // Ignores notifications from any port other than the one passed to the constructor.
            if (sp == serialPort)
            {
                try
                {
                    int dataReceived = sp.BytesToRead;
                    if (dataReceived >= expectedResponseLen)
                        {
                        byte[] newdata = new byte[dataReceived];
                        sp.Read(newdata, 0, dataReceived); //Data is fetched from the interface driver
                            DeviceRawData rawData = new DeviceRawData();
                            rawData.IncommingTimeStamp = DateTime.Now;
                            rawData.RawData = newdata.ToList();
                            inBuffer.Enqueue(rawData);
                        }
                    // Signalled even when nothing was queued, so a waiter can wake to an empty
                    // queue and must check the count.
                    DataReceivedEvent.Set();

                }
                catch (Exception ex)
                {
                    ExceptionReport.LogException(this.GetType().FullName, false, ex);
                }
            }
        }


        /// <summary>
        /// Waits up to timeout_ms until count bytes are pending, polling BytesToRead as Read and
        /// Write do; false if they are not there in time.
        /// </summary>
        bool WaitForBytes(int count, int timeout_ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeout_ms);
            while ((serialPort.BytesToRead < count) && (DateTime.Now < end)) { System.Threading.Thread.Sleep(1); }
            return serialPort.BytesToRead >= count;
        }

        /// <summary>
        /// Waits up to timeout_ms for a reply and hands what is pending to DataReceiveHandler.
        /// </summary>
        void ReceiveResponse(int timeout_ms)
        {
            WaitForBytes(expectedResponseLen, timeout_ms);
            DataReceiveHandler(serialPort, null);
        }

        /// <summary>
        /// Sends 0x7F until the target answers 0x79 or 0x1F, giving up after 20 other or missing
        /// replies. Each wait for a reply lasts up to timeOut_ms.
        /// </summary>
        public void StartBootLoader()
        {
            bool wait = true;
            int failedCount = 0;
            int expectedLen = 1;
           
            //Make sure the Interface is open
            if (!serialPort.IsOpen) { serialPort.Open(); }

            byte[] sendData = new byte[] { (byte)eRS232_BootloaderCommands.EnterBootloaderMode };
            
            currentState = RS232_Bootloader.CMD.eRS232_BootloaderStates.Default_State;
            do
            {
                serialPort.Write(sendData, 0, 1); //Send the StartBootLoader command
                //Wait for a response
                if (!WaitForBytes(expectedLen, timeOut_ms)) { failedCount++; continue; }
                //Read the data from the serial buffer
                byte[] recBuffer = new byte[expectedLen];
                serialPort.Read(recBuffer, 0, expectedLen); //Data is fetched from the interface driver
                // Either reply byte ends the loop. The state becomes Bootloader_State only when
                // fewer than 20 failures occurred.
                if (recBuffer[0] == (byte)eRS232_BootloaderCommands.ACK)
                {
                    wait = false;
                }
                else if (recBuffer[0] == (byte)eRS232_BootloaderCommands.NAK)
                {
                    wait = false;
                }
                else {
                    failedCount++;
                }

                //Send an event with the received data, so the user may show the data in a terminal window
                if (OnRS232BootloaderResponseReceived != null)
                {
                    OnRS232BootloaderResponseReceived(this, new DeviceRawData(recBuffer.ToList()));
                }

            } while ((wait) && (failedCount < 20));

            if (failedCount < 20) { currentState = RS232_Bootloader.CMD.eRS232_BootloaderStates.Bootloader_State; }
        }



        /// <summary>
        /// Mass erase: command 0x44/0xBB, then the erase code with its XOR checksum, retried up to
        /// 20 times with a 100 ms wait for each reply.
        /// </summary>
        public void Erase()
        {
            bool wait = true;
            int failedCount = 0;

            //Make sure the Interface is open
            if (!serialPort.IsOpen) { serialPort.Open(); }

            byte[] sendData = new byte[] { (byte)eRS232_BootloaderCommands.ExtErase, 0xBB };
            
            //Mass erase
            currentState = RS232_Bootloader.CMD.eRS232_BootloaderStates.Erase_State;

            do
            {
                //Send the command
                serialPort.Write(sendData, 0, sendData.Count());

                //Wait for a maximum of 100 ms. to fetch the serial chunk
                ReceiveResponse(100);

                if (inBuffer.Count > 0)
                {
                    DeviceRawData recBuffer;

                    if (inBuffer.TryDequeue(out recBuffer))
                    {
                        // Only the first byte of a queued chunk is examined. Any further bytes in
                        // that chunk are dropped.
                        if (recBuffer.RawData[0] == (byte)eRS232_BootloaderCommands.ACK)
                        {
                            //Send erase code
                            int massEraseCode = 0xFFFF;
                            byte[] eraseData = new byte[3];
                            eraseData[0] = (byte)(massEraseCode >> 8);
                            eraseData[2] = (byte)(eraseData[2] ^ eraseData[0]);
                            eraseData[1] = (byte)massEraseCode;
                            eraseData[2] = (byte)(eraseData[2] ^ eraseData[1]);
                            serialPort.Write(eraseData, 0, eraseData.Count()); //Send the erase code

                            ReceiveResponse(100);
                            // If no second reply is queued within 100 ms or it is not 0x79, a
                            // failure is counted and the command is sent again.
                            if (inBuffer.TryDequeue(out recBuffer))
                            {
                                if (recBuffer.RawData[0] == (byte)eRS232_BootloaderCommands.ACK)
                                {
                                    wait = false;
                                }
                            }
                            if (wait) { failedCount++; }
                        }
                        else if (recBuffer.RawData[0] == (byte)eRS232_BootloaderCommands.NAK)
                        {
                            wait = false;
                        }
                        else
                        {
                            failedCount++;
                        }

                        //Send an event with the received data, so the user may show the data in a terminal window
                        if (OnRS232BootloaderResponseReceived != null)
                        {
                            OnRS232BootloaderResponseReceived(this, recBuffer);
                        }
                    }
                }
                else { failedCount++; }



            } while ((wait) && (failedCount < 20));

            // Set whether or not the erase succeeded, so this state does not confirm the erase.
            currentState = RS232_Bootloader.CMD.eRS232_BootloaderStates.Bootloader_State;
        }

        /// <summary>
        /// Go command 0x21/0xDE followed by the jump address and its XOR checksum.
        /// </summary>
        public void LeaveBootLoader()
        {
            bool wait = true;
            int failedCount = 0;

            //Make sure the Interface is open
            if (!serialPort.IsOpen) { serialPort.Open(); }

            byte[] sendData = new byte[] { (byte)eRS232_BootloaderCommands.Go, 0xDE };

            currentState = RS232_Bootloader.CMD.eRS232_BootloaderStates.Default_State;

            do
            {
                //Send the command
                serialPort.Write(sendData, 0, sendData.Count());

                //Wait for a maximum of 100 ms. to fetch the serial chunk
                ReceiveResponse(100);

                if (inBuffer.Count > 0)
                {
                    DeviceRawData recBuffer;

                    if (inBuffer.TryDequeue(out recBuffer))
                    {
                        if (recBuffer.RawData[0] == (byte)eRS232_BootloaderCommands.ACK)
                        {
                            //Send the jump address
                            uint jumpAddress = 0x08000000; //Start of flash memory (0x0800_0000)
                            byte[] commandData = new byte[5];
                            commandData[0] = (byte)(jumpAddress >> 24);
                            commandData[4] = (byte)(commandData[4] ^ commandData[0]);
                            commandData[1] = (byte)(jumpAddress >> 16);
                            commandData[4] = (byte)(commandData[4] ^ commandData[1]);
                            commandData[2] = (byte)(jumpAddress >> 8);
                            commandData[4] = (byte)(commandData[4] ^ commandData[2]);
                            commandData[3] = (byte)(jumpAddress);
                            commandData[4] = (byte)(commandData[4] ^ commandData[3]);
                            do
                            {
                                serialPort.Write(commandData, 0, commandData.Count()); //Send the address
                                ReceiveResponse(100);
                                if (inBuffer.TryDequeue(out recBuffer))
                                {
                                    if (recBuffer.RawData[0] == (byte)eRS232_BootloaderCommands.ACK)
                                    {
                                        wait = false;
                                        // Reset here so that, once the address is acknowledged,
                                        // the final check sees a count below 20 after the outer
                                        // increment.
                                        failedCount = 0;
                                    }
                                }
                                if (wait) { failedCount++; }
                            } while ((wait) && (failedCount < 20));
                        }
                        //Send an event with the received data, so the user may show the data in a terminal window
                        if (OnRS232BootloaderResponseReceived != null)                        
                        {
                            OnRS232BootloaderResponseReceived(this, recBuffer);
                        };
                    }
                }
                // Counts every outer pass, including a successful one.
                failedCount++;
            } while ((wait) && (failedCount < 20));

            if (failedCount < 20) { currentState = RS232_Bootloader.CMD.eRS232_BootloaderStates.Bootloader_State; }
        }

        /// <summary>
        /// Reads ByteCount bytes in blocks of at most 256, one command/address/count sequence per
        /// block.
        /// </summary>
        public void Read(uint StartAddr, uint ByteCount)
        {
            eReadSteps readStep = eReadSteps.SendCommand;
            uint readCount = 256;                         //Read count can maximum be 256 bytes
            uint blockAddress = 0;
            uint readBlocks = 0;
            int expectedLen = 1;

            //Buffer to contain the entire readmemory data
            List<byte> DataBuffer = new List<byte>();

            // Example: ByteCount 600 gives 600 / 256 = 2 blocks plus 1 for the 88-byte remainder,
            // so 3 blocks.
            readBlocks = ByteCount / readCount;               //Calculate the # of blocks to read

            if ((ByteCount % readCount) > 0) { readBlocks++; }

            //Make sure the Interface is open
            if (!serialPort.IsOpen) { serialPort.Open(); }

            byte[] sendData = new byte[] { (byte)eRS232_BootloaderCommands.ReadMemory, 0xEE };
            byte[] sendAddr = new byte[5];
            byte[] sendLen = new byte[2];

            currentState = RS232_Bootloader.CMD.eRS232_BootloaderStates.ReadMemory_State;

            do
            {
                switch (readStep)
                {
                    case eReadSteps.SendCommand: //<CMD>,<!CMD>
                        expectedLen = 1;
                        serialPort.Write(sendData, 0, sendData.Count()); //Send the ReadMemory command
                        break;
                    case eReadSteps.SetAddr: //<ADDR0>,<ADDR1>,<ADDR2>,<ADDR3>,<XOR>
                        sendAddr[0] = sendAddr[1] = sendAddr[2] = sendAddr[3] = sendAddr[4] = 0;
                        // Advancing by the buffer length is correct only while each block appends
                        // exactly readCount bytes. A NAK added to the buffer also shifts this offset.
                        blockAddress = StartAddr + (uint)DataBuffer.Count;     //Calculate the start address with the current offset
                        //Make sure not to try to read more than the requested count
                        if (readBlocks == 1)
                        {
                            if (readCount > (ByteCount - DataBuffer.Count))
                            {
                                // On the last block the count shrinks to what remains; 600 bytes
                                // gives 256, 256, 88.
                                readCount = (ByteCount - (uint)DataBuffer.Count);
                            }
                        }
                        //Set the address to read from
                        sendAddr[0] = (byte)((blockAddress >> 24) & 0xFF);
                        sendAddr[4] = (byte)(sendAddr[4] ^ sendAddr[0]);
                        sendAddr[1] = (byte)((blockAddress >> 16) & 0xFF);
                        sendAddr[4] = (byte)(sendAddr[4] ^ sendAddr[1]);
                        sendAddr[2] = (byte)((blockAddress >> 8) & 0xFF);
                        sendAddr[4] = (byte)(sendAddr[4] ^ sendAddr[2]);
                        sendAddr[3] = (byte)((blockAddress));
                        sendAddr[4] = (byte)(sendAddr[4] ^ sendAddr[3]);
                        expectedLen = 1;
                        serialPort.Write(sendAddr, 0, sendAddr.Count()); //Send the address
                        break;
                    case eReadSteps.SetByteCnt: //<COUNT>,<!COUNT>
                        // The bootloader takes N = count - 1, followed by its bitwise complement,
                        // for example 0xFF then 0x00 for 256 bytes.
                        sendLen[0] = (byte)(readCount - 1);
                        sendLen[1] = (byte)(~(readCount - 1));
                        expectedLen = 1;
                        serialPort.Write(sendLen, 0, sendLen.Count()); //Send the byte count
                        break;
                    case eReadSteps.ReadBlock:
                        // The block's bytes, all taken from the buffer in one read.
                        expectedLen = (int)readCount;
                        System.Threading.Thread.Sleep(25);
                        break;
                    case eReadSteps.ReadDone:
                        break;
                }
                //Wait for a response
                while (serialPort.BytesToRead < expectedLen) 
                {
                    System.Threading.Thread.Sleep(10);
                }

                //Read the data from the serial buffer
                byte[] dataRead = new byte[expectedLen];
                serialPort.Read(dataRead, 0, expectedLen); //Data is fetched from the interface driver
                // Before the data phase only the first reply byte steers the state machine. An
                // unknown reply keeps the same step, and the step is sent again.
                if (readStep < eReadSteps.ReadBlock)
                {

                    if (dataRead[0] == (byte)eRS232_BootloaderCommands.ACK)
                    {
                        //Goto next step
                        readStep = readStep + 1;
                    }
                    else if (dataRead[0] == (byte)eRS232_BootloaderCommands.NAK)
                    {
                        readStep = eReadSteps.ReadExit;
                    }
                    else
                    {
                        //Add <NAK> responss to the data buffer
                        DataBuffer.AddRange(dataRead);
                    }
                } else 
                {
                    //Add data to the data buffer
                    DataBuffer.AddRange(dataRead);
                    //Decrease block count
                    readBlocks--;
                    //Send an event with the received data, so the user may show the data in a terminal window
                    if (OnRS232BootloaderDataBlockRead != null)
                    {
                        // Reports progress as bytes buffered so far against the requested total.
                        OnRS232BootloaderDataBlockRead(this, DataBuffer.Count, (int)ByteCount);
                    };

                    //Are there more blocks to read ?
                    if (readBlocks > 0)
                    {
                        readStep = eReadSteps.SendCommand;
                    }
                    else
                    {
                        readStep = eReadSteps.ReadExit;
                    }
                   
                }
            } while (readStep < eReadSteps.ReadExit);

            //Send the stored data bytes in the Data Responses buffer
            if (OnRS232BootloaderResponseReceived != null)
            {
                OnRS232BootloaderResponseReceived(this, new DeviceRawData(DataBuffer.ToList()));
            }
        }


        /// <summary>
        /// Writes Data in blocks of at most 256 bytes.
        /// </summary>
        public void Write(uint StartAddr, List<byte> Data)
        {
            eWriteSteps writeStep = eWriteSteps.SendCommand;
            uint writeCount = 256;                         //Write count can maximum be 256 bytes
            uint blockAddress = 0;
            uint writeBlocks = 0;
            uint dataLen = (uint)Data.Count();
            int expectedLen = 1;
            int dataOffset = 0;
            int failedCount = 0;
            
            writeBlocks = dataLen / writeCount;               //Calculate the # of blocks to write

            if ((dataLen % writeCount) > 0) { writeBlocks++; }

            //Make sure the Interface is open
            if (!serialPort.IsOpen) { serialPort.Open(); }

            byte[] sendData = new byte[] { (byte)eRS232_BootloaderCommands.WriteMemory, 0xCE };
            byte[] sendAddr = new byte[5];

            currentState = RS232_Bootloader.CMD.eRS232_BootloaderStates.WriteMemory_State;

            do
            {
                switch (writeStep)
                {
                    case eWriteSteps.SendCommand: //<CMD>,<!CMD>
                        expectedLen = 1;
                        serialPort.Write(sendData, 0, sendData.Count()); //Send the WriteMemory command
                        break;
                    case eWriteSteps.SetAddr: //<ADDR0>,<ADDR1>,<ADDR2>,<ADDR3>,<XOR>
                        sendAddr[0] = sendAddr[1] = sendAddr[2] = sendAddr[3] = sendAddr[4] = 0;
                        blockAddress = StartAddr + (uint)dataOffset;     //Calculate the start address with the current offset
                        //Make sure not to try to write more than the requested count
                        if (writeBlocks == 1)
                        {
                            if (writeCount > (dataLen - dataOffset))
                            {
                                // On the last block the count shrinks to the remainder, so a
                                // 300-byte list is written as 256 then 44.
                                writeCount = (dataLen - (uint)dataOffset);
                            }
                        }
                        //Set the address to write to
                        sendAddr[0] = (byte)((blockAddress >> 24) & 0xFF);
                        sendAddr[4] = (byte)(sendAddr[4] ^ sendAddr[0]);
                        sendAddr[1] = (byte)((blockAddress >> 16) & 0xFF);
                        sendAddr[4] = (byte)(sendAddr[4] ^ sendAddr[1]);
                        sendAddr[2] = (byte)((blockAddress >> 8) & 0xFF);
                        sendAddr[4] = (byte)(sendAddr[4] ^ sendAddr[2]);
                        sendAddr[3] = (byte)((blockAddress));
                        sendAddr[4] = (byte)(sendAddr[4] ^ sendAddr[3]);
                        expectedLen = 1;
                        serialPort.Write(sendAddr, 0, sendAddr.Count()); //Send the address
                        break;
                    case eWriteSteps.WriteBlock:

                        // The bootloader takes a multiple of 4 bytes: the block is padded with 0xFF (erased flash).
                        uint blockLen = (writeCount + 3) & ~3u;
                        byte[] dataBlock = new byte[blockLen+2];  //<N = DataCount - 1>,<DATA>..n,<XOR> (XOR of N and data)
                        dataBlock[0] = (byte)(blockLen - 1);

                        byte dataXor = dataBlock[0];

                        for(int i=0; i < blockLen; i++){
                            dataBlock[1 + i] = (i < writeCount) ? Data[dataOffset + i] : (byte)0xFF;
                            dataXor = (byte)(dataXor  ^ dataBlock[1 + i]);
                        }
                        dataBlock[blockLen + 1] = dataXor;
                        serialPort.Write(dataBlock, 0, (int)blockLen + 2); //Send data block  

                        expectedLen = 1;
                        System.Threading.Thread.Sleep(25); //This seems to be required to give the system time to process the last data block
                        break;
                    case eWriteSteps.WriteDone:
                        break;
                }
                //Wait for a response
                while (serialPort.BytesToRead < expectedLen)
                {
                    System.Threading.Thread.Sleep(10); //Wait for a response
                }

                //Read the data from the serial buffer
                byte[] dataRead = new byte[expectedLen];
                serialPort.Read(dataRead, 0, expectedLen); //Data is fetched from the interface driver
                
                //Send an event with the received data, so the user may show the data in a terminal window
                if (OnRS232BootloaderResponseReceived != null)
                {
                    OnRS232BootloaderResponseReceived(this, new DeviceRawData(dataRead.ToList()));
                };

                if (writeStep < eWriteSteps.WriteBlock)
                {
                    if (dataRead[0] == (byte)eRS232_BootloaderCommands.ACK)
                    {
                        writeStep = writeStep + 1;
                    }
                    else if (dataRead[0] == (byte)eRS232_BootloaderCommands.NAK)
                    {
                        writeStep = eWriteSteps.WriteExit;
                    }
                }
                else
                {
                    if (dataRead[0] == (byte)eRS232_BootloaderCommands.ACK)
                    {
                        // The offset and block count advance only on 0x79, so a rejected block is
                        // sent again on the next pass, until it has been rejected 20 times.
                        dataOffset += (int)writeCount;
                        writeBlocks--;
                        failedCount = 0;
                    }
                    else { failedCount++; }

                    //Send an event with the written data count, so the user may show the progress
                    if (OnRS232BootloaderDataBlockWrite != null)
                    {
                        OnRS232BootloaderDataBlockWrite(this, dataOffset, (int)dataLen);
                    }
                    //Are there more blocks to write ?
                    if ((writeBlocks > 0) && (failedCount < 20))
                    {
                        writeStep = eWriteSteps.SendCommand;
                    }
                    else
                    {
                        writeStep = eWriteSteps.WriteExit;
                    }
                }
            } while (writeStep < eWriteSteps.WriteExit);
        }
    }
}
