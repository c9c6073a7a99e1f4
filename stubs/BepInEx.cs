/*
 * Stand-in for the BepInEx mod loader, which cannot run here. Config keeps its entries in memory:
 * Bind returns the entry already bound under a section and key, so a host can set a value before
 * Awake as a user would in the config file. Logger writes to the standard output. Chainloader
 * plays the loader's part: it sends a plugin Unity's messages by name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute { public BepInPlugin(string guid, string name, string version) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute { public BepInDependency(string guid, string minimumVersion) { } }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public Configuration.ConfigFile Config { get; } = new Configuration.ConfigFile();
        protected Logging.ManualLogSource Logger { get; } = new Logging.ManualLogSource();
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigEntry<T> { public T Value { get; set; } }

    public sealed class ConfigFile
    {
        readonly Dictionary<string, object> entries = new Dictionary<string, object>();

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (!entries.TryGetValue(section + "." + key, out object entry))
                entries[section + "." + key] = entry = new ConfigEntry<T> { Value = defaultValue };
            return (ConfigEntry<T>)entry;
        }

        /// <summary>The entries live in memory only, so there is no file to write.</summary>
        public void Save() { }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public void LogInfo(object data) { System.Console.WriteLine("[Info] " + data); }
        public void LogWarning(object data) { System.Console.WriteLine("[Warning] " + data); }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>Calls the plugin's method of that name, as Unity does for Awake, LateUpdate,
        /// OnGUI and OnDestroy.</summary>
        public static void Send(BaseUnityPlugin plugin, string message)
        {
            MethodInfo method = plugin.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try { method?.Invoke(plugin, null); }
            catch (TargetInvocationException error) { ExceptionDispatchInfo.Capture(error.InnerException).Throw(); }
        }
    }
}
