// Stand-in for the BepInEx mod loader: the plug-in attributes, BaseUnityPlugin with its config file and its log.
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
    /// <summary>
    /// Imitates the BepInEx plug-in attributes, BaseUnityPlugin, its config file and its log, which
    /// here prints to the console.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public string Version { get; } = Version;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInProcess(string ProcessName) : Attribute
    {
        public string ProcessName { get; } = ProcessName;
    }

    public static class Paths
    {
        public static string ConfigPath = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource(string name)
    {
        public void LogInfo(object data) => Console.WriteLine($"[Info: {name}] {data}");
        public void LogError(object data) => Console.WriteLine($"[Error: {name}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> stored = new();
        private readonly List<(string Section, string Key, Func<object> Value)> entries = new();
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigFile(string path)
        {
            this.path = path;
            var section = "";
            if (File.Exists(path))
                foreach (var line in File.ReadAllLines(path).Select(line => line.Trim()))
                    if (line.StartsWith('[')) section = line.Trim('[', ']');
                    else if (line.Split('=', 2) is [var key, var value]) stored[section + "." + key.Trim()] = value.Trim();
        }

        /// <summary>
        /// Description and acceptable values are ignored, so unlike BepInEx a value outside an
        /// AcceptableValueRange is not clamped.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            var entry = new ConfigEntry<T>(this, defaultValue);
            try { if (stored.TryGetValue(section + "." + key, out var text)) entry.value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
            catch (FormatException) { }
            entries.Add((section, key, () => entry.Value));
            return entry;
        }

        /// <summary>
        /// Writes bare key = value lines per section, without the description and default-value
        /// comments that BepInEx writes.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, entries.GroupBy(entry => entry.Section).SelectMany(section =>
                section.Select(entry => entry.Key + " = " + Convert.ToString(entry.Value(), CultureInfo.InvariantCulture)).Prepend("[" + section.Key + "]")));
        }
    }

    public sealed class ConfigEntry<T>(ConfigFile file, T defaultValue)
    {
        internal T value = defaultValue;
        public T Value { get => value; set { this.value = value; if (file.SaveOnConfigSet) file.Save(); } }
    }

    public sealed class ConfigDescription(string description, AcceptableValueBase acceptableValues)
    {
        public string Description { get; } = description;
        public AcceptableValueBase AcceptableValues { get; } = acceptableValues;
    }

    public abstract class AcceptableValueBase { }

    public sealed class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase
    {
        public T MinValue { get; } = minValue;
        public T MaxValue { get; } = maxValue;
    }
}
