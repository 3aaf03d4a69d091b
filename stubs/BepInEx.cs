// Stand-in for the BepInEx plugin loader, which cannot be had here: the attributes, the plugin base
// class with its config file and log, and a loader that creates a plugin from its DLL. Not BepInEx's
// code; written from the plugin's calls.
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

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }
    }

    public class PluginInfo
    {
        public string Location { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Info = new PluginInfo { Location = GetType().Assembly.Location };
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", metadata.GUID + ".cfg"));
        }
    }

    /// <summary>The loader: creates each plugin of a DLL on a manager object, which runs its Awake.</summary>
    public static class Chainloader
    {
        public static List<BaseUnityPlugin> LoadPlugins(string dllPath)
        {
            var manager = new GameObject("BepInEx_Manager");
            // Every plugin type in the DLL is added in the order reflection returns, and
            // BepInDependency is never read. BepInEx sorts plugins by their dependencies and does
            // not load a plugin whose hard dependency is missing.
            return Assembly.LoadFrom(dllPath).GetTypes()
                .Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null)
                .Select(t => (BaseUnityPlugin)manager.AddComponent(t))
                .ToList();
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;
        public ManualLogSource(string sourceName) => this.sourceName = sourceName;
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    /// <summary>A config file of "[Section]" and "Key = Value" lines; a bound entry takes its value from it.</summary>
    public class ConfigFile
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public ConfigFile(string path)
        {
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && line.Contains("="))
                {
                    int eq = line.IndexOf('=');
                    values[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
        }

        /// <summary>
        /// The description is ignored and nothing is ever written to the file. With its default
        /// settings, BepInEx saves each bound entry with its default value and description.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T> { Value = defaultValue };
            if (values.TryGetValue(section + "." + key, out string text))
            {
                try { entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (FormatException) { Debug.LogWarning($"Config {section}.{key}: '{text}' is not a {typeof(T).Name}, using {defaultValue}"); }
            }
            return entry;
        }
    }
}
