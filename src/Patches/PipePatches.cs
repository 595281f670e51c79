using System.Collections.Generic;
using HarmonyLib;
using Ragnaroll.Content;
using UnityEngine;

namespace Ragnaroll.Patches
{
    /// <summary>
    /// La pipe : bourrée et vidée dans l'inventaire, fumée à l'usage, son contenu sur la case et
    /// dans la bulle.
    /// </summary>
    internal static class PipePatches
    {
        [HarmonyPatch(typeof(InventoryGui), "OnSelectedItem")]
        internal static class Fill
        {
            /// <summary>
            /// Buds dropped on a pipe load it; shift+click on a loaded pipe empties it. Anything
            /// else goes to the game.
            /// </summary>
            private static bool Prefix(InventoryGui __instance, InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, InventoryGrid.Modifier mod, ItemDrop.ItemData ___m_dragItem, Inventory ___m_dragInventory, int ___m_dragAmount)
            {
                if (!Pipe.Is(item) || !JointRoll.Resolve())
                {
                    return true;
                }
                if (___m_dragItem == null)
                {
                    return mod != InventoryGrid.Modifier.Move || !PipeUse.Unload(__instance, grid, item);
                }
                Player player = Player.m_localPlayer;
                Strain strain = StrainRegistry.FromBud(___m_dragItem);
                // The buds and the pipe must both sit in the player's own inventory.
                if (strain == null || player == null || grid.GetInventory() != player.GetInventory() || ___m_dragInventory != player.GetInventory())
                {
                    return true;
                }
                return PipeUse.Load(__instance, grid, pos, player, ___m_dragInventory, item, ___m_dragItem, ___m_dragAmount, strain);
            }
        }

        [HarmonyPatch(typeof(Humanoid), "UseItem")]
        internal static class Smoke
        {
            /// <summary>
            /// The local player's pipe is never consumed by the game: PipeUse smokes a dose instead.
            /// </summary>
            private static bool Prefix(Humanoid __instance, ItemDrop.ItemData item, bool fromInventoryGui)
            {
                if (!Pipe.Is(item) || __instance != Player.m_localPlayer)
                {
                    return true;
                }
                PipeUse.Resolve();
                // The gesture goes through JointRoll's animator.
                JointRoll.Resolve();
                PipeUse.Use(Player.m_localPlayer, item, fromInventoryGui);
                return false;
            }
        }

        [HarmonyPatch(typeof(HotkeyBar), "UpdateIcons")]
        internal static class HotbarCount
        {
            private static void Postfix(List<HotkeyBar.ElementData> ___m_elements, List<ItemDrop.ItemData> ___m_items)
            {
                // Each hotbar item sits on the element of its column.
                foreach (ItemDrop.ItemData item in ___m_items)
                {
                    int loaded = Pipe.LoadedCount(item);
                    int x = item.m_gridPos.x;
                    if (loaded == 0 || x < 0 || x >= ___m_elements.Count)
                    {
                        continue;
                    }
                    ___m_elements[x].m_amount.enabled = true;
                    ___m_elements[x].m_amount.text = Pipe.HotbarCount(loaded);
                }
            }
        }

        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip), new[] { typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool) })]
        internal static class Contents
        {
            private static void Postfix(ItemDrop.ItemData item, ref string __result)
            {
                if (!Pipe.Is(item))
                {
                    return;
                }
                string contents = Pipe.TryRead(item, out Strain strain, out Tier tier, out int count)
                    ? Pipe.Describe(strain, tier, count)
                    : "$ragnaroll_pipe_contents_empty";
                __result += "\n$ragnaroll_pipe_contents: <color=orange>" + contents + "</color>\n$ragnaroll_pipe_help";
            }
        }
    }
}
