// Stand-in for BepInEx's plug-in metadata (namespace BepInEx): the [BepInPlugin] and [BepInDependency]
// attributes a plug-in class carries.
using System;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = Version.Parse(version);
        }

        public string GUID { get; }

        public string Name { get; }

        public Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1
        }

        public BepInDependency(string guid, DependencyFlags flags = DependencyFlags.HardDependency)
        {
            // The flags argument is dropped here; BepInEx keeps it in the dependency's Flags
            // property.
            DependencyGUID = guid;
        }

        public string DependencyGUID { get; }
    }
}
