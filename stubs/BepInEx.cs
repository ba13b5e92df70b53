// Stand-in for BepInEx, the plugin loader: the plugin attributes, the base class that gives a
// plugin its logger and config, the config kept in memory (a range clamps what is set), and the
// log written to the console.
using System;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public readonly string Name;
        /// <summary>
        /// GUID and Version are dropped; BepInEx's attribute keeps them too.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) { this.Name = Name; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1 }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin() => Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; } = new ConfigFile();
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>
        /// Section and key are ignored: each call makes a new entry holding the default, while
        /// BepInEx returns the entry already bound to that key, with any value saved in its config
        /// file.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null) =>
            new ConfigEntry<T>(configDescription) { Value = defaultValue };
    }

    public class ConfigEntry<T>
    {
        private T _value;
        private readonly ConfigDescription Description;
        public ConfigEntry(ConfigDescription description) { Description = description; }

        public T Value
        {
            get => _value;
            set => _value = Description?.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
        }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags) =>
            AcceptableValues = acceptableValues;
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T MinValue, MaxValue;
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }
        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string SourceName;
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public void LogInfo(object data) => Log("Info", data);
        public void LogError(object data) => Log("Error", data);
        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
    }
}
