/*
 * Checks from the game's side that the loaded plug-in has written its config, filled the strain
 * registry, added its terminal commands and localization, and patched every target method. It then
 * checks that unloading removes all of its patches without engine exceptions, and that loading
 * again restores them. Targets lists the patched methods by declaring type and name. Patched looks
 * each one up in Harmony's global patch table by owner id. The single test must run in order,
 * because the unload checks depend on the first load and LoadPluginAgain depends on the unload
 * having worked.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;
using Ragnaroll.Content;
using UnityEngine;
using Xunit;

namespace Ragnaroll.Tests
{
    /// <summary>Issue 2: the plug-in loaded by the stand-in chainloader, read from the game's side.</summary>
    public sealed class LoadingTests : GameTest
    {
        /// <summary>
        /// Each pair is a declaring type and a method name, and Patched matches both exactly. A
        /// method inherited from a base type must therefore be listed under the type that declares
        /// it.
        /// </summary>
        private static readonly (Type, string)[] Targets =
        {
            (typeof(Character), "OnDeath"), (typeof(Humanoid), "UseItem"), (typeof(Player), "CanConsumeItem"),
            (typeof(SEMan), "AddStatusEffect"), (typeof(Player), "ConsumeItem"), (typeof(StoreGui), "SellItem"),
            (typeof(ItemDrop.ItemData), "GetTooltip"), (typeof(ItemDrop.ItemData), "GetIcon"), (typeof(EnemyHud), "Awake"),
            (typeof(InventoryGrid), "UpdateGui"), (typeof(Inventory), "CanAddItem"), (typeof(Trader), "GetAvailableItems"),
            (typeof(Piece), "SetCreator"), (typeof(Plant), "GetHoverText"), (typeof(Pickable), "GetHoverText"), (typeof(Plant), "Grow"),
            (typeof(Pickable), "Awake"), (typeof(Pickable), "Drop"), (typeof(InventoryGui), "OnSelectedItem"), (typeof(InventoryGui), "Update"),
            (typeof(Player), "HaveRequirements"), (typeof(HotkeyBar), "UpdateIcons"), (typeof(Player), "OnSpawned"), (typeof(Player), "SetSleeping"),
        };

        public LoadingTests(GameFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// True when any overload with this type and name carries a patch owned by the plug-in's
        /// id. Patches that other owners put on the same method do not count.
        /// </summary>
        private static bool Patched(Type type, string name)
        {
            return Harmony.GetAllPatchedMethods()
                .Where(method => method.DeclaringType == type && method.Name == name)
                .Any(method => Harmony.GetPatchInfo(method).Owners.Contains(RagnarollPlugin.PluginGuid));
        }

        [Fact]
        public void LoadsBindsRegistersAndPatchesThenUnloadsCleanly()
        {
            // The config file is read as raw text, so the counts below are textual. Lines starting
            // with '[' are section headers. Lines containing ' = ' that do not start with '#' are
            // settings.
            string config = File.ReadAllText(Path.Combine(GameFixture.ConfigDirectory, RagnarollPlugin.PluginGuid + ".cfg"));
            Assert.Equal(5, config.Split('\n').Count(line => line.StartsWith("[", StringComparison.Ordinal)));
            Assert.Equal(17, config.Split('\n').Count(line => line.Contains(" = ") && !line.StartsWith("#", StringComparison.Ordinal)));
            // There are 24 strains in all. Eight are not hybrids, and those eight come first in
            // registry order.
            Assert.Equal(24, StrainRegistry.All.Count);
            Assert.Equal(8, StrainRegistry.All.Count(strain => !strain.IsHybrid));
            Assert.True(StrainRegistry.All.Take(8).All(strain => !strain.IsHybrid));
            Assert.Contains("ragnaroll_seeds", Terminal.commands.Keys);
            Assert.Contains("ragnaroll_clearsaturation", Terminal.commands.Keys);
            Assert.Equal("Midgard Skunk seeds", Localization.instance.Localize("$ragnaroll_seeds_midgardskunk"));
            Assert.All(Targets, target => Assert.True(Patched(target.Item1, target.Item2), target.Item1 + "." + target.Item2));

            // Unload must leave no engine exceptions and no plug-in-owned patch on any target.
            // Otherwise the reload checks below could pass on leftovers.
            Chainloader.Unload();
            Assert.Empty(StandInEngine.Exceptions);
            Assert.DoesNotContain(Targets, target => Patched(target.Item1, target.Item2));

            // The reload must log its load message, log nothing containing "a changé", and patch
            // every target again.
            LoadPluginAgain();
            Assert.Contains("Ragnaroll 1.4.0 chargé.", Log.Texts);
            Assert.DoesNotContain(Log.Texts, text => text.Contains("a changé"));
            Assert.All(Targets, target => Assert.True(Patched(target.Item1, target.Item2)));
        }
    }
}
