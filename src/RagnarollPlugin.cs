/*
 * BepInEx entry point. Awake sets up logging, config, strain data, translations, console commands
 * and every Harmony patch in the assembly, then waits for the vanilla prefabs before building
 * content. Update ticks rain watering and harvest messages each frame, and OnDestroy undoes the
 * subscriptions, patches, panel and assets.
 */
using System;
using BepInEx;
using HarmonyLib;
using Jotunn.Managers;
using Jotunn.Utils;
using Ragnaroll.Assets;
using Ragnaroll.Content;
using Ragnaroll.Core;
using Ragnaroll.Cultivation;
using Ragnaroll.Gui;

namespace Ragnaroll
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency("com.jotunn.jotunn", BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    internal sealed class RagnarollPlugin : BaseUnityPlugin
    {
        internal const string PluginGuid = "cybetec.Ragnaroll";
        internal const string PluginName = "Ragnaroll";
        internal const string PluginVersion = "1.4.0";

        private Harmony _harmony;

        private void Awake()
        {
            Log.Init(Logger);
            ModConfig.Bind(Config);
            StrainRegistry.Initialize();
            Translations.Register();
            PrefabManager.OnVanillaPrefabsAvailable += OnVanillaPrefabsAvailable;
            GUIManager.OnCustomGUIAvailable += StonedOverlay.Create;
            CommandManager.Instance.AddConsoleCommand(new SeedsCommand());
            CommandManager.Instance.AddConsoleCommand(new ClearSaturationCommand());
            // The Harmony id is the plugin GUID, so UnpatchSelf removes only these patches.
            _harmony = new Harmony(PluginGuid);
            _harmony.PatchAll();
            Log.Info($"{PluginName} {PluginVersion} chargé.");
        }

        private void OnVanillaPrefabsAvailable()
        {
            // Unsubscribes first, so content is built once even if the event fires again.
            PrefabManager.OnVanillaPrefabsAvailable -= OnVanillaPrefabsAvailable;
            ContentFactory.CreateAll();
            // Grow-time changes are then applied again to content that now exists.
            ModConfig.GrowTimeMultiplier.SettingChanged += OnGrowTimeChanged;
        }

        private static void OnGrowTimeChanged(object sender, EventArgs args)
        {
            ContentFactory.ApplyGrowTimes();
        }

        private void Update()
        {
            RainWatering.Tick();
            HarvestMessage.Tick();
        }

        private void OnDestroy()
        {
            // Each handler is detached. The check covers a setting that was never bound.
            PrefabManager.OnVanillaPrefabsAvailable -= OnVanillaPrefabsAvailable;
            if (ModConfig.GrowTimeMultiplier != null)
            {
                ModConfig.GrowTimeMultiplier.SettingChanged -= OnGrowTimeChanged;
            }
            GUIManager.OnCustomGUIAvailable -= StonedOverlay.Create;
            StrainSheetPanel.Close();
            // The null check covers a destroy that happens before Awake created Harmony.
            _harmony?.UnpatchSelf();
            RagnarollAssets.Unload();
        }
    }
}
