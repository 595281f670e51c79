// Stand-in for BepInEx's chainloader (BepInEx.Bootstrap.Chainloader): loads a built plug-in assembly,
// finds its [BepInPlugin] classes deriving from BaseUnityPlugin, checks their hard dependencies, and adds
// each as a component to one live manager GameObject ("BepInEx_Manager", kept across scene loads), so the
// engine stand-in runs their Awake, Update and OnDestroy. A host destroys the plug-ins with Unload().
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private const string JotunnGuid = "com.jotunn.jotunn";

        private static readonly ManualLogSource Log = new ManualLogSource("BepInEx");

        // GUIDs present for dependencies: the Jotunn stand-in, then the plug-ins loaded.
        private static readonly HashSet<string> Loaded = new HashSet<string> { JotunnGuid };

        private static GameObject s_manager;

        /// <summary>Loads the plug-in assembly at this path (e.g. Ragnaroll.dll) and answers the plug-ins it started.</summary>
        public static List<BaseUnityPlugin> LoadPlugins(string assemblyPath)
        {
            Assembly assembly = LoadAssembly(assemblyPath);
            List<Type> types = assembly.GetTypes()
                .Where(t => !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null)
                .OrderBy(t => t.FullName, StringComparer.Ordinal)
                .ToList();
            Log.LogMessage(types.Count + " plug-in" + (types.Count == 1 ? "" : "s") + " to load");

            var started = new List<BaseUnityPlugin>();
            foreach (Type type in types)
            {
                BepInPlugin metadata = type.GetCustomAttribute<BepInPlugin>();
                string name = metadata.Name + " " + metadata.Version;
                if (Loaded.Contains(metadata.GUID))
                {
                    Log.LogWarning("Skipping [" + name + "]: a plug-in with GUID " + metadata.GUID + " is already loaded.");
                    continue;
                }
                string[] missing = type.GetCustomAttributes<BepInDependency>()
                    .Select(d => d.DependencyGUID).Where(guid => !Loaded.Contains(guid)).ToArray();
                if (missing.Length > 0)
                {
                    Log.LogError("Could not load [" + name + "] because it has missing dependencies: " + string.Join(", ", missing));
                    continue;
                }
                Log.LogInfo("Loading [" + name + "]");
                if (s_manager == null)
                {
                    s_manager = new GameObject("BepInEx_Manager");
                    UnityEngine.Object.DontDestroyOnLoad(s_manager);
                }
                started.Add((BaseUnityPlugin)s_manager.AddComponent(type));
                Loaded.Add(metadata.GUID);
            }
            return started;
        }

        /// <summary>Destroys the manager object (the plug-ins' OnDestroy runs) and forgets the plug-ins.</summary>
        public static void Unload()
        {
            if (s_manager != null) UnityEngine.Object.DestroyImmediate(s_manager);
            s_manager = null;
            Loaded.RemoveWhere(guid => guid != JotunnGuid);
        }

        // The assembly at this path, reusing it when an assembly of the same identity is already loaded.
        private static Assembly LoadAssembly(string path)
        {
            string fullName = AssemblyName.GetAssemblyName(path).FullName;
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && a.FullName == fullName)
                ?? Assembly.LoadFrom(path);
        }
    }
}
