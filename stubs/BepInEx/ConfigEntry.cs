// Stand-in for BepInEx's configuration entries (BepInEx.Configuration): ConfigDefinition (section and
// key), ConfigDescription (text, acceptable values, tags), ConfigEntryBase and ConfigEntry<T> (a bound
// setting whose Value is clamped by its acceptable values, saved to its file and announced through
// SettingChanged when it changes), and the text conversion of setting values (invariant culture).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace BepInEx.Configuration
{
    /// <summary>Where a setting sits in its file: [Section] then Key = value.</summary>
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public ConfigDefinition(string section, string key)
        {
            CheckName(section, "section", "[]");
            CheckName(key, "key", "=[]");
            if (key.StartsWith("#", StringComparison.Ordinal))
            {
                throw new ArgumentException("A config key cannot start with '#': \"" + key + "\".");
            }
            Section = section;
            Key = key;
        }

        public string Section { get; }

        public string Key { get; }

        public bool Equals(ConfigDefinition other)
        {
            return other != null && Section == other.Section && Key == other.Key;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ConfigDefinition);
        }

        public override int GetHashCode()
        {
            return Section.GetHashCode() * 31 + Key.GetHashCode();
        }

        public override string ToString()
        {
            return Section + "." + Key;
        }

        private static void CheckName(string name, string what, string forbidden)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("A config " + what + " cannot be empty.");
            }
            if (name.Trim() != name)
            {
                throw new ArgumentException("A config " + what + " cannot start or end with white space: \"" + name + "\".");
            }
            if (name.IndexOfAny(("\r\n\t" + forbidden).ToCharArray()) >= 0)
            {
                throw new ArgumentException("A config " + what + " cannot contain line breaks, tabs or any of "
                    + forbidden + ": \"" + name + "\".");
            }
        }
    }

    /// <summary>What the file says about a setting, the rule its values follow, and free tags for other tools.</summary>
    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description ?? string.Empty;
            AcceptableValues = acceptableValues;
            Tags = tags ?? new object[0];
        }

        public static ConfigDescription Empty
        {
            get { return new ConfigDescription(string.Empty); }
        }

        public string Description { get; }

        /// <summary>The rule on the values, or null when any value goes.</summary>
        public AcceptableValueBase AcceptableValues { get; }

        public object[] Tags { get; }
    }

    /// <summary>A bound setting, without its type.</summary>
    public abstract class ConfigEntryBase
    {
        protected internal ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType,
            object defaultValue, ConfigDescription description)
        {
            if (definition == null)
            {
                throw new ArgumentNullException(nameof(definition));
            }
            if (settingType == null)
            {
                throw new ArgumentNullException(nameof(settingType));
            }
            if (!ConfigValueConverter.CanConvert(settingType))
            {
                throw new ArgumentException("Settings of type " + settingType.FullName + " are not supported.");
            }
            description = description ?? ConfigDescription.Empty;
            if (description.AcceptableValues != null && !settingType.IsAssignableFrom(description.AcceptableValues.ValueType))
            {
                throw new ArgumentException("The acceptable values of " + definition + " are for "
                    + description.AcceptableValues.ValueType.Name + ", not " + settingType.Name + ".");
            }
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }

        public ConfigDefinition Definition { get; }

        public ConfigDescription Description { get; }

        public Type SettingType { get; }

        public object DefaultValue { get; }

        /// <summary>The value, boxed; setting it behaves as setting ConfigEntry&lt;T&gt;.Value.</summary>
        public abstract object BoxedValue { get; set; }

        /// <summary>Raised after the value has changed (and the file has been saved).</summary>
        public event EventHandler SettingChanged;

        /// <summary>The value as written in the file (invariant culture).</summary>
        public string GetSerializedValue()
        {
            return ConfigValueConverter.ToText(BoxedValue, SettingType);
        }

        /// <summary>Sets the value from its text in the file; text that does not parse is logged and ignored.</summary>
        public void SetSerializedValue(string value)
        {
            object parsed;
            try
            {
                parsed = ConfigValueConverter.FromText(value, SettingType);
            }
            catch (Exception e)
            {
                ConfigFile.ConfigLog.LogWarning("The value \"" + value + "\" of setting \"" + Definition
                    + "\" could not be read as " + SettingType.Name + " and is ignored (" + e.Message + ").");
                return;
            }
            BoxedValue = parsed;
        }

        /// <summary>The value brought into the acceptable values, if the description sets any.</summary>
        protected T ClampValue<T>(T value)
        {
            AcceptableValueBase acceptable = Description.AcceptableValues;
            if (acceptable == null)
            {
                return value;
            }
            return (T)acceptable.Clamp(value);
        }

        /// <summary>Saves the file (if it saves on every set) and raises SettingChanged.</summary>
        protected void OnSettingChanged(object sender)
        {
            if (ConfigFile != null)
            {
                ConfigFile.OnEntryValueChanged(this);
            }
            EventHandler handler = SettingChanged;
            if (handler != null)
            {
                handler(sender, EventArgs.Empty);
            }
        }

        /// <summary>The comment lines the file shows above the entry.</summary>
        internal IEnumerable<string> DescriptionLines()
        {
            List<string> lines = new List<string>();
            if (Description.Description.Length > 0)
            {
                foreach (string line in Description.Description.Replace("\r\n", "\n").Split('\n'))
                {
                    lines.Add("## " + line);
                }
            }
            lines.Add("# Setting type: " + SettingType.Name);
            lines.Add("# Default value: " + ConfigValueConverter.ToText(DefaultValue, SettingType));
            if (Description.AcceptableValues != null)
            {
                lines.Add(Description.AcceptableValues.ToDescriptionString());
            }
            else if (SettingType.IsEnum)
            {
                lines.Add("# Acceptable values: " + string.Join(", ", Enum.GetNames(SettingType)));
                if (SettingType.IsDefined(typeof(FlagsAttribute), false))
                {
                    lines.Add("# Several values can be combined, separated by commas.");
                }
            }
            return lines;
        }
    }

    /// <summary>A bound setting of type T.</summary>
    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _typedValue;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, typeof(T), defaultValue, description)
        {
            _typedValue = ClampValue(defaultValue);
        }

        /// <summary>
        /// The current value. Setting it clamps it through the acceptable values; when that changes the
        /// value, the file is saved and SettingChanged is raised.
        /// </summary>
        public T Value
        {
            get
            {
                return _typedValue;
            }
            set
            {
                T clamped = ClampValue(value);
                if (EqualityComparer<T>.Default.Equals(_typedValue, clamped))
                {
                    return;
                }
                _typedValue = clamped;
                OnSettingChanged(this);
            }
        }

        public override object BoxedValue
        {
            get { return Value; }
            set { Value = (T)value; }
        }

        public override string ToString()
        {
            return Definition + " = " + GetSerializedValue();
        }
    }

    /// <summary>Text form of setting values in the file: invariant culture, enums by name, bools true/false.</summary>
    internal static class ConfigValueConverter
    {
        private static readonly HashSet<Type> NumberTypes = new HashSet<Type>
        {
            typeof(byte), typeof(sbyte), typeof(short), typeof(ushort), typeof(int), typeof(uint),
            typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal)
        };

        public static bool CanConvert(Type type)
        {
            return type == typeof(string) || type == typeof(bool) || type.IsEnum || NumberTypes.Contains(type);
        }

        public static string ToText(object value, Type type)
        {
            if (value == null)
            {
                return string.Empty;
            }
            if (type == typeof(string))
            {
                return Escape((string)value);
            }
            if (type == typeof(bool))
            {
                return (bool)value ? "true" : "false";
            }
            if (type.IsEnum)
            {
                return value.ToString();
            }
            if (NumberTypes.Contains(type))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            throw new ArgumentException("Settings of type " + type.FullName + " are not supported.");
        }

        public static object FromText(string text, Type type)
        {
            text = text == null ? string.Empty : text.Trim();
            if (type == typeof(string))
            {
                return Unescape(text);
            }
            if (type == typeof(bool))
            {
                return bool.Parse(text);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            if (type == typeof(float))
            {
                return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            if (type == typeof(double))
            {
                return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            if (type == typeof(decimal))
            {
                return decimal.Parse(text, NumberStyles.Number, CultureInfo.InvariantCulture);
            }
            if (NumberTypes.Contains(type))
            {
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            throw new ArgumentException("Settings of type " + type.FullName + " are not supported.");
        }

        /// <summary>Backslashes, line breaks and tabs become \\, \n, \r and \t, so the value fits on its line.</summary>
        private static string Escape(string text)
        {
            StringBuilder builder = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                switch (c)
                {
                    case '\\':
                        builder.Append("\\\\");
                        break;
                    case '\n':
                        builder.Append("\\n");
                        break;
                    case '\r':
                        builder.Append("\\r");
                        break;
                    case '\t':
                        builder.Append("\\t");
                        break;
                    default:
                        builder.Append(c);
                        break;
                }
            }
            return builder.ToString();
        }

        private static string Unescape(string text)
        {
            StringBuilder builder = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c != '\\' || i + 1 == text.Length)
                {
                    builder.Append(c);
                    continue;
                }
                char next = text[++i];
                switch (next)
                {
                    case 'n':
                        builder.Append('\n');
                        break;
                    case 'r':
                        builder.Append('\r');
                        break;
                    case 't':
                        builder.Append('\t');
                        break;
                    default:
                        builder.Append(next);
                        break;
                }
            }
            return builder.ToString();
        }
    }
}
