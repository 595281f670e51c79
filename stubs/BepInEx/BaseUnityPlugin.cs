// Stand-in for BepInEx's plug-in base class (BepInEx.BaseUnityPlugin) and its Paths setting: a
// MonoBehaviour that, when constructed, reads its own [BepInPlugin] attribute and sets up its Logger
// (a ManualLogSource named after the plug-in) and its Config (a ConfigFile at <Paths.ConfigPath>/<guid>.cfg),
// so both are ready before the engine calls Awake.
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    /// <summary>Where the stand-in BepInEx keeps its files.</summary>
    public static class Paths
    {
        private static string _configPath;

        /// <summary>
        /// Directory of the plug-ins' .cfg files. Defaults to &lt;current directory&gt;/BepInEx/config,
        /// computed when read; set it (e.g. to a temporary directory in tests) before loading a plug-in.
        /// Setting null goes back to the default.
        /// </summary>
        public static string ConfigPath
        {
            get
            {
                if (_configPath != null)
                {
                    return _configPath;
                }
                return Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
            }
            set
            {
                _configPath = value == null ? null : Path.GetFullPath(value);
            }
        }
    }

    /// <summary>Base class of every plug-in.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Type type = GetType();
            BepInPlugin metadata = BepInPlugin.FromType(type);
            if (metadata == null)
            {
                throw new InvalidOperationException(
                    "Plug-in type " + type.FullName + " carries no [BepInPlugin] attribute.");
            }

            Info = new PluginInfo(metadata, BepInDependency.FromType(type), type.FullName,
                type.Assembly.IsDynamic ? null : type.Assembly.Location);
            Info.Instance = this;
            Logger = new ManualLogSource(metadata.Name);

            string configDirectory = Paths.ConfigPath;
            Directory.CreateDirectory(configDirectory);
            Config = new ConfigFile(Path.Combine(configDirectory, metadata.GUID + ".cfg"), false, metadata);
        }

        /// <summary>This plug-in's metadata; Instance is this object.</summary>
        public PluginInfo Info { get; }

        /// <summary>The plug-in's log, named after the plug-in's name.</summary>
        protected ManualLogSource Logger { get; }

        /// <summary>The plug-in's configuration file, &lt;Paths.ConfigPath&gt;/&lt;guid&gt;.cfg.</summary>
        public ConfigFile Config { get; }
    }
}
