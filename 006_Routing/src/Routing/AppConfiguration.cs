using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Routing
{
    /// <summary>
    /// Settings kept in the registry under the key that the host hands to Initialise
    /// (ApplicationKey, a full key name that starts with the hive and ends with a backslash).
    /// Each section is a subkey of it. Values are stored as invariant text and read back into the
    /// type of the default. Off Windows there is no registry, so the values are kept in memory for
    /// the life of the process.
    /// </summary>
    internal static class AppConfiguration
    {
        private static readonly Dictionary<string, object> memoryStore = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal static string ApplicationKey { get; set; }

        internal static string Current => ApplicationKey;

        internal static string MainSettings => ApplicationKey + "Settings";

        internal static string SettingsKey => ApplicationKey + "Layers";

        internal static string SettingsFile => ApplicationKey + "Display";

        internal static string CalculationSettings => ApplicationKey + "Pricing";

        internal static string RoutingSection => ApplicationKey + "Routing";

        internal static string UserKey => ApplicationKey + "User";

        internal static string UserSettingsReader => UserKey;

        internal static string UserSettingsWriter => UserKey;

        #region Reads

        internal static bool GetBool(string key, string name, bool defaultValue) => ReadAs(key, name, defaultValue);

        internal static bool GetValue(string key, string name, bool defaultValue) => ReadAs(key, name, defaultValue);

        internal static bool Read(string key, string name, bool defaultValue) => ReadAs(key, name, defaultValue);

        internal static bool ReadBool(string key, string name, bool defaultValue) => ReadAs(key, name, defaultValue);

        internal static bool ReadEntry(string key, string name, bool defaultValue) => ReadAs(key, name, defaultValue);

        internal static string GetValue(string key, string name, string defaultValue) => ReadAs(key, name, defaultValue);

        internal static string Read(string key, string name, string defaultValue) => ReadAs(key, name, defaultValue);

        internal static string ReadValue(string key, string name, string defaultValue) => ReadAs(key, name, defaultValue);

        internal static string GetSetting(string key, string name, string defaultValue) => ReadAs(key, name, defaultValue);

        internal static double GetDouble(string key, string name, double defaultValue) => ReadAs(key, name, defaultValue);

        internal static double GetNumber(string key, string name, double defaultValue) => ReadAs(key, name, defaultValue);

        internal static double ReadDouble(string key, string name, double defaultValue) => ReadAs(key, name, defaultValue);

        internal static int ReadInt32(string key, string name, int defaultValue) => ReadAs(key, name, defaultValue);

        #endregion

        #region Writes

        internal static void SetBool(string key, string name, bool value) => WriteRaw(key, name, value);

        internal static void SetValue(string key, string name, object value) => WriteRaw(key, name, value);

        internal static void Write(string key, string name, object value) => WriteRaw(key, name, value);

        internal static void WriteBool(string key, string name, bool value) => WriteRaw(key, name, value);

        internal static void WriteEntry(string key, string name, bool value) => WriteRaw(key, name, value);

        internal static void WriteValue(string key, string name, object value) => WriteRaw(key, name, value);

        internal static void SetNumber(string key, string name, double value) => WriteRaw(key, name, value);

        internal static void WriteDouble(string key, string name, double value) => WriteRaw(key, name, value);

        internal static void WriteInt32(string key, string name, int value) => WriteRaw(key, name, value);

        #endregion

        /// <summary>
        /// True when the subkey exists under the given root key.
        /// </summary>
        internal static bool RegistryKeyExists(string subKey, RegistryKey root)
        {
            using (RegistryKey key = root.OpenSubKey(subKey))
            {
                return key != null;
            }
        }

        /// <summary>
        /// Writes a value as its own registry type (an int becomes a DWORD) under a full key name.
        /// </summary>
        internal static void SetRegistryValue(string keyName, string name, object value)
        {
            Registry.SetValue(keyName, name, value);
        }

        /// <summary>
        /// A missing key or value gives the default.
        /// </summary>
        private static T ReadAs<T>(string key, string name, T defaultValue)
        {
            object value = ReadRaw(key, name);
            if (value == null)
            {
                return defaultValue;
            }
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        private static object ReadRaw(string key, string name)
        {
            if (!OperatingSystem.IsWindows())
            {
                lock (memoryStore)
                {
                    memoryStore.TryGetValue(key + "\\" + name, out object value);
                    return value;
                }
            }
            return Registry.GetValue(key, name, null);
        }

        private static void WriteRaw(string key, string name, object value)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (!OperatingSystem.IsWindows())
            {
                lock (memoryStore)
                {
                    memoryStore[key + "\\" + name] = text;
                }
                return;
            }
            Registry.SetValue(key, name, text);
        }
    }
}
