// Stand-in for BepInEx's plug-in metadata (namespace BepInEx): the [BepInPlugin] and [BepInDependency]
// attributes a plug-in class carries, and PluginInfo, what the chainloader records about each plug-in
// it loads.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BepInEx
{
    /// <summary>Marks a BaseUnityPlugin subclass as a plug-in: its unique GUID, display name and version.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = ParseVersion(version);
        }

        public string GUID { get; protected set; }

        public string Name { get; protected set; }

        /// <summary>The parsed version, or null when the text is not a version number.</summary>
        public Version Version { get; protected set; }

        /// <summary>The [BepInPlugin] of a type, or null when it carries none.</summary>
        public static BepInPlugin FromType(Type pluginType)
        {
            if (pluginType == null)
            {
                return null;
            }
            object[] found = pluginType.GetCustomAttributes(typeof(BepInPlugin), false);
            return found.Length == 0 ? null : (BepInPlugin)found[0];
        }

        private static Version ParseVersion(string text)
        {
            Version parsed;
            return text != null && Version.TryParse(text.Trim(), out parsed) ? parsed : null;
        }
    }

    /// <summary>Declares that a plug-in needs (hard) or can use (soft) another plug-in.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2
        }

        public BepInDependency(string guid, DependencyFlags flags = DependencyFlags.HardDependency)
        {
            DependencyGUID = guid;
            Flags = flags;
        }

        public string DependencyGUID { get; protected set; }

        public DependencyFlags Flags { get; protected set; }

        public bool IsHard
        {
            get { return (Flags & DependencyFlags.HardDependency) != 0; }
        }

        /// <summary>The [BepInDependency] attributes of a type, in declaration order.</summary>
        public static IEnumerable<BepInDependency> FromType(Type pluginType)
        {
            if (pluginType == null)
            {
                return Enumerable.Empty<BepInDependency>();
            }
            return pluginType.GetCustomAttributes(typeof(BepInDependency), false).Cast<BepInDependency>().ToList();
        }
    }

    /// <summary>What the chainloader knows about a loaded (or skipped) plug-in.</summary>
    public class PluginInfo
    {
        public PluginInfo(BepInPlugin metadata, IEnumerable<BepInDependency> dependencies, string typeName, string location)
        {
            Metadata = metadata;
            Dependencies = dependencies == null ? new List<BepInDependency>() : dependencies.ToList();
            TypeName = typeName;
            Location = location;
        }

        public BepInPlugin Metadata { get; }

        public IEnumerable<BepInDependency> Dependencies { get; }

        /// <summary>Full name of the plug-in's class.</summary>
        public string TypeName { get; }

        /// <summary>Path of the assembly the plug-in came from (null when unknown).</summary>
        public string Location { get; }

        /// <summary>The live plug-in component, once the chainloader has created it.</summary>
        public BaseUnityPlugin Instance { get; internal set; }

        public override string ToString()
        {
            if (Metadata == null)
            {
                return TypeName ?? "?";
            }
            return Metadata.Name + " " + (Metadata.Version != null ? Metadata.Version.ToString() : "?");
        }
    }
}
