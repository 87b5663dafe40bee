// Stand-in for BepInEx, the plug-in loader: its config folder, plug-in attributes, console logging,
// the .cfg file and the IL2CPP plug-in base class.
using BepInEx.Configuration;
using BepInEx.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace BepInEx
{
    public static class Paths
    {
        /// <summary>
        /// Settable here so the host can point it at its own folder, whereas in BepInEx the loader
        /// sets it from the game's root folder.
        /// </summary>
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin(string guid, string name, string version) : Attribute
    {
        public string GUID { get; } = guid;
        public string Name { get; } = name;
        public string Version { get; } = version;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency(string dependencyGuid) : Attribute
    {
        public string DependencyGUID { get; } = dependencyGuid;
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string sourceName)
    {
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{sourceName}] {data}");
        public void LogError(object data) => Console.WriteLine($"[Error  :{sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntryBase(string description)
    {
        public string Description { get; } = description;
        internal virtual object BoxedValue => null;
    }

    public class ConfigEntry<T>(T value, string description) : ConfigEntryBase(description)
    {
        public T Value { get; set; } = value;
        internal override object BoxedValue => Value;
    }

    /// <summary>
    /// Entries bound by the plug-in, and values read from the file that nothing has bound yet, in
    /// file order.
    /// </summary>
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<(string Section, string Key), ConfigEntryBase> entries = [];

        public ConfigFile(string path, bool saveOnInit)
        {
            this.path = path;
            if (File.Exists(path))
            {
                string section = "", description = null;
                foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
                {
                    if (line.StartsWith("##")) description = line[2..].Trim();
                    else if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
                    else if (!line.StartsWith('#') && line.Split('=', 2) is [var key, var value])
                    {
                        entries[(section, key.Trim())] = new ConfigEntry<string>(value.Trim(), description);
                        description = null;
                    }
                }
            }
            if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(TryGetEntry(section, key, out ConfigEntry<T> read) ? read.Value : defaultValue, description);
            entries[(section, key)] = entry;
            Save();
            return entry;
        }

        /// <summary>
        /// Also finds and converts values that were read from the file but never bound, whereas in
        /// BepInEx only bound entries are found.
        /// </summary>
        public bool TryGetEntry<T>(string section, string key, out ConfigEntry<T> entry)
        {
            entries.TryGetValue((section, key), out var found);
            entry = found as ConfigEntry<T>;
            if (entry == null && found != null)
                entry = new ConfigEntry<T>((T)Convert.ChangeType(found.BoxedValue, typeof(T), CultureInfo.InvariantCulture), found.Description);
            return entry != null;
        }

        /// <summary>
        /// Writes only each entry's description and value, with no header or type and default-value
        /// lines as BepInEx writes. It keeps sections in the order their entries were added,
        /// whereas BepInEx sorts them by name.
        /// </summary>
        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            var lines = new List<string>();
            foreach (var section in entries.GroupBy(e => e.Key.Section))
            {
                lines.Add($"[{section.Key}]");
                foreach (var (name, entry) in section)
                {
                    if (entry.Description != null) lines.Add($"## {entry.Description}");
                    lines.Add($"{name.Key} = {(entry.BoxedValue is bool b ? (b ? "true" : "false") : entry.BoxedValue)}");
                    lines.Add("");
                }
            }
            File.WriteAllLines(path, lines);
        }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        protected BasePlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Log = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), false);
        }

        public abstract void Load();

        public virtual bool Unload() => false;
    }
}
