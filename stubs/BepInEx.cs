// Stand-in of the mod loader: a plain replacement with only the members that the plugin, the
// example and the tests call: the plugin attribute and base class, the config file, the log and
// the loading of plugins.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            // The config path rests on the working directory here, which the tests change each
            // run; BepInEx takes its config folder from its own install path instead.
            Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }
    }

    public static class Chainloader
    {
        /// <summary>
        /// Creates each plugin of the assembly on a GameObject of its own, then calls its Awake and
        /// then its Start, as the engine does.
        /// </summary>
        public static void LoadPlugins(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes().Where(type => type.GetCustomAttribute<BepInPlugin>() != null))
            {
                Component plugin = new GameObject(type.FullName).AddComponent(type);
                foreach (string message in new[] { "Awake", "Start" })
                {
                    MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    method?.Invoke(plugin, BindingFlags.DoNotWrapExceptions, null, null, null);
                }
            }
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        /// <summary>
        /// Only a getter here; in BepInEx the value can also be set, which saves the file.
        /// </summary>
        public T Value { get; }

        internal ConfigEntry(T value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// Keeps the file's lines as "Key = Value" under "[Section]" headers. Values of keys that are
    /// not bound yet are kept, so that rewriting the file loses no edit.
    /// </summary>
    public class ConfigFile
    {
        private class Setting
        {
            public string section;
            public string key;
            public string value;
            public string description;
            public string defaultValue;
        }

        private readonly string path;
        private readonly List<Setting> settings = new List<Setting>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path))
            {
                return;
            }
            string section = "";
            foreach (string line in File.ReadAllLines(path).Select(line => line.Trim()))
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                }
                else if (!line.StartsWith("#") && line.Contains('='))
                {
                    string[] parts = line.Split('=', 2);
                    settings.Add(new Setting { section = section, key = parts[0].Trim(), value = parts[1].Trim() });
                }
            }
        }

        /// <summary>
        /// Each call returns a new entry, whereas BepInEx hands back the entry already bound for
        /// the same section and key.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            Setting setting = settings.Find(found => found.section == section && found.key == key);
            if (setting == null)
            {
                setting = new Setting { section = section, key = key };
                settings.Add(setting);
            }
            T value = defaultValue;
            try
            {
                value = (T)Convert.ChangeType(setting.value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
            }
            setting.value = Convert.ToString(value, CultureInfo.InvariantCulture);
            setting.description = description;
            setting.defaultValue = Convert.ToString(defaultValue, CultureInfo.InvariantCulture);
            Save();
            return new ConfigEntry<T>(value);
        }

        /// <summary>
        /// The written file lacks BepInEx's plugin header and its "# Setting type" lines.
        /// </summary>
        private void Save()
        {
            var lines = new List<string>();
            foreach (IGrouping<string, Setting> section in settings.GroupBy(setting => setting.section))
            {
                lines.Add($"[{section.Key}]");
                foreach (Setting setting in section)
                {
                    lines.Add("");
                    if (setting.description != null)
                    {
                        lines.Add("## " + setting.description);
                        lines.Add("# Default value: " + setting.defaultValue);
                    }
                    lines.Add($"{setting.key} = {setting.value}");
                }
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogWarning(object data)
        {
            Log("Warning", data);
        }

        public void LogError(object data)
        {
            Log("Error", data);
        }

        private void Log(string level, object data)
        {
            // Writes straight to the console; BepInEx passes log events on to its log listeners.
            Console.WriteLine($"[{level,-7}:{sourceName}] {data}");
        }
    }
}
