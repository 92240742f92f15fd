using System;
using System.Collections.Concurrent;
using System.Management;
using System.Threading;
using System.Collections.Generic;

namespace WellaVan.Interface.USB
{
    public class USB_Observer : IDisposable
    {
        // =================================================================================================================================
        // Private class definition for storing retrieved USB Device Information
        // =================================================================================================================================
        private class USBDeviceInfo
        {
            public USBDeviceInfo(string deviceID, string pnpDeviceID, string description)
            {
                this.DeviceID = deviceID;
                this.PnpDeviceID = pnpDeviceID;
                this.Description = description;

                VID = 0;
                PID = 0;

                /*
                 *  VID + PID extraction
                */

                try
                {
                    // For "USB\VID_1234&PID_ABCD\..." this gives VID 0x1234 = 4660 and PID 0xABCD
                    // = 43981. Four hex digits always fit UInt16. Without a match both stay 0.
                    System.Text.RegularExpressions.Match MV = System.Text.RegularExpressions.Regex.Match(deviceID, @"(VID_)([A-Fa-f0-9]{4})(\&PID_)([A-Fa-f0-9]{4})", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                    if (MV.Success && MV.Groups.Count == 5)
                    {
                        VID = Convert.ToUInt16(MV.Groups[2].Value, 16);
                        PID = Convert.ToUInt16(MV.Groups[4].Value, 16);
                    }
                }
                catch (Exception)
                {
                    VID = 0;
                    PID = 0;
                }
            }

            public string DeviceID { get; private set; }
            public string PnpDeviceID { get; private set; }
            public string Description { get; private set; }
            public UInt16 VID { get; private set; }
            public UInt16 PID { get; private set; }
            public bool USB_Connected { get; set; }
        }

        // =================================================================================================================================
        // Private dictionary and variables
        // =================================================================================================================================
        private ManagementEventWatcher watcherAttach;
        private ManagementEventWatcher watcherDetach;
        private Thread UsbObserverThread;
        private ConcurrentDictionary<string, USBDeviceInfo> ObservedDevicesDictionary;
        private List<string> observationDeviceIDList;
        /// <summary>
        /// One per instance, so a Set wakes this instance's observer thread, and several Sets
        /// before the wait collapse into a single pass.
        /// </summary>
        public  AutoResetEvent usbEventDetected = new AutoResetEvent(false);
        private bool disposed = false;


        private readonly object _UsbObserverThreadCanceledLock = new object();
        private bool _UsbObserverThreadCanceled = false;
        private bool UsbObserverThreadCanceled
        {
            get
            {
                return _UsbObserverThreadCanceled;
            }
            set
            {
                lock(_UsbObserverThreadCanceledLock)
                {
                    _UsbObserverThreadCanceled = value;
                }

            }
        }

        private object observationListLock = new object();
        private object observationStartStopLock = new object();

        private object UsbObservationActiveLock = new object();
        private bool _UsbObservationActive = true;

        private bool UsbObservationActive
        {
            get
            {
                return _UsbObservationActive;
            }
            set
            {
                lock (UsbObservationActiveLock)
                {
                    _UsbObservationActive = value;
                }
            }
        }

        // =================================================================================================================================
        // Public Delegates + Events
        // =================================================================================================================================                

        public delegate void OnObservedDeviceDetachedEventHandler(object sender, UInt16 VID, UInt16 PID);
        private event OnObservedDeviceDetachedEventHandler _OnObservedDeviceDetached                      = null; 
        public  event OnObservedDeviceDetachedEventHandler OnObservedDeviceDetached                       // Public event for detected device removal
        {
            add
            {
                this._OnObservedDeviceDetached += value;
            }
            remove 
            {
                this._OnObservedDeviceDetached -= value;
            }
        }                               

        public delegate void OnObservedDeviceAttachedEventHandler (object sender, UInt16 VID, UInt16 PID);
        private event OnObservedDeviceAttachedEventHandler _OnObservedDeviceAttached                     = null; 
        public  event OnObservedDeviceAttachedEventHandler OnObservedDeviceAttached                      // Public event for detected device appearance
        {
            add
            {
                this._OnObservedDeviceAttached += value;
            }
            remove 
            {
                this._OnObservedDeviceAttached -= value;
            }
        }

        // =================================================================================================================================
        // Public Methods
        // =================================================================================================================================

        public void StartUSBObservation()
        {
            lock(observationStartStopLock)
            {
                // Setting the event starts a pass right away. The stored state is compared with
                // the bus, so changes made while stopped are reported now.
                UsbObservationActive = true;
                usbEventDetected.Set() ;
            }
        }
        public void StopUSBObservation() 
        { 
            lock (observationStartStopLock)
            {
                // The thread still wakes on each signal but skips the query. No events are raised
                // until observation restarts.
                UsbObservationActive = false; 
            }
        }

        public USB_Observer()
        {
            UsbObserverThreadCanceled = false;
            UsbObservationActive = true;

            ObservedDevicesDictionary = new ConcurrentDictionary<string, USBDeviceInfo>();
            
            observationDeviceIDList = new List<string>();

            // Some drivers seems to freeze ManagementObjectSearcher query - that's why UsbObserver thread should  be background
            UsbObserverThread = new Thread(ScanUSBDevices) { Name = "USB Device Observer", IsBackground = true };
            UsbObserverThread.Start();

            // Attach object - new USB object detected
            watcherAttach = new ManagementEventWatcher();
            watcherAttach.EventArrived += new EventArrivedEventHandler(Attaching);
            // EventType 2 is device arrival and 3 is removal. These fire for every device, and the
            // scan decides whether any watched device changed.
            watcherAttach.Query = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2");
            watcherAttach.Start();

            // Detach object - USB object detached
            watcherDetach = new ManagementEventWatcher();
            watcherDetach.EventArrived += new EventArrivedEventHandler(Detaching);
            watcherDetach.Query = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 3");
            watcherDetach.Start();

        }


        /// <summary>
        /// Adds USB device with given VID and PID to observed devices list.
        /// </summary>
        /// <param name="VID"></param>
        /// <param name="PID"></param>
        public void AddObservedDevice(UInt16 VID, UInt16 PID)
        {
            lock (observationListLock)
            {
                string s = "VID_" + (VID.ToString("X4")) + "&PID_" + (PID.ToString("X4"));

                // check if device with specified VID and PID is already on the list
                bool b = false;
                foreach (string item in this.observationDeviceIDList)
                {
                    if (String.Compare(item, s) == 0) b = true;
                }

                if (!b) this.observationDeviceIDList.Add(s);
            }
            // Signals so the new entry is checked against connected devices without waiting for a
            // device change.
            usbEventDetected.Set();
        }

        /// <summary>
        /// Adds device with specified VID (and all PIDs) to observed devices list.
        /// </summary>
        /// <param name="VID"></param>
        public void AddObservedDevice(UInt16 VID)
        {

            lock (observationListLock)
            {
                // The entry ends at "&PID_" so that it matches as a prefix of any PID under this
                // VID.
                string s = "VID_" + (VID.ToString("X4")) + "&PID_";

                // check if device with specified VID is already on the list
                bool b = false;
                foreach (string item in this.observationDeviceIDList)
                {
                    if (String.Compare(item, s) == 0) b = true;
                }

                if (!b) this.observationDeviceIDList.Add(s);
            }
            usbEventDetected.Set();
        }

        /// <summary>
        /// Adds a range USB devices, grouped with common VID but having different PID , to observed devices list.
        /// </summary>
        /// <param name="VID">common VID</param>
        /// <param name="MinPID">minimal PID value</param>
        /// <param name="MaxPID">maximum PID value</param>
        public void AddObservedDeviceRange(UInt16 VID, UInt16 MinPID, UInt16 MaxPID)
        {
            lock (observationListLock)
            {
                // The loop variable is int so that MaxPID = 0xFFFF ends the loop. With MinPID >
                // MaxPID nothing is added. Each new entry is checked against the whole list.
                for (int n = MinPID; n <= MaxPID; n++)
                {
                    string s = "VID_" + (VID.ToString("X4")) + "&PID_" + (n.ToString("X4"));

                    // check if device with specified VID and PID is already on the list
                    bool b = false;
                    foreach (string item in this.observationDeviceIDList)
                    {
                        if (String.Compare(item, s) == 0) b = true;
                    }

                    if (!b) this.observationDeviceIDList.Add(s);

                }
            }
            usbEventDetected.Set();
        }

        /// <summary>
        /// Removes USB device with given VID and PID from observed devices list
        /// </summary>
        /// <param name="VID"></param>
        /// <param name="PID"></param>
        public void RemoveObservedDevice(UInt16 VID, UInt16 PID)
        {
            // Only an exact VID+PID entry is removed. A VID-only entry from AddObservedDevice(VID)
            // does not equal this string.
            lock (observationListLock)
            {
                string s = "VID_" + (VID.ToString("X4")) + "&PID_" + (PID.ToString("X4"));
                // Only the unwatched device is forgotten; the other watched devices keep their
                // state, so they get no second Attached event and their Detached still comes.
                if (this.observationDeviceIDList.Remove(s))
                    foreach (KeyValuePair<string, USBDeviceInfo> m in ObservedDevicesDictionary)
                        if (m.Value.VID == VID && m.Value.PID == PID) ObservedDevicesDictionary.TryRemove(m.Key, out USBDeviceInfo d);
            }
            usbEventDetected.Set();  // trigger event immediately in order to cause updating action as soon as possible
        }

        /// <summary>
        /// Removes range of USB devices from observation list
        /// </summary>
        /// <param name="VID"></param>
        /// <param name="MinPID"></param>
        /// <param name="MaxPID"></param>
        public void RemoveObservedDeviceRange(UInt16 VID, UInt16 MinPID, UInt16 MaxPID)
        {
            lock (observationListLock)
            {
                for (int n = MinPID; n <= MaxPID; n++)
                {
                    string s = "VID_" + (VID.ToString("X4")) + "&PID_" + (n.ToString("X4"));
                    if (this.observationDeviceIDList.Remove(s))
                        foreach (KeyValuePair<string, USBDeviceInfo> m in ObservedDevicesDictionary)
                            if (m.Value.VID == VID && m.Value.PID == n) ObservedDevicesDictionary.TryRemove(m.Key, out USBDeviceInfo d);
                }
            }
            usbEventDetected.Set();
        }

        /// <summary>
        /// Returns number of observed devices conforming to criteria [VID,PID]
        /// </summary>
        /// <param name="VID"></param>
        /// <param name="PID"></param>
        /// <returns></returns>
        public int ObservedDeviceCount(UInt16 VID, UInt16 PID)
        {
            int n = 0;

            // Counts stored entries whether or not they are marked connected, so a watched device
            // that was unplugged is still counted. Each DeviceID counts separately.
            foreach (KeyValuePair<string, USBDeviceInfo> d in ObservedDevicesDictionary)
            {
                if (d.Value.VID == VID && d.Value.PID == PID) n++;
            }

            return n;
        }

        /// <summary>
        /// Returns number of devices connected conforming to criteria [VID,PID]
        /// </summary>
        /// <param name="VID"></param>
        /// <param name="PID"></param>
        /// <returns></returns>
        public int ConnectedDeviceCount(UInt16 VID, UInt16 PID)
        {
            int n = 0;

            string objectValueString = "VID_" + (VID.ToString("X4")) + "&PID_" + (PID.ToString("X4"));

            // Query all USB Devices
            ManagementObjectCollection collection;

            using (var searcher = new ManagementObjectSearcher(@"SELECT * FROM Win32_PnPEntity where DeviceID Like ""USB%"""))
                collection = searcher.Get();

            // Counting connected devices with specified VID and PID
            foreach (var device in collection)
            {
                System.Text.RegularExpressions.Match M = System.Text.RegularExpressions.Regex.Match((string)device.GetPropertyValue("DeviceID"), @"vid_\w{4}\&pid_\w{4}", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (M.Success && M.Groups.Count == 1)
                {
                    if(M.Groups[0].Value.ToUpper().Contains(objectValueString) || M.Groups[0].Value.ToLower().Contains(objectValueString))
                    {
                        n++;
                    }
                }
            }

            return n;
        }

        /// <summary>
        /// Returns number of devices connected conforming to criteria [VID] only (ignores PID code)
        /// </summary>
        /// <param name="VID"></param>
        public int ConnectedDeviceCount(UInt16 VID)
        {
            int n = 0;

            string objectValueString = "VID_" + (VID.ToString("X4")) + "&PID_";

            // Query all USB Devices
            ManagementObjectCollection collection;

            using (var searcher = new ManagementObjectSearcher(@"SELECT * FROM Win32_PnPEntity where DeviceID Like ""USB%"""))
                collection = searcher.Get();

            // Counting connected devices with specified VID
            foreach (var device in collection)
            {
                // Requires "&MI_01", so only the interface-01 entry of a composite device is
                // counted, e.g. "...&MI_01\..." counts and "...&MI_00\..." does not.
                System.Text.RegularExpressions.Match M = System.Text.RegularExpressions.Regex.Match((string)device.GetPropertyValue("DeviceID"), @"VID_\w{4}\&PID_\w{4}\&MI_01", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (M.Success && M.Groups.Count == 1)
                {
                    if (M.Groups[0].Value.ToUpper().Contains(objectValueString) || M.Groups[0].Value.ToLower().Contains(objectValueString))
                    {
                        n++;
                    }
                }
            }

            return n;
        }


        // =================================================================================================================================
        // Private Methods
        // =================================================================================================================================
        private void ScanUSBDevices()
        {
            // In case ManagementObjectSearcher gets frozen, UsbObserverThread can be only stopped by killing the program.
            // This thread should be background, so it won't prevent main program from closing

            do
            {
                // Blocks until a watcher event, a list change, StartUSBObservation or Dispose
                // signals. No scan runs before the first signal, so a new instance scans only once
                // a device is added.
                usbEventDetected.WaitOne();

                // Checked right after waking so that the Set from Dispose ends the thread without
                // another WMI query.
                if (this.UsbObserverThreadCanceled)
                    return;

                if (this.UsbObservationActive)
                {
                    // -------------------------------------------------------------- 
                    // Query all USB devices
                    ManagementObjectCollection collection;

                    // The query runs before observationListLock is taken, so Add and Remove calls
                    // do not wait while WMI is queried.
                    using (var searcher = new ManagementObjectSearcher(@"SELECT * FROM Win32_PnPEntity where DeviceID Like ""USB%"""))
                        collection = searcher.Get();
                    // --------------------------------------------------------------


                    lock (this.observationListLock)
                    {

                        bool founddevice = false;

                        /*
                            Checking, whether device with specified VID and PID is still connected, and update parameters in storage structure accordingly
                        */

                        foreach (KeyValuePair<string, USBDeviceInfo> m in ObservedDevicesDictionary)
                        {
                            founddevice = false;
                            foreach (var device in collection)
                            {
                                string p = (string)device.GetPropertyValue("DeviceID");
                                // An entry counts as present only when its DeviceID is still
                                // listed and it was marked connected. Entries already marked
                                // disconnected stay in the dictionary and are skipped, so Detached
                                // fires once per removal.
                                if (String.Compare(p, m.Value.DeviceID) == 0)
                                {
                                    if (m.Value.USB_Connected == true)
                                    {
                                        founddevice = true;
                                        break;
                                    }
                                }
                            }

                            if (founddevice == false)
                            {
                                if (m.Value.USB_Connected == true)
                                {
                                    m.Value.USB_Connected = false;

                                    // tell device detachment
                                    _OnObservedDeviceDetached?.Invoke(this, m.Value.VID, m.Value.PID);
                                }
                            }
                        }

                        /*
                            Checking, whether other devices appeared, corresponding to objects on observation list.
                            If found, tell appearance.
                        */
                        founddevice = false;
                        // founddevice stays false, so one pass checks every device whose ID
                        // matches a list entry, and each new one is attached in that pass.
                        foreach (var device in collection)
                        {
                            if (!founddevice)
                            {
                                foreach (string item in observationDeviceIDList)
                                {
                                    System.Text.RegularExpressions.Match M = System.Text.RegularExpressions.Regex.Match((string)device.GetPropertyValue("DeviceID"), @"vid_\w{4}\&pid_\w{4}", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                                    if (M.Success && M.Groups.Count == 1)
                                    {
                                        // Entries are built with uppercase "X4" hex and compared
                                        // case-sensitively by Contains. The VID-only entry
                                        // "VID_1234&PID_" is a prefix, so it matches any PID under
                                        // VID 0x1234.
                                        if (M.Groups[0].Value.Contains(item))
                                        {
                                            USBDeviceInfo n = new USBDeviceInfo((string)device.GetPropertyValue("DeviceID"), (string)device.GetPropertyValue("PNPDeviceID"), (string)device.GetPropertyValue("Description"));
                                            n.USB_Connected = true;

                                            // TryAdd fails when this DeviceID is already stored.
                                            // The Attached event is then raised only if the entry
                                            // was marked disconnected, so a reconnect is reported
                                            // once and a device that stays plugged in is not
                                            // reported again.
                                            if (this.ObservedDevicesDictionary.TryAdd(n.DeviceID, n))
                                            {
                                                // tell device appeared
                                                _OnObservedDeviceAttached?.Invoke(this, n.VID, n.PID);
                                            }
                                            else
                                            {
                                                if (this.ObservedDevicesDictionary.TryGetValue((string)device.GetPropertyValue("DeviceID"), out n))
                                                {
                                                    if (!n.USB_Connected)
                                                    {
                                                        // tell device appeared
                                                        _OnObservedDeviceAttached?.Invoke(this, n.VID, n.PID);

                                                        n.USB_Connected = true;
                                                    }
                                                }
                                            }
                                            break;
                                        }
                                    }
                                }

                            }
                            else
                                break;
                        }
                    }
                    collection.Dispose();
                }
                // Signals arriving during this pause leave the event set, so the next WaitOne
                // returns at once and one extra pass covers all of them.
                Thread.Sleep(100);
            } while (!UsbObserverThreadCanceled);
        }



       
        /*
            Here we are defining two methods for USB device hot-plugging events responding.
            Using ManagementEventWatcher. It has event for device added and other event for device removed.
        */

        private void Attaching(object sender, EventArrivedEventArgs e)
        {
            // Runs on a WMI thread and only signals, so all dictionary work stays on the observer
            // thread. After cancel it no longer signals while the watchers are being stopped.
            if (!this.UsbObserverThreadCanceled)
            {
                if (sender == watcherAttach)
                    usbEventDetected.Set();
            }
        }

        private void Detaching(object sender, EventArrivedEventArgs e)
        {
            if (!this.UsbObserverThreadCanceled)
            {
                if (sender == watcherDetach)
                    usbEventDetected.Set();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                try
                {
                    // Repeats until the thread ends. The flag is read after each WaitOne and at
                    // the end of each pass, so a scan or pause in progress finishes first.
                    do
                    {
                        this.StopUSBObservation();
                        this.UsbObserverThreadCanceled = true;
                        usbEventDetected.Set();
                    } while (!UsbObserverThread.Join(TimeSpan.FromMilliseconds(100)));

                } catch (Exception)
                {

                }

                // The thread has ended at this point, so setting these to null cannot be seen by a
                // running scan.
                ObservedDevicesDictionary.Clear();
                ObservedDevicesDictionary = null;
                observationDeviceIDList.Clear();
                observationDeviceIDList = null;

                // detach event watchers
                this.watcherAttach.Stop();
                this.watcherDetach.Stop();

                this.watcherAttach.EventArrived -= new EventArrivedEventHandler(Attaching);
                this.watcherDetach.EventArrived -= new EventArrivedEventHandler(Detaching);

                this.watcherAttach.Dispose();
                this.watcherDetach.Dispose();

                GC.Collect();

                disposed = true;
            }
        }

        ~USB_Observer()
        {
            Dispose(false);
        }
    }
}
