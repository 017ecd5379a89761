// Stand-in for WMI (System.Management), which Mono does not implement: only the members that
// src/WebGalbeRex.cs calls. Win32_NetworkAdapterConfiguration is answered from this machine's
// network interfaces; any other class throws. Dispose has nothing to release: no COM objects are held.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace System.Management
{
    public class ManagementClass : IDisposable
    {
        private readonly string path;

        public ManagementClass(string path)
        {
            this.path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            if (!string.Equals(path, "Win32_NetworkAdapterConfiguration", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("WMI stand-in has no class " + path);

            var adapters = new List<ManagementObject>();
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                // In this stub IPEnabled is true when the interface is up. In WMI it is true when
                // TCP/IP is bound and enabled on the adapter, whatever the link state.
                bool ipEnabled = adapter.OperationalStatus == OperationalStatus.Up;
                var adapterObject = new ManagementObject();
                adapterObject.Properties.Add("IPEnabled", ipEnabled);
                adapterObject.Properties.Add("IPAddress", ipEnabled
                    ? adapter.GetIPProperties().UnicastAddresses.Select(a => a.Address.ToString()).ToArray()
                    : null);
                adapterObject.Properties.Add("MACAddress",
                    string.Join(":", adapter.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2"))));
                adapters.Add(adapterObject);
            }
            return new ManagementObjectCollection(adapters);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject : IDisposable
    {
        public PropertyDataCollection Properties { get; } = new PropertyDataCollection();

        public object this[string propertyName]
        {
            get { return Properties[propertyName].Value; }
        }

        public void Dispose()
        {
        }
    }

    public class PropertyDataCollection
    {
        // Property names are case-insensitive, as in WMI.
        private readonly Dictionary<string, PropertyData> properties =
            new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);

        public PropertyData this[string propertyName]
        {
            // In this stub an unknown name throws KeyNotFoundException from the dictionary, where
            // System.Management throws a ManagementException.
            get { return properties[propertyName]; }
        }

        internal void Add(string propertyName, object value)
        {
            properties[propertyName] = new PropertyData { Value = value };
        }
    }

    public class PropertyData
    {
        public object Value { get; internal set; }
    }
}
