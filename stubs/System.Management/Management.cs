// Stand-in for Windows' management service (WMI) behind System.Management, which Mono does not
// implement. It has only the members this product calls, and answers from this machine:
// Win32_LogicalDisk from its drives, CIM_OperatingSystem from /proc/meminfo and
// Win32_ComputerSystem from the signed-in user.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// A WQL query of the form "select * from Class [where Property=Value]".
    /// </summary>
    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; set; }
    }

    /// <summary>
    /// Runs an ObjectQuery against the classes the stand-in knows.
    /// </summary>
    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly Regex Wql = new Regex(@"^\s*select\s+\*\s+from\s+(\w+)(\s+where\s+(\w+)\s*=\s*'?([^']*?)'?)?\s*$", RegexOptions.IgnoreCase);
        private readonly ObjectQuery _query;

        public ManagementObjectSearcher(ObjectQuery query)
        {
            _query = query;
        }

        public ManagementObjectCollection Get()
        {
            Match match = Wql.Match(_query.QueryString);
            if (!match.Success)
            {
                throw new ArgumentException("Invalid query: " + _query.QueryString);
            }

            List<ManagementObject> found = new List<ManagementObject>();
            foreach (ManagementObject obj in ManagementClass.Instances(match.Groups[1].Value))
            {
                if (!match.Groups[2].Success || string.Equals(Convert.ToString(obj[match.Groups[3].Value]), match.Groups[4].Value, StringComparison.OrdinalIgnoreCase))
                {
                    found.Add(obj);
                }
            }
            return new ManagementObjectCollection(found);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The instances a query or a class returned.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// One instance and its property values, typed as WMI types them.
    /// </summary>
    public class ManagementObject
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName]
        {
            get { return GetPropertyValue(propertyName); }
            internal set { _properties[propertyName] = value; }
        }

        public object GetPropertyValue(string propertyName)
        {
            return _properties[propertyName];
        }
    }

    /// <summary>
    /// A management class by name, with its instances on this machine.
    /// </summary>
    public class ManagementClass
    {
        private readonly string _className;

        public ManagementClass(string path)
        {
            _className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(Instances(_className));
        }

        internal static List<ManagementObject> Instances(string className)
        {
            List<ManagementObject> instances = new List<ManagementObject>();
            switch (className.ToLowerInvariant())
            {
                case "win32_logicaldisk":
                    foreach (DriveInfo drive in DriveInfo.GetDrives())
                    {
                        ManagementObject disk = new ManagementObject();
                        // DriveType numbers its values as Win32_LogicalDisk does: 3 is a local disk.
                        disk["DriveType"] = (uint)drive.DriveType;
                        try
                        {
                            disk["Size"] = (ulong)drive.TotalSize;
                            disk["FreeSpace"] = (ulong)drive.AvailableFreeSpace;
                        }
                        catch (Exception)
                        {
                            disk["Size"] = null;
                            disk["FreeSpace"] = null;
                        }
                        instances.Add(disk);
                    }
                    break;
                case "cim_operatingsystem":
                    ManagementObject os = new ManagementObject();
                    os["TotalVisibleMemorySize"] = MemInfoKilobytes("MemTotal");
                    os["FreePhysicalMemory"] = MemInfoKilobytes("MemAvailable");
                    instances.Add(os);
                    break;
                case "win32_computersystem":
                    ManagementObject computer = new ManagementObject();
                    computer["Username"] = System.Environment.UserDomainName + @"\" + System.Environment.UserName;
                    instances.Add(computer);
                    break;
            }
            return instances;
        }

        /// <summary>
        /// Reads a "Name:   123 kB" line of /proc/meminfo.
        /// </summary>
        private static object MemInfoKilobytes(string name)
        {
            foreach (string line in File.ReadAllLines("/proc/meminfo"))
            {
                string[] parts = line.Split(new char[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length > 1 && parts[0] == name)
                {
                    return ulong.Parse(parts[1]);
                }
            }
            return null;
        }
    }
}
