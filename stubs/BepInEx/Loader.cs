// Plain stand-in of the BepInEx loader written for this project: plugin attributes and loading, paths, log sources.
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; protected set; }
        public string Name { get; protected set; }
        public Version Version { get; protected set; }
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out var v) ? v : null;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        /// <summary>
        /// The GUID is ignored here, so no dependency is recorded or checked; BepInEx's attribute
        /// keeps it as DependencyGUID for the loader.
        /// </summary>
        public BepInDependency(string DependencyGUID) { }
    }

    public class PluginInfo
    {
        /// <summary>
        /// Only Metadata is kept; BepInEx's PluginInfo also carries the plugin's location and
        /// instance.
        /// </summary>
        public BepInPlugin Metadata { get; internal set; }
    }

    public static class Paths
    {
        static string s_Root;
        public static string BepInExRootPath
        {
            get { return s_Root ?? Path.Combine(Environment.CurrentDirectory, "BepInEx"); }
            set { s_Root = value; }
        }
        public static string ConfigPath { get { return Path.Combine(BepInExRootPath, "config"); } }
    }

    // The plugin gets its metadata, log source and config file when it is made, so they exist in Awake.
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var meta = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            if (meta == null) throw new InvalidOperationException("Plugin type " + GetType().FullName + " has no [BepInPlugin] attribute");
            Info = new PluginInfo
            {
                Metadata = meta
            };
            Logger = BepInEx.Logging.Logger.CreateLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), false, meta);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        static GameObject s_Manager;

        // Loads one plugin type as the loader does: a component on the manager object (its Awake runs), then the config is saved.
        public static BaseUnityPlugin LoadPlugin(Type pluginType)
        {
            if (pluginType == null || !typeof(BaseUnityPlugin).IsAssignableFrom(pluginType))
                throw new ArgumentException("Not a plugin type: " + pluginType);
            var meta = (BepInPlugin)Attribute.GetCustomAttribute(pluginType, typeof(BepInPlugin));
            if (meta == null) throw new ArgumentException("Plugin type " + pluginType.FullName + " has no [BepInPlugin] attribute");
            if (s_Manager == null)
            {
                s_Manager = new GameObject("BepInEx_Manager");
            }
            var log = BepInEx.Logging.Logger.CreateLogSource("BepInEx");
            log.LogInfo("Loading [" + meta.Name + " " + meta.Version + "]");
            var plugin = (BaseUnityPlugin)s_Manager.AddComponent(pluginType);
            plugin.Config.Save();
            return plugin;
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// Only Error, Warning and Info exist here, at BepInEx's values; BepInEx also defines Fatal,
    /// Message, Debug and others, with matching LogFatal, LogMessage and LogDebug methods on
    /// ManualLogSource.
    /// </summary>
    [Flags]
    public enum LogLevel { Error = 2, Warning = 4, Info = 16 }

    public static class Logger
    {
        // Every line written by a log source, in the form it is printed.
        public static List<string> History { get; } = new List<string>();

        static Logger()
        {
            EngineLoop.OnReset += () => { lock (History) History.Clear(); };
            // The engine's own log goes into the same log, as the loader's Unity log listener does.
            var unity = new ManualLogSource("Unity Log");
            Application.logMessageReceived += (text, stack, type) =>
                unity.Log(type == LogType.Warning ? LogLevel.Warning : type == LogType.Log ? LogLevel.Info : LogLevel.Error, text);
        }

        public static ManualLogSource CreateLogSource(string sourceName) { return new ManualLogSource(sourceName); }

        internal static void Write(LogLevel level, string source, object data)
        {
            string line = "[" + level + ":" + source + "] " + data;
            lock (History) History.Add(line);
            Console.WriteLine(line);
        }
    }

    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public void Log(LogLevel level, object data) { Logger.Write(level, SourceName, data); }
        public void LogError(object data) { Log(LogLevel.Error, data); }
        public void LogWarning(object data) { Log(LogLevel.Warning, data); }
        public void LogInfo(object data) { Log(LogLevel.Info, data); }
    }
}
