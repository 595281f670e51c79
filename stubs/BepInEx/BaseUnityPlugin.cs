// Stand-in for BepInEx's plug-in base class (BepInEx.BaseUnityPlugin) and its Paths setting: a
// MonoBehaviour that, when constructed, reads its own [BepInPlugin] attribute and sets up its Logger
// (a ManualLogSource named after the plug-in) and its Config (a ConfigFile at <Paths.ConfigPath>/<guid>.cfg),
// so both are ready before the engine calls Awake.
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public static class Paths
    {
        // The directory of the plug-ins' .cfg files; hosts set it before loading a plug-in.
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false, metadata);
        }

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; }
    }
}
