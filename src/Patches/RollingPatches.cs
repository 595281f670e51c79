using HarmonyLib;
using Ragnaroll.Content;
using UnityEngine;

namespace Ragnaroll.Patches
{
    /// <summary>
    /// Le roulage dans l'inventaire, et les recettes des feuilles et de la pipe.
    /// </summary>
    internal static class RollingPatches
    {
        [HarmonyPatch(typeof(InventoryGui), "OnSelectedItem")]
        internal static class Drop
        {
            /// <summary>
            /// Papers dropped on buds, or buds on papers, start a roll instead of the game's swap. A
            /// click on the papers being rolled cancels the roll. Anything else goes to the game.
            /// </summary>
            private static bool Prefix(InventoryGui __instance, InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, ItemDrop.ItemData ___m_dragItem, Inventory ___m_dragInventory)
            {
                Player player = Player.m_localPlayer;
                if (player == null || item == null || !JointRoll.Resolve())
                {
                    return true;
                }
                if (___m_dragItem == null)
                {
                    if (!JointRoll.IsRolling(item) || !JointRoll.Busy(__instance))
                    {
                        return true;
                    }
                    JointRoll.CancelFromClick(__instance);
                    return false;
                }
                // Both stacks must sit in the player's own inventory.
                Inventory inventory = player.GetInventory();
                if (grid.GetInventory() != inventory || ___m_dragInventory != inventory)
                {
                    return true;
                }
                bool papersTargeted = RollingPapers.Is(item);
                ItemDrop.ItemData papers = papersTargeted ? item : ___m_dragItem;
                ItemDrop.ItemData bud = papersTargeted ? ___m_dragItem : item;
                Strain strain = StrainRegistry.FromBud(bud);
                ItemDrop joint = strain == null || !RollingPapers.Is(papers) ? null : JointRoll.JointOf(strain);
                if (joint == null)
                {
                    return true;
                }
                // One roll at a time: the drop is ignored and the stack stays in hand.
                if (JointRoll.Busy(__instance))
                {
                    return false;
                }
                int count = Mathf.Min(papers.m_stack, bud.m_stack);
                if (!JointRoll.HasRoom(inventory, bud, papers, count, joint.m_itemData.m_shared, bud.m_quality))
                {
                    player.Message(MessageHud.MessageType.Center, "$inventory_full", 0, null, false);
                }
                else
                {
                    JointRoll.Start(__instance, player, papers, bud, papersTargeted, strain, count);
                }
                JointRoll.EndDrag(__instance, grid, pos);
                return false;
            }
        }

        [HarmonyPatch(typeof(InventoryGui), "Update")]
        internal static class Frames
        {
            private static void Postfix(InventoryGui __instance, ItemDrop.ItemData ___m_dragItem)
            {
                Player player = Player.m_localPlayer;
                if (player != null && JointRoll.Busy(__instance))
                {
                    JointRoll.Advance(__instance, player, Time.deltaTime, ___m_dragItem);
                }
            }
        }

        /// <summary>
        /// Les feuilles et la pipe ne se découvrent qu'une fois une tête connue.
        /// </summary>
        [HarmonyPatch(typeof(Player), "HaveRequirements", new[] { typeof(Recipe), typeof(bool), typeof(int), typeof(int) })]
        internal static class RecipeDiscovery
        {
            private static void Postfix(Player __instance, Recipe piece, bool discover, ref bool __result)
            {
                // Only discovery is narrowed; crafting a known recipe keeps the game's rule.
                if (__result && discover && (RollingPapers.IsRecipe(piece) || Pipe.IsRecipe(piece)))
                {
                    __result = RollingPapers.KnowsAnyBud(__instance);
                }
            }
        }
    }
}
