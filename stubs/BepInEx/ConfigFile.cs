// Stand-in for BepInEx's configuration file (BepInEx.Configuration.ConfigFile): a .cfg file of
// "[section]" headers, "## description" and "# ..." comment lines and "key = value" lines. Bind returns
// an entry holding the file's value when the file has the key (clamped by the acceptable values),
// otherwise the default, and rewrites the file with every bound entry. Keys found in the file but not
// (yet) bound are kept and written back unchanged.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Logging;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        internal static readonly ManualLogSource ConfigLog = new ManualLogSource("BepInEx");

        private readonly BepInPlugin _owner;

        // Bound entries, in order of first bind.
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        // Values read from the file whose key is not bound, in file order.
        private readonly List<(ConfigDefinition Definition, string Value)> _unbound = new List<(ConfigDefinition, string)>();

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata = null)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            _owner = ownerMetadata;
            if (File.Exists(ConfigFilePath))
            {
                Read();
            }
            else if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        /// <summary>The entry already bound to this section and key, else a new one holding the file's value or the default.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var definition = new ConfigDefinition(section, key);
            ConfigEntryBase bound = _entries.Find(entry => entry.Definition == definition);
            if (bound != null) return (ConfigEntry<T>)bound;

            var created = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
            _entries.Add(created);
            int read = _unbound.FindIndex(value => value.Definition == definition);
            if (read >= 0)
            {
                string text = _unbound[read].Value;
                _unbound.RemoveAt(read);
                created.SetSerializedValue(text);
            }
            Save();
            return created;
        }

        /// <summary>Writes every bound entry, then the unbound keys read from the file, section by section.</summary>
        public void Save()
        {
            var text = new StringBuilder();
            if (_owner != null)
            {
                text.AppendLine("## Settings file was created by plugin " + _owner.Name + " v" + _owner.Version);
                text.AppendLine("## Plugin GUID: " + _owner.GUID);
                text.AppendLine();
            }
            foreach (string section in _entries.Select(entry => entry.Definition.Section).Concat(_unbound.Select(value => value.Definition.Section)).Distinct())
            {
                text.AppendLine("[" + section + "]");
                text.AppendLine();
                foreach (ConfigEntryBase entry in _entries.Where(entry => entry.Definition.Section == section))
                {
                    foreach (string line in entry.DescriptionLines()) text.AppendLine(line);
                    text.AppendLine(entry.Definition.Key + " = " + entry.GetSerializedValue());
                    text.AppendLine();
                }
                foreach (var value in _unbound.Where(value => value.Definition.Section == section))
                {
                    text.AppendLine(value.Definition.Key + " = " + value.Value);
                    text.AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        // Keeps the file's key = value lines for the binds to come; comments and blank lines are skipped.
        private void Read()
        {
            string section = null;
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.Length == 0 || line.StartsWith('#'))
                {
                    continue;
                }
                if (line.StartsWith('[') && line.EndsWith(']'))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (equals < 0 || section == null)
                {
                    ConfigLog.LogWarning("Ignoring line \"" + line + "\" of " + ConfigFilePath + ".");
                }
                else
                {
                    var definition = new ConfigDefinition(section, line.Substring(0, equals).Trim());
                    _unbound.RemoveAll(value => value.Definition == definition);
                    _unbound.Add((definition, line.Substring(equals + 1).Trim()));
                }
            }
        }
    }
}
