// Stand-in for BepInEx's chainloader (BepInEx.Bootstrap.Chainloader): loads a built plug-in assembly,
// finds its [BepInPlugin] classes deriving from BaseUnityPlugin, checks their hard dependencies, and adds
// each as a component to one live manager GameObject ("BepInEx_Manager", kept across scene loads), so the
// engine stand-in runs their Awake, Update and OnDestroy. A host destroys the plug-ins with Unload().
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>GUID of the Jotunn stand-in, which is always present.</summary>
        public const string JotunnGuid = "com.jotunn.jotunn";

        private static readonly ManualLogSource Log = new ManualLogSource("BepInEx");

        /// <summary>The live object holding the plug-in components, or null before the first load.</summary>
        public static GameObject ManagerObject { get; private set; }

        /// <summary>The plug-ins loaded so far, in load order.</summary>
        public static List<BaseUnityPlugin> Plugins { get; } = new List<BaseUnityPlugin>();

        /// <summary>The loaded plug-ins by GUID.</summary>
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>
        /// GUIDs that count as present for dependencies without being loaded here: the stand-ins that the
        /// host provides itself (Jotunn). A host may add more.
        /// </summary>
        public static HashSet<string> ProvidedGuids { get; } = new HashSet<string> { JotunnGuid };

        /// <summary>Loads the plug-in assembly at this path (e.g. Ragnaroll.dll) and starts its plug-ins.</summary>
        public static List<BaseUnityPlugin> LoadPlugins(string assemblyPath)
        {
            if (string.IsNullOrEmpty(assemblyPath))
            {
                throw new ArgumentException("The chainloader needs the path of a plug-in assembly.", nameof(assemblyPath));
            }
            string fullPath = Path.GetFullPath(assemblyPath);
            if (!File.Exists(fullPath))
            {
                throw new FileNotFoundException("No plug-in assembly at " + fullPath + ".", fullPath);
            }
            return LoadPlugins(LoadAssembly(fullPath));
        }

        /// <summary>
        /// Starts the plug-ins of an already loaded assembly: each [BepInPlugin] class whose hard
        /// dependencies are present is added to the manager object (its Awake runs then). Plug-ins with a
        /// missing dependency, a GUID already loaded, or whose creation fails are skipped with an error
        /// in the log. Answers the plug-ins started by this call.
        /// </summary>
        public static List<BaseUnityPlugin> LoadPlugins(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }
            string location = assembly.IsDynamic ? null : assembly.Location;

            List<PluginInfo> pending = new List<PluginInfo>();
            foreach (Type type in PluginTypes(assembly))
            {
                BepInPlugin metadata = BepInPlugin.FromType(type);
                if (string.IsNullOrEmpty(metadata.GUID))
                {
                    Log.LogError("Skipping plug-in type " + type.FullName + ": its [BepInPlugin] has no GUID.");
                    continue;
                }
                if (PluginInfos.ContainsKey(metadata.GUID) || pending.Any(p => p.Metadata.GUID == metadata.GUID))
                {
                    Log.LogWarning("Skipping plug-in type " + type.FullName + ": a plug-in with GUID "
                        + metadata.GUID + " is already loaded.");
                    continue;
                }
                pending.Add(new PluginInfo(metadata, BepInDependency.FromType(type), type.FullName, location));
            }
            if (pending.Count > 0)
            {
                Log.LogMessage(pending.Count + " plug-in" + (pending.Count == 1 ? "" : "s") + " to load");
            }

            // Start a plug-in once what it depends on is there: hard dependencies must be present,
            // soft ones only order the start when they are among the pending plug-ins.
            List<BaseUnityPlugin> started = new List<BaseUnityPlugin>();
            bool progress = true;
            while (pending.Count > 0 && progress)
            {
                progress = false;
                foreach (PluginInfo info in pending.ToList())
                {
                    bool waiting = info.Dependencies.Any(d => !IsPresent(d.DependencyGUID)
                        && pending.Any(p => p != info && p.Metadata.GUID == d.DependencyGUID));
                    if (waiting)
                    {
                        continue;
                    }
                    pending.Remove(info);
                    progress = true;

                    List<string> missing = info.Dependencies
                        .Where(d => d.IsHard && !IsPresent(d.DependencyGUID))
                        .Select(d => d.DependencyGUID)
                        .ToList();
                    if (missing.Count > 0)
                    {
                        Log.LogError("Could not load [" + info + "] because it has missing dependencies: "
                            + string.Join(", ", missing));
                        continue;
                    }

                    BaseUnityPlugin plugin = Start(info, assembly);
                    if (plugin != null)
                    {
                        started.Add(plugin);
                    }
                }
            }
            foreach (PluginInfo info in pending)
            {
                Log.LogError("Could not load [" + info + "] because its dependencies form a cycle.");
            }
            return started;
        }

        /// <summary>Destroys the manager object (the plug-ins' OnDestroy runs) and forgets the plug-ins.</summary>
        public static void Unload()
        {
            if (ManagerObject != null)
            {
                UnityEngine.Object.DestroyImmediate(ManagerObject);
            }
            ManagerObject = null;
            Plugins.Clear();
            PluginInfos.Clear();
        }

        private static bool IsPresent(string guid)
        {
            return ProvidedGuids.Contains(guid) || PluginInfos.ContainsKey(guid);
        }

        private static BaseUnityPlugin Start(PluginInfo info, Assembly assembly)
        {
            Log.LogInfo("Loading [" + info + "]");
            Type type = assembly.GetType(info.TypeName, true);
            BaseUnityPlugin plugin;
            try
            {
                plugin = (BaseUnityPlugin)EnsureManagerObject().AddComponent(type);
            }
            catch (Exception e)
            {
                Exception cause = e;
                while (cause is TargetInvocationException && cause.InnerException != null)
                {
                    cause = cause.InnerException;
                }
                Log.LogError("Error loading [" + info + "]: " + cause);
                return null;
            }
            if (plugin == null)
            {
                Log.LogError("Error loading [" + info + "]: the engine created no component.");
                return null;
            }
            info.Instance = plugin;
            PluginInfos[info.Metadata.GUID] = info;
            Plugins.Add(plugin);
            return plugin;
        }

        private static GameObject EnsureManagerObject()
        {
            if (ManagerObject == null)
            {
                ManagerObject = new GameObject("BepInEx_Manager");
                UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
            }
            return ManagerObject;
        }

        /// <summary>The assembly at this path, reusing it when an assembly of the same identity is already loaded.</summary>
        private static Assembly LoadAssembly(string fullPath)
        {
            AssemblyName name = AssemblyName.GetAssemblyName(fullPath);
            foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!loaded.IsDynamic && AssemblyName.ReferenceMatchesDefinition(name, loaded.GetName())
                    && loaded.GetName().FullName == name.FullName)
                {
                    return loaded;
                }
            }
            return Assembly.LoadFrom(fullPath);
        }

        /// <summary>The concrete BaseUnityPlugin classes of an assembly that carry [BepInPlugin].</summary>
        private static IEnumerable<Type> PluginTypes(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            return types
                .Where(t => t.IsClass && !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t)
                    && BepInPlugin.FromType(t) != null)
                .OrderBy(t => t.FullName, StringComparer.Ordinal)
                .ToList();
        }
    }
}
