// Stand-in for System.Management's object query (WMI), which does not run off Windows: answers
// "SELECT * FROM Win32_PnPEntity WHERE DeviceID LIKE "..."" with one entry per device attached to
// the SimulatedUsbBus (DeviceID and PNPDeviceID like USB\VID_2225&PID_3212\<serial>, Description).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using WellaVan.Simulation.Usb;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly Dictionary<String, object> properties;

        internal ManagementObject(Dictionary<String, object> properties)
        {
            this.properties = properties;
        }

        public object GetPropertyValue(String propertyName)
        {
            return properties[propertyName];
        }
    }

    public class ManagementObjectCollection : IDisposable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator<ManagementObject> GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly String queryString;

        public ManagementObjectSearcher(String queryString)
        {
            this.queryString = queryString;
        }

        /// <summary>
        /// LIKE takes % for any run of characters and _ for one, ignoring case.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            Match m = Regex.Match(queryString, @"FROM\s+Win32_PnPEntity\s+WHERE\s+DeviceID\s+LIKE\s+""([^""]*)""\s*$", RegexOptions.IgnoreCase);
            if (!m.Success) throw new NotSupportedException("Not simulated: " + queryString);

            Regex deviceID = new Regex("^" + Regex.Escape(m.Groups[1].Value).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase);

            return new ManagementObjectCollection(SimulatedUsbBus.Devices
                .Where(d => deviceID.IsMatch(d.PnpDeviceID))
                .Select(d => new ManagementObject(new Dictionary<String, object>
                {
                    { "DeviceID", d.PnpDeviceID },
                    { "PNPDeviceID", d.PnpDeviceID },
                    { "Description", d.Product }
                }))
                .ToList());
        }

        public void Dispose()
        {
        }
    }
}
