// Stand-in for System.Management (WMI) on Linux, where Mono's own throws NotImplementedException:
// the queries the service makes, answered from this machine.
//   Win32_PnPEntity: one row per file in the folder PRITANO_DEVICES names, each file a JSON
//     object {"DeviceID": ..., "Name": ...} that the box stand-in writes while it is plugged in.
//   Win32_DeviceChangeEvent: EventType 2 (arrival) or 3 (removal) when such a file comes or goes.
//   Win32_Process WHERE ParentProcessID=n: the children of process n, read from /proc.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementScope
    {
    }

    public class SelectQuery
    {
        public string QueryString { get; }
        public SelectQuery(string queryString) { QueryString = queryString; }
    }

    public class WqlEventQuery
    {
        public string QueryString { get; }
        public WqlEventQuery(string queryString) { QueryString = queryString; }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;
        public ManagementObject(Dictionary<string, object> properties) { this.properties = properties; }
        public object this[string propertyName] => properties.TryGetValue(propertyName, out object value) ? value : null;
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;
        public ManagementObjectCollection(List<ManagementObject> objects) { this.objects = objects; }
        public IEnumerator GetEnumerator() => objects.GetEnumerator();
    }

    public class ManagementObjectSearcher
    {
        private static readonly Regex Query = new Regex(@"FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*=\s*(\S+))?", RegexOptions.IgnoreCase);
        private readonly string query;

        public ManagementObjectSearcher(string queryString) { query = queryString; }
        public ManagementObjectSearcher(string scope, string queryString) { query = queryString; }

        public ManagementObjectCollection Get()
        {
            Match match = Query.Match(query);
            switch (match.Groups[1].Value.ToLowerInvariant())
            {
                case "win32_pnpentity":
                    return new ManagementObjectCollection(Devices.Entries().Select(entry => new ManagementObject(entry)).ToList());
                case "win32_process":
                    int parent = int.Parse(match.Groups[3].Value);
                    return new ManagementObjectCollection(ChildProcesses(parent).Select(pid => new ManagementObject(new Dictionary<string, object> { { "ProcessID", pid } })).ToList());
                default:
                    throw new ManagementException("Not supported here: " + query);
            }
        }

        /// <summary>
        /// The fourth field of /proc/PID/stat, after the parenthesised name, is the parent's id.
        /// </summary>
        private static IEnumerable<int> ChildProcesses(int parent)
        {
            foreach (string folder in Directory.GetDirectories("/proc"))
            {
                if (!int.TryParse(Path.GetFileName(folder), out int pid))
                {
                    continue;
                }
                string stat;
                try
                {
                    stat = File.ReadAllText(Path.Combine(folder, "stat"));
                }
                catch (IOException)
                {
                    continue;
                }
                string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
                if (int.Parse(fields[1]) == parent)
                {
                    yield return pid;
                }
            }
        }
    }

    public class EventArrivedEventArgs : EventArgs
    {
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    /// <summary>
    /// Watches the device entries every 500 ms for arrivals (EventType 2) or removals (3).
    /// </summary>
    public class ManagementEventWatcher : IDisposable
    {
        private readonly int eventType;
        private Timer timer;
        private int count;

        public event EventArrivedEventHandler EventArrived;

        public ManagementEventWatcher(WqlEventQuery query)
        {
            eventType = int.Parse(Regex.Match(query.QueryString, @"EventType\s*=\s*(\d+)").Groups[1].Value);
        }

        public void Start()
        {
            count = Devices.Entries().Count;
            timer = new Timer(state => Check(), null, 500, 500);
        }

        private void Check()
        {
            int now = Devices.Entries().Count;
            bool changed = eventType == 2 ? now > count : now < count;
            count = now;
            if (changed)
            {
                EventArrived?.Invoke(this, new EventArrivedEventArgs());
            }
        }

        public void Stop() => timer?.Dispose();
        public void Dispose() => Stop();
    }

    internal static class Devices
    {
        public static List<Dictionary<string, object>> Entries()
        {
            string folder = Environment.GetEnvironmentVariable("PRITANO_DEVICES");
            var entries = new List<Dictionary<string, object>>();
            if (folder == null || !Directory.Exists(folder))
            {
                return entries;
            }
            foreach (string file in Directory.GetFiles(folder, "*.json"))
            {
                try
                {
                    entries.Add(Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file)));
                }
                catch (Exception)
                {
                    // A file half written or just removed is read at the next look.
                }
            }
            return entries;
        }
    }
}
