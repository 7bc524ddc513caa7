// Stand-in for the BepInEx IL2CPP loader that hosts the plug-in inside the game: plug-in
// attributes, BasePlugin, the chainloader's plug-in list, a console log and an ini-style config
// file. The host (example/, tests/) fills IL2CPPChainloader.Instance and points Paths.ConfigPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The version argument is dropped here; the real attribute keeps it as its Version.
        /// </summary>
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            SoftDependency = 2,
        }

        /// <summary>
        /// Both arguments are ignored here; the real attribute keeps the GUID and flags it is
        /// given.
        /// </summary>
        public BepInDependency(string guid, DependencyFlags flags) { }
    }

    public static class Paths
    {
        /// <summary>Folder of the plug-ins' .cfg files; each plug-in's file is named by its GUID.</summary>
        public static string ConfigPath = Path.Combine(Environment.CurrentDirectory, "config");
    }
}

namespace BepInEx.Bootstrap
{
    public abstract class BaseChainloader
    {
        /// <summary>Loaded plug-ins keyed by GUID.</summary>
        public Dictionary<string, object> Plugins { get; } = new Dictionary<string, object>();
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public class IL2CPPChainloader : BepInEx.Bootstrap.BaseChainloader
    {
        public static IL2CPPChainloader Instance { get; set; }
    }

    public abstract class BasePlugin
    {
        protected BasePlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>();
            Log = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"));
        }

        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        public abstract void Load();

        public virtual bool Unload() => false;
    }
}

namespace BepInEx.Unity.IL2CPP.Configuration
{
    /// <summary>Keys written "LeftControl + F5": the modifiers, then the main key.</summary>
    public struct KeyboardShortcut
    {
        private readonly KeyCode[] _modifiers;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            _modifiers = modifiers;
        }

        public KeyCode MainKey { get; }

        /// <summary>True on the frame the main key goes down while every modifier is held.</summary>
        public bool IsDown() =>
            Input.GetKeyDown(MainKey) && (_modifiers ?? Array.Empty<KeyCode>()).All(Input.GetKey);

        public override string ToString() =>
            string.Join(" + ", (_modifiers ?? Array.Empty<KeyCode>()).Append(MainKey));

        public static KeyboardShortcut Parse(string text)
        {
            var keys = text.Split('+').Select(k => Enum.Parse<KeyCode>(k.Trim())).ToArray();
            return new KeyboardShortcut(keys[^1], keys[..^1]);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _source;

        public ManualLogSource(string source) => _source = source;

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{_source}] {data}");

        public void LogWarning(object data) => Console.WriteLine($"[Warning:{_source}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        private readonly ConfigFile _file;
        private T _value;

        internal ConfigEntry(ConfigFile file, T defaultValue, T value)
        {
            _file = file;
            DefaultValue = defaultValue;
            _value = value;
        }

        public event EventHandler SettingChanged;

        public object DefaultValue { get; }

        public T Value
        {
            get => _value;
            set
            {
                if (Equals(_value, value))
                    return;
                _value = value;
                _file.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override string ToString() =>
            _value is KeyboardShortcut ? _value.ToString() : Convert.ToString(_value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// "[Section]" lines and "Key = Value" lines. Bind reads the file's value; every change of a
    /// Value writes the whole file again.
    /// </summary>
    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<(string Section, string Key), string> _read = new Dictionary<(string, string), string>();
        private readonly Dictionary<(string Section, string Key), object> _entries = new Dictionary<(string, string), object>();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path))
                return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2);
                else if (eq > 0 && !line.StartsWith("#"))
                    _read[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        /// <summary>
        /// Unlike BepInEx, this stub writes nothing when binding, so the file first appears on a
        /// changed Value. It also never writes the description, and binding a key again replaces
        /// the entry rather than returning the existing one.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            T value = defaultValue;
            if (_read.TryGetValue((section, key), out string text))
            {
                try
                {
                    value = typeof(T) == typeof(KeyboardShortcut)
                        ? (T)(object)KeyboardShortcut.Parse(text)
                        : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    Console.WriteLine($"[Warning:Config] {section}.{key}: \"{text}\" unreadable, default used.");
                }
            }
            var entry = new ConfigEntry<T>(this, defaultValue, value);
            _entries[(section, key)] = entry;
            return entry;
        }

        internal void Save()
        {
            var values = new Dictionary<(string Section, string Key), string>(_read);
            foreach (var e in _entries)
                values[e.Key] = e.Value.ToString();
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            using var w = new StreamWriter(_path);
            foreach (var section in values.GroupBy(v => v.Key.Section).OrderBy(g => g.Key))
            {
                w.WriteLine($"[{section.Key}]");
                foreach (var v in section)
                    w.WriteLine($"{v.Key.Key} = {v.Value}");
                w.WriteLine();
            }
        }
    }
}
