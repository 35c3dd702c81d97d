/*
 * Stand-in for WMI (System.Management), whose Mono build throws NotImplementedException.
 * A RegistryValueChangeEvent watcher polls the named value through the registry's 32-bit view
 * and raises EventArrived when it changes; other event queries never fire. A Win32_Printer
 * search lists the installed printers, all online.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;

namespace System.Management
{
    public class WqlEventQuery
    {
        public WqlEventQuery(string queryOrEventClassName) { QueryString = queryOrEventClassName; }
        public string QueryString { get; }
        public TimeSpan GroupWithinInterval { get; set; }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value) { Name = name; Value = value; }
        public string Name { get; }
        public object Value { get; }
    }

    public class ManagementBaseObject
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// A property name the object lacks gives null here, whereas the real indexer throws a
        /// ManagementException.
        /// </summary>
        public object this[string propertyName] => values.TryGetValue(propertyName, out var v) ? v : null;
        public IEnumerable<PropertyData> Properties
        {
            get { foreach (var p in values) yield return new PropertyData(p.Key, p.Value); }
        }
    }

    public class ManagementObject : ManagementBaseObject { }

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent) { NewEvent = newEvent; }
        public ManagementBaseObject NewEvent { get; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class ManagementEventWatcher : IDisposable
    {
        public static int PollMilliseconds = 500;
        private readonly WqlEventQuery query;
        private Timer timer;
        private string keyPath, valueName, last;

        public ManagementEventWatcher(WqlEventQuery query) { this.query = query; }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            // KeyPath must come before ValueName for this pattern to match, and Hive is not
            // checked; WQL accepts the conditions in any order.
            var m = Regex.Match(query.QueryString, @"FROM\s+RegistryValueChangeEvent\b.*KeyPath\s*=\s*'(?<k>[^']*)'.*ValueName\s*=\s*'(?<v>[^']*)'", RegexOptions.IgnoreCase);
            if (!m.Success) return;
            keyPath = m.Groups["k"].Value.Replace(@"\\", @"\").Replace(@"\WOW6432Node", string.Empty);
            valueName = m.Groups["v"].Value;
            last = Read();
            // The value is polled, so a change shows up only up to PollMilliseconds later, and a
            // change undone between two polls raises nothing; GroupWithinInterval is ignored.
            timer = new Timer(_ => Poll(), null, PollMilliseconds, PollMilliseconds);
        }

        public void Stop() { timer?.Dispose(); timer = null; }

        public void Dispose() { Stop(); }

        private string Read()
        {
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            // The trailing separator gives this poll a key handler of its own in Mono's registry, whose
            // close would otherwise drop the one that another thread holds open under the same name.
            using (var key = hklm.OpenSubKey(keyPath + @"\"))
            {
                if (key == null) return null;
                // the name as asked first, else in any case, as RegistryHelper.ReadRegKey reads it
                string[] names = key.GetValueNames();
                string name = Array.IndexOf(names, valueName) >= 0 ? valueName : Array.Find(names, n => string.Equals(n, valueName, StringComparison.OrdinalIgnoreCase));
                return name == null ? null : Convert.ToString(key.GetValue(name));
            }
        }

        private void Poll()
        {
            string now;
            try { now = Read(); } catch { return; }
            if (now == last) return;
            last = now;
            var e = new ManagementBaseObject();
            e.values["Hive"] = "HKEY_LOCAL_MACHINE";
            e.values["KeyPath"] = keyPath;
            e.values["ValueName"] = valueName;
            EventArrived?.Invoke(this, new EventArrivedEventArgs(e));
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> items;
        internal ManagementObjectCollection(List<ManagementObject> items) { this.items = items; }
        public int Count => items.Count;
        public IEnumerator GetEnumerator() => items.GetEnumerator();
        public void Dispose() { }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string query;
        public ManagementObjectSearcher(string queryString) { query = queryString; }

        public ManagementObjectCollection Get()
        {
            var list = new List<ManagementObject>();
            // A WHERE clause other than Name LIKE still matches the FROM part, so every printer is
            // listed unfiltered, where WMI would apply the clause.
            var m = Regex.Match(query, @"FROM\s+Win32_Printer(\s+WHERE\s+Name\s+LIKE\s+'(?<n>(\\.|[^'])*)')?", RegexOptions.IgnoreCase);
            if (!m.Success) return new ManagementObjectCollection(list);
            string like = m.Groups["n"].Success ? Regex.Unescape(m.Groups["n"].Value) : null;
            foreach (string name in PrinterSettings.InstalledPrinters)
            {
                if (like != null && !Regex.IsMatch(name, "^" + Regex.Escape(like).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase))
                    continue;
                var printer = new ManagementObject();
                printer.values["Name"] = name;
                printer.values["WorkOffline"] = false;
                list.Add(printer);
            }
            return new ManagementObjectCollection(list);
        }

        public void Dispose() { }
    }
}
