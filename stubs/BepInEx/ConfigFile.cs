// Stand-in for BepInEx's configuration file (BepInEx.Configuration.ConfigFile): a .cfg file of
// "[section]" headers, "## description" and "# ..." comment lines and "key = value" lines. Bind returns
// an entry holding the file's value when the file has the key (clamped by the acceptable values),
// otherwise the default, and rewrites the file with every bound entry. Keys found in the file but not
// (yet) bound are kept and written back unchanged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Logging;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        /// <summary>Where the configuration system reports values it cannot read.</summary>
        internal static readonly ManualLogSource ConfigLog = new ManualLogSource("BepInEx");

        private readonly object _sync = new object();

        // Bound entries, in order of first bind.
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entriesByDefinition =
            new Dictionary<ConfigDefinition, ConfigEntryBase>();

        // Values read from the file whose key is not bound, in file order.
        private readonly List<ConfigDefinition> _orphanOrder = new List<ConfigDefinition>();
        private readonly Dictionary<ConfigDefinition, string> _orphans = new Dictionary<ConfigDefinition, string>();

        // While above zero, changed values do not save the file (reading the file, binding).
        private int _suspendSave;

        public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null)
        {
        }

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            if (string.IsNullOrEmpty(configPath))
            {
                throw new ArgumentException("A config file needs a path.", nameof(configPath));
            }
            ConfigFilePath = Path.GetFullPath(configPath);
            OwnerMetadata = ownerMetadata;
            if (File.Exists(ConfigFilePath))
            {
                Reload();
            }
            else if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }

        /// <summary>The plug-in that owns the file (named in its header), or null.</summary>
        public BepInPlugin OwnerMetadata { get; }

        /// <summary>When true (the default), binding an entry or changing a value rewrites the file.</summary>
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            return Bind(new ConfigDefinition(section, key), defaultValue, configDescription);
        }

        /// <summary>
        /// The entry for this section and key: the one already bound if any (it must have the same type),
        /// else a new one whose value is the file's (clamped) when the file has the key, else the default.
        /// </summary>
        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            if (configDefinition == null)
            {
                throw new ArgumentNullException(nameof(configDefinition));
            }
            lock (_sync)
            {
                ConfigEntryBase existing;
                if (_entriesByDefinition.TryGetValue(configDefinition, out existing))
                {
                    ConfigEntry<T> typed = existing as ConfigEntry<T>;
                    if (typed == null)
                    {
                        throw new ArgumentException("Setting " + configDefinition + " is already bound as "
                            + existing.SettingType.Name + ", not " + typeof(T).Name + ".");
                    }
                    return typed;
                }

                ConfigEntry<T> entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
                _entries.Add(entry);
                _entriesByDefinition.Add(configDefinition, entry);

                string fileValue;
                if (_orphans.TryGetValue(configDefinition, out fileValue))
                {
                    _orphans.Remove(configDefinition);
                    _orphanOrder.Remove(configDefinition);
                    _suspendSave++;
                    try
                    {
                        entry.SetSerializedValue(fileValue);
                    }
                    finally
                    {
                        _suspendSave--;
                    }
                }

                if (SaveOnConfigSet)
                {
                    Save();
                }
                return entry;
            }
        }

        /// <summary>Writes every bound entry, then the unbound keys read from the file.</summary>
        public void Save()
        {
            lock (_sync)
            {
                List<string> sections = new List<string>();
                foreach (ConfigEntryBase entry in _entries)
                {
                    if (!sections.Contains(entry.Definition.Section))
                    {
                        sections.Add(entry.Definition.Section);
                    }
                }
                foreach (ConfigDefinition orphan in _orphanOrder)
                {
                    if (!sections.Contains(orphan.Section))
                    {
                        sections.Add(orphan.Section);
                    }
                }

                StringBuilder text = new StringBuilder();
                if (OwnerMetadata != null)
                {
                    text.AppendLine("## Settings file was created by plugin " + OwnerMetadata.Name
                        + (OwnerMetadata.Version != null ? " v" + OwnerMetadata.Version : string.Empty));
                    text.AppendLine("## Plugin GUID: " + OwnerMetadata.GUID);
                    text.AppendLine();
                }
                foreach (string section in sections)
                {
                    text.AppendLine("[" + section + "]");
                    text.AppendLine();
                    foreach (ConfigEntryBase entry in _entries.Where(e => e.Definition.Section == section))
                    {
                        foreach (string line in entry.DescriptionLines())
                        {
                            text.AppendLine(line);
                        }
                        text.AppendLine(entry.Definition.Key + " = " + entry.GetSerializedValue());
                        text.AppendLine();
                    }
                    foreach (ConfigDefinition orphan in _orphanOrder.Where(d => d.Section == section))
                    {
                        text.AppendLine(orphan.Key + " = " + _orphans[orphan]);
                        text.AppendLine();
                    }
                }

                string directory = Path.GetDirectoryName(ConfigFilePath);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                File.WriteAllText(ConfigFilePath, text.ToString(), new UTF8Encoding(false));
            }
        }

        /// <summary>
        /// Reads the file again: bound entries take the file's values (raising SettingChanged when they
        /// change; the file is not rewritten), other keys are kept for later binds. Keys missing from the
        /// file leave their entries as they are.
        /// </summary>
        public void Reload()
        {
            lock (_sync)
            {
                _orphans.Clear();
                _orphanOrder.Clear();
                _suspendSave++;
                try
                {
                    foreach (KeyValuePair<ConfigDefinition, string> pair in ReadFile(ConfigFilePath))
                    {
                        ConfigEntryBase entry;
                        if (_entriesByDefinition.TryGetValue(pair.Key, out entry))
                        {
                            entry.SetSerializedValue(pair.Value);
                        }
                        else
                        {
                            if (!_orphans.ContainsKey(pair.Key))
                            {
                                _orphanOrder.Add(pair.Key);
                            }
                            _orphans[pair.Key] = pair.Value;
                        }
                    }
                }
                finally
                {
                    _suspendSave--;
                }
            }
        }

        /// <summary>Called by an entry whose value changed.</summary>
        internal void OnEntryValueChanged(ConfigEntryBase entry)
        {
            lock (_sync)
            {
                if (SaveOnConfigSet && _suspendSave == 0)
                {
                    Save();
                }
            }
        }

        /// <summary>The key = value lines of a file, in order, with their sections; comments and blank lines skipped.</summary>
        private static List<KeyValuePair<ConfigDefinition, string>> ReadFile(string path)
        {
            List<KeyValuePair<ConfigDefinition, string>> values = new List<KeyValuePair<ConfigDefinition, string>>();
            string section = null;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }
                if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int equals = line.IndexOf('=');
                if (equals < 0 || section == null)
                {
                    ConfigLog.LogWarning("Ignoring line \"" + line + "\" of " + path
                        + (equals < 0 ? ": it is not of the form key = value." : ": it comes before any [section]."));
                    continue;
                }
                string key = line.Substring(0, equals).Trim();
                string value = line.Substring(equals + 1).Trim();
                ConfigDefinition definition;
                try
                {
                    definition = new ConfigDefinition(section, key);
                }
                catch (ArgumentException e)
                {
                    ConfigLog.LogWarning("Ignoring line \"" + line + "\" of " + path + ": " + e.Message);
                    continue;
                }
                values.Add(new KeyValuePair<ConfigDefinition, string>(definition, value));
            }
            return values;
        }
    }
}
