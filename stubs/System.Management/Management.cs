// Stand-in for System.Management (WMI), which exists only on Windows. It serves instances from the
// text file that the environment variable WMI_DATA names: one instance a line, written as
// <class path or query, as the code passes it>|<Property>=<Value>|...
// No file or no matching line gives no instances; a property not on the line reads null.
// "True" and "False" read as bool; every other value reads as a string.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> values;

        internal ManagementBaseObject(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public object this[string propertyName]
        {
            get
            {
                object value;
                return values.TryGetValue(propertyName, out value) ? value : null;
            }
        }

        public PropertyDataCollection Properties
        {
            get { return new PropertyDataCollection(this); }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(Dictionary<string, object> values)
            : base(values)
        {
        }
    }

    public class PropertyDataCollection
    {
        private readonly ManagementBaseObject owner;

        internal PropertyDataCollection(ManagementBaseObject owner)
        {
            this.owner = owner;
        }

        public PropertyData this[string propertyName]
        {
            get { return new PropertyData(owner[propertyName]); }
        }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> instances = new List<ManagementObject>();

        /// <summary>
        /// Reads the instances of one class path or query from the WMI_DATA file.
        /// </summary>
        internal ManagementObjectCollection(string source)
        {
            string file = Environment.GetEnvironmentVariable("WMI_DATA");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] fields = line.Split('|');
                if (fields[0] != source)
                    continue;
                Dictionary<string, object> values = new Dictionary<string, object>();
                for (int i = 1; i < fields.Length; i++)
                {
                    int separator = fields[i].IndexOf('=');
                    if (separator < 0)
                        continue;
                    string value = fields[i].Substring(separator + 1);
                    bool flag;
                    values[fields[i].Substring(0, separator)] = bool.TryParse(value, out flag) ? flag : value;
                }
                instances.Add(new ManagementObject(values));
            }
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(instances);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public class ManagementObjectEnumerator : IEnumerator
        {
            private readonly List<ManagementObject> instances;
            private int index = -1;

            internal ManagementObjectEnumerator(List<ManagementObject> instances)
            {
                this.instances = instances;
            }

            public ManagementBaseObject Current
            {
                get { return instances[index]; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                return ++index < instances.Count;
            }

            public void Reset()
            {
                index = -1;
            }
        }
    }

    public class ManagementClass : IDisposable
    {
        private readonly string path;

        public ManagementClass(string path)
        {
            this.path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(path);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(query);
        }
    }
}
