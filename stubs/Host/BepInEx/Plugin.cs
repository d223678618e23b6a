/* Stand-in for the BepInEx plugin loader (IL2CPP flavour): plugin base, attribute, config (with the values of the plugin's .cfg file) and logging. */
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public partial class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public string Version { get; } = Version;
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract partial class BasePlugin
    {
        /// <summary>
        /// The source is always named Plugin here, whereas BepInEx names a plugin's log source
        /// after the plugin's name.
        /// </summary>
        public ManualLogSource Log { get; } = Logger.CreateLogSource("Plugin");

        private ConfigFile m_config;

        /// <summary>The plugin's settings, read from BepInEx/config/&lt;GUID&gt;.cfg under the working directory when that file exists.</summary>
        public ConfigFile Config => m_config ??= new(Path.Combine("BepInEx", "config", GetType().GetCustomAttributes(typeof(BepInPlugin), false).OfType<BepInPlugin>().FirstOrDefault()?.GUID + ".cfg"));

        public abstract void Load();

        public virtual bool Unload() => false;

        /// <summary>Adds a behaviour on a hidden object that lives as long as the game.</summary>
        public T AddComponent<T>() where T : UnityEngine.MonoBehaviour, new()
        {
            var host = new UnityEngine.GameObject(GetType().Name);
            UnityEngine.Object.DontDestroyOnLoad(host);
            return host.AddComponent<T>();
        }
    }
}

namespace BepInEx.Logging
{
    public static partial class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);
    }

    public partial class ManualLogSource(string sourceName)
    {
        public string SourceName { get; } = sourceName;

        /// <summary>
        /// Writes straight to the console, whereas BepInEx hands each entry to its registered log
        /// listeners.
        /// </summary>
        private void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");

        public void LogInfo(object data) => Write("Info", data);
        public void LogMessage(object data) => Write("Message", data);
        public void LogDebug(object data) => Write("Debug", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);
    }
}

namespace BepInEx.Configuration
{
    /// <summary>Holds settings in memory by section and key.</summary>
    public partial class ConfigFile
    {
        private readonly Dictionary<(string, string), object> m_entries = new();
        /// <summary>The "Key = Value" lines of the file, by their "[Section]".</summary>
        private readonly Dictionary<(string, string), string> m_saved = new();

        public ConfigFile(string path = null)
        {
            string section = "";
            foreach (string line in path != null && File.Exists(path) ? File.ReadAllLines(path) : [])
                if (line.Trim() is ['[', .. var name, ']']) section = name;
                else if (line.IndexOf('=') is > 0 and int eq && !line.TrimStart().StartsWith('#')) m_saved[(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description = null)
        {
            // Entries live only in memory here and nothing is written back to the .cfg file,
            // whereas BepInEx saves the file when it binds a new entry.
            if (!m_entries.TryGetValue((section, key), out object entry))
                m_entries[(section, key)] = entry = new ConfigEntry<T>(defaultValue, description)
                {
                    Value = m_saved.TryGetValue((section, key), out string saved) ? (T)Convert.ChangeType(saved, typeof(T), System.Globalization.CultureInfo.InvariantCulture) : defaultValue
                };
            return (ConfigEntry<T>)entry;
        }
    }

    public partial class ConfigEntry<T>(T defaultValue, string description)
    {
        public T Value { get; set; } = defaultValue;
        public T DefaultValue { get; } = defaultValue;
        public string Description { get; } = description;
    }
}
