/* Small working replacement for the host maker's helper library: the registry and the log. */
using System;
using System.IO;
using System.Security.Principal;
using Microsoft.Win32;

namespace TsDotNetLib
{
    /// <summary>
    /// Registry access under HKEY_LOCAL_MACHINE and HKEY_USERS.
    /// </summary>
    public static class Registry
    {
        /* The current Windows user's SID, the key of that user under HKEY_USERS */
        public static readonly string user_sid = WindowsIdentity.GetCurrent().User.Value;

        public static bool ValueExistsLM(string keyPath, string valueName)
        {
            using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath))
            {
                return key != null && key.GetValue(valueName) != null;
            }
        }

        public static void SetValueUDword(string sid, string keyPath, string valueName, int value)
        {
            // CreateSubKey opens the key, or creates it when it is missing.
            using (RegistryKey key = Microsoft.Win32.Registry.Users.CreateSubKey(sid + "\\" + keyPath))
            {
                key.SetValue(valueName, value, RegistryValueKind.DWord);
            }
        }

        public static object CheckU(string sid, string keyPath, string valueName)
        {
            // Null when the key or the value is missing.
            using (RegistryKey key = Microsoft.Win32.Registry.Users.OpenSubKey(sid + "\\" + keyPath))
            {
                return key == null ? null : key.GetValue(valueName);
            }
        }
    }

    public enum LogType
    {
        ERROR
    }

    /// <summary>
    /// A log file, one line an entry.
    /// </summary>
    public class Log
    {
        private readonly string _path;
        private readonly string _name;

        public Log(string path, string name)
        {
            _path = path;
            _name = name;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        }

        public static void LogWrite(Log log, LogType type, string function, string message)
        {
            /* No log when logging is off */
            if (log == null)
                return;
            lock (log)
            {
                File.AppendAllText(log._path, String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}: {4}{5}",
                    DateTime.Now, type, log._name, function, message, Environment.NewLine));
            }
        }
    }
}
