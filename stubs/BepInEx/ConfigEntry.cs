// Stand-in for BepInEx's configuration entries (BepInEx.Configuration): ConfigDefinition (section and
// key), ConfigDescription (text and acceptable values), ConfigEntryBase and ConfigEntry<T> (a bound
// setting whose Value is clamped by its acceptable values, saved to its file and announced through
// SettingChanged when it changes), and the text form of setting values (invariant culture, enums by name).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BepInEx.Configuration
{
    public sealed record ConfigDefinition(string Section, string Key);

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }

        /// <summary>The rule on the values, or null when any value goes.</summary>
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType,
            object defaultValue, ConfigDescription description)
        {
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

        internal string GetSerializedValue() => ToText(BoxedValue);

        /// <summary>Sets the value from its text in the file; text that does not parse is logged and ignored.</summary>
        internal void SetSerializedValue(string text)
        {
            object value;
            try
            {
                value = SettingType.IsEnum ? Enum.Parse(SettingType, text, true) : Convert.ChangeType(text, SettingType, CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                ConfigFile.ConfigLog.LogWarning("The value \"" + text + "\" of setting \"" + Definition.Key
                    + "\" could not be read as " + SettingType.Name + " and is ignored (" + e.Message + ").");
                return;
            }
            BoxedValue = value;
        }

        protected void OnSettingChanged()
        {
            ConfigFile.Save();
            SettingChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The comment lines the file shows above the entry.</summary>
        internal IEnumerable<string> DescriptionLines()
        {
            if (Description.Description.Length > 0)
            {
                foreach (string line in Description.Description.Split('\n')) yield return "## " + line;
            }
            yield return "# Setting type: " + SettingType.Name;
            yield return "# Default value: " + ToText(DefaultValue);
            if (Description.AcceptableValues != null)
            {
                yield return Description.AcceptableValues.ToDescriptionString();
            }
            else if (SettingType.IsEnum)
            {
                yield return "# Acceptable values: " + string.Join(", ", Enum.GetNames(SettingType));
            }
        }

        private static string ToText(object value)
        {
            return value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, typeof(T), defaultValue, description)
        {
            _value = Clamp(defaultValue);
        }

        /// <summary>Setting it clamps it to the acceptable values; a change saves the file and raises SettingChanged.</summary>
        public T Value
        {
            get => _value;
            set
            {
                T clamped = Clamp(value);
                if (EqualityComparer<T>.Default.Equals(_value, clamped)) return;
                _value = clamped;
                OnSettingChanged();
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }

        private T Clamp(T value)
        {
            return Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
        }
    }
}
