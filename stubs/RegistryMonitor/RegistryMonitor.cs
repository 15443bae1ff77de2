/* Small working replacement for the WMI registry watcher library, on System.Management. */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace RegistryMonitor
{
    /// <summary>
    /// A watcher on one WMI registry event query in root\default. The key paths go into the query
    /// as they come, already escaped for WQL.
    /// </summary>
    public abstract class RegistryChange
    {
        private readonly ManagementEventWatcher _watcher;

        protected RegistryChange(string eventClass, string hive, string condition)
        {
            string query = String.Format("SELECT * FROM {0} WHERE Hive='{1}' AND ({2})", eventClass, hive, condition);
            _watcher = new ManagementEventWatcher(new ManagementScope(@"root\default"), new WqlEventQuery(query));
            _watcher.EventArrived += (sender, e) => OnEventArrived(e.NewEvent);
        }

        /* One condition for each name, joined by OR */
        protected static string AnyOf(string property, IEnumerable<string> names)
        {
            return String.Join(" OR ", names.Select(name => property + "='" + name + "'"));
        }

        protected abstract void OnEventArrived(ManagementBaseObject newEvent);

        public void Start()
        {
            _watcher.Start();
        }

        public void Stop()
        {
            _watcher.Stop();
        }
    }

    public class RegistryKeyChangeData
    {
        public long TIME_CREATED;
        public string Hive;
        public string KeyPath;
    }

    public class RegistryKeyChangedEventArgs : EventArgs
    {
        public RegistryKeyChangeData RegistryKeyChangeData { get; set; }
    }

    /// <summary>
    /// Reports a change to any of the keys or anything under them.
    /// </summary>
    public class RegistryKeyChange : RegistryChange
    {
        public event EventHandler<RegistryKeyChangedEventArgs> RegistryKeyChanged;

        public RegistryKeyChange(string hive, List<string> keyPaths)
            : base("RegistryTreeChangeEvent", hive, AnyOf("RootPath", keyPaths))
        {
        }

        protected override void OnEventArrived(ManagementBaseObject newEvent)
        {
            RegistryKeyChanged?.Invoke(this, new RegistryKeyChangedEventArgs
            {
                RegistryKeyChangeData = new RegistryKeyChangeData
                {
                    TIME_CREATED = Convert.ToInt64(newEvent["TIME_CREATED"]),
                    Hive = (string)newEvent["Hive"],
                    KeyPath = (string)newEvent["RootPath"]
                }
            });
        }
    }

    public class RegistryValueChangeData
    {
        public long TIME_CREATED;
        public string Hive;
        public string KeyPath;
        public string ValueName;
    }

    public class RegistryValueChangedEventArgs : EventArgs
    {
        public RegistryValueChangeData RegistryValueChangeData { get; set; }
    }

    /// <summary>
    /// Reports a change to any of the named values of one key.
    /// </summary>
    public class RegistryValueChange : RegistryChange
    {
        public event EventHandler<RegistryValueChangedEventArgs> RegistryValueChanged;

        public RegistryValueChange(string hive, string keyPath, List<string> valueNames)
            : base("RegistryValueChangeEvent", hive, "KeyPath='" + keyPath + "' AND (" + AnyOf("ValueName", valueNames) + ")")
        {
        }

        protected override void OnEventArrived(ManagementBaseObject newEvent)
        {
            RegistryValueChanged?.Invoke(this, new RegistryValueChangedEventArgs
            {
                RegistryValueChangeData = new RegistryValueChangeData
                {
                    TIME_CREATED = Convert.ToInt64(newEvent["TIME_CREATED"]),
                    Hive = (string)newEvent["Hive"],
                    KeyPath = (string)newEvent["KeyPath"],
                    ValueName = (string)newEvent["ValueName"]
                }
            });
        }
    }
}
