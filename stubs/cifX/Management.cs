// Stand-in for the System.Management WMI query that cifXDriver makes (WMI is a Windows service
// Mono does not implement): "SELECT * FROM Win32_PnPEntity" lists the simulated cifX card's device
// unless CIFX_DEVICE is "absent"; other queries find nothing.
using System;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementScope
    {
        public ManagementScope(string path)
        {
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; private set; }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        public ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string name]
        {
            // A property the object lacks gives null in this stub, unlike System.Management, which
            // throws ManagementException.
            get { object value; return properties.TryGetValue(name, out value) ? value : null; }
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly ObjectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            var found = new ManagementObjectCollection();
            if (query.QueryString.EndsWith("FROM Win32_PnPEntity", StringComparison.OrdinalIgnoreCase) &&
                Environment.GetEnvironmentVariable("CIFX_DEVICE") != "absent")
            {
                found.Add(new ManagementObject(new Dictionary<string, object> { { "Name", "cifX Communication Interface" } }));
            }
            return found;
        }

        public void Dispose()
        {
        }
    }
}
