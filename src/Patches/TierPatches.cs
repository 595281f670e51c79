using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using Jotunn.Managers;
using Ragnaroll.Assets;
using Ragnaroll.Content;
using Ragnaroll.Cultivation;
using Ragnaroll.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Ragnaroll.Patches
{
    /// <summary>
    /// Tout ce qu'un tier porte : le prix, le nom, l'icône, les cases, les étoiles et les pipes.
    /// </summary>
    internal static class TierPatches
    {
        /// <summary>
        /// Le prix d'une tête à l'unité, selon son tier ; la valeur du jeu pour tout autre item.
        /// </summary>
        private static int UnitPrice(ItemDrop.ItemData item)
        {
            // FromBud gives null for anything that is not a bud, so every other item falls back to
            // the game's m_value.
            Strain strain = StrainRegistry.FromBud(item);

            return strain != null
                ? strain.PriceForTier(Tiers.Of(item))
                : item.m_shared.m_value;
        }

        /// <summary>
        /// Le prix de vente : la vente d'une tête est notée au journal du marché, puis le prix à l'unité est rendu.
        /// </summary>
        private static int SalePrice(ItemDrop.ItemData item)
        {
            Strain strain = StrainRegistry.FromBud(item);
            if (strain != null)
            {
                // Each call records one sale in the journal, so only the patched sale path may
                // call SalePrice; display code uses UnitPrice instead.
                MarketJournal.Record(Player.m_localPlayer, strain.Id);
            }

            return UnitPrice(item);
        }

        // =====================================================================================
        // Vente
        // =====================================================================================

        /// <summary>
        /// La tête se vend au prix de son tier, pas au prix de la qualité de base.
        ///
        /// Le jeu fonde la vente sur m_value, qui vaut pour la qualité de base. Le transpiler remplace
        /// la lecture de cette valeur par un appel à SalePrice.
        /// </summary>
        [HarmonyPatch(typeof(StoreGui), "SellItem")]
        internal static class SellPrice
        {
            private const string Unpatched = "StoreGui.SellItem a changé : les têtes se vendront au prix de la qualité normale, quel que soit leur tier.";

            private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
            {
                // If either field or SalePrice fails to resolve, the method is left as it is.
                FieldInfo shared = AccessTools.Field(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.m_shared));
                FieldInfo value = AccessTools.Field(typeof(ItemDrop.ItemData.SharedData), nameof(ItemDrop.ItemData.SharedData.m_value));
                MethodInfo salePrice = AccessTools.Method(typeof(TierPatches), nameof(SalePrice));

                if (shared == null || value == null || salePrice == null)
                {
                    Log.Error(Unpatched);
                    return instructions;
                }

                // Deux instructions qui se suivent : la charge des données partagées de l'item, puis celle
                // de sa valeur. L'item reste sur la pile pour l'appel.
                CodeMatcher matcher = new CodeMatcher(instructions)
                    .MatchStartForward(
                        new CodeMatch(OpCodes.Ldfld, shared),
                        new CodeMatch(OpCodes.Ldfld, value));

                // If the pattern is not found, the game's IL is returned unchanged and buds sell
                // at the base-quality value.
                if (matcher.IsInvalid)
                {
                    Log.Error(Unpatched);
                    return matcher.InstructionEnumeration();
                }

                // The ItemData is already on the stack. The first ldfld becomes a call to
                // SalePrice, which consumes it, and the second ldfld is dropped. The stack
                // therefore still ends with one int, as the original code expects.
                return matcher
                    .SetAndAdvance(OpCodes.Call, salePrice)
                    .RemoveInstruction()
                    .InstructionEnumeration();
            }
        }

        /// <summary>
        /// The postfix only edits exact substrings of the game's text. If the format differs,
        /// Replace matches nothing and the tooltip is left as the game built it.
        /// </summary>
        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip), new[] { typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool) })]
        internal static class Tooltip
        {
            private static void Postfix(ItemDrop.ItemData item, int qualityLevel, ref string __result)
            {
                // Items whose maximum quality is 1 have no tier, so their tooltip is left as the
                // game built it.
                if (item?.m_shared == null || item.m_shared.m_maxQuality <= 1)
                {
                    return;
                }

                bool bud = StrainRegistry.FromBud(item) != null;
                // Only buds and joints are handled. Joints get the quality line rewritten but keep
                // the game's value line.
                if (!bud && StrainRegistry.FromJoint(item) == null)
                {
                    return;
                }

                if (bud)
                {
                    int unit = UnitPrice(item);

                    // The old text must match the game's value line character for character. For
                    // example, a unit price of 12 with a stack of 5 becomes "12 (60 $item_total)".
                    __result = __result.Replace(
                        $"$item_value: <color=orange>{item.m_shared.m_value} ({item.GetValue()} $item_total)</color>",
                        $"$item_value: <color=orange>{unit} ({unit * item.m_stack} $item_total)</color>");
                }

                // The quality number is replaced by the tier's name token.
                __result = __result.Replace(
                    $"$item_quality: <color=orange>{qualityLevel}</color>",
                    "$item_quality: <color=orange>" + Tiers.NameToken(Tiers.Of(item)) + "</color>");
            }
        }

        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetIcon))]
        internal static class Icon
        {
            private static void Postfix(ItemDrop.ItemData __instance, ref Sprite __result)
            {
                ItemDrop.ItemData.SharedData shared = __instance.m_shared;

                // Items without quality never get a tier icon; they only change icon when
                // PipeIcons returns a loaded-pipe sprite.
                if (shared.m_maxQuality <= 1)
                {
                    // Un item sans qualité : seule une pipe chargée change d'icône.
                    Sprite pipeIcon = PipeIcons.LoadedOf(__instance);
                    if (pipeIcon != null)
                    {
                        __result = pipeIcon;
                    }

                    return;
                }

                // Tier icons are looked up by shared name and quality level. When none was
                // composed, the game's icon stays.
                if (TierIcons.TryGet(shared.m_name, __instance.m_quality, out Sprite icon))
                {
                    __result = icon;
                }
            }
        }
        // =====================================================================================
        // Cases d'inventaire
        // =====================================================================================

        /// <summary>
        /// Les icônes de tier sont composées à partir du HUD de base des ennemis, dès son réveil.
        /// </summary>
        [HarmonyPatch(typeof(EnemyHud), "Awake")]
        internal static class LevelStar
        {
            private static void Postfix(EnemyHud __instance)
            {
                // Composition runs on every EnemyHud Awake and uses m_baseHud as its template.
                TierIcons.ComposeAll(__instance.m_baseHud);
            }
        }

        [HarmonyPatch(typeof(InventoryGrid), "UpdateGui")]
        internal static class SlotText
        {
            private static void Postfix(Inventory ___m_inventory, List<InventoryElement> ___m_elements)
            {
                if (___m_inventory == null || ___m_elements == null)
                {
                    return;
                }

                // The item list is not in grid order, so each item's slot is found through its
                // grid position.
                List<ItemDrop.ItemData> all = ___m_inventory.GetAllItems();
                int width = ___m_inventory.GetWidth();

                for (int i = 0; i < all.Count; i++)
                {
                    ItemDrop.ItemData item = all[i];

                    if (item.m_shared.m_maxQuality > 1)
                    {
                        // L'icône porte déjà le tier : le chiffre de qualité du coin est masqué.
                        if (TierIcons.Has(item.m_shared.m_name))
                        {
                            InventoryElement element = ElementOf(item, width, ___m_elements);
                            if (element != null)
                            {
                                // The corner quality digit is hidden only for names that have tier
                                // icons; other tiered items keep the digit.
                                element.m_quality.enabled = false;
                            }
                        }

                        continue;
                    }

                    // When nothing is loaded, the game's amount text is left alone.
                    int loaded = Pipe.LoadedCount(item);
                    if (loaded == 0)
                    {
                        continue;
                    }

                    InventoryElement slot = ElementOf(item, width, ___m_elements);
                    if (slot == null)
                    {
                        continue;
                    }

                    // The amount label is forced visible, because the game may have hidden it for
                    // this item.
                    slot.m_amount.enabled = true;
                    slot.m_amount.text = Pipe.GridCount(loaded);
                }
            }

            private static InventoryElement ElementOf(ItemDrop.ItemData item, int width, List<InventoryElement> elements)
            {
                Vector2i pos = item.m_gridPos;

                if (pos.x < 0 || pos.y < 0 || pos.x >= width)
                {
                    return null;
                }

                // Slots are stored row by row. For example, width 8 and position (3, 2) give index
                // 19. Positions outside the grid return null instead of throwing.
                int index = pos.y * width + pos.x;

                return index < elements.Count ? elements[index] : null;
            }
        }
        // =====================================================================================
        // Place d'une qualité dans une pile
        // =====================================================================================

        /// <summary>
        /// Un item de tier n'entre dans l'inventaire que s'il y reste assez de place pour son nom,
        /// sa qualité et son niveau de monde, compte tenu de la taille de pile.
        /// </summary>
        [HarmonyPatch(typeof(Inventory), nameof(Inventory.CanAddItem), new[] { typeof(ItemDrop.ItemData), typeof(int) })]
        internal static class RoomForTier
        {
            private static void Postfix(Inventory __instance, ItemDrop.ItemData item, int stack, ref bool __result)
            {
                // This patch can only narrow the result: a refusal by the game is kept, and only
                // items of a tiered strain can be refused further.
                if (!__result || item?.m_shared == null || item.m_shared.m_maxQuality <= 1)
                {
                    return;
                }

                // Un item qui n'est pas d'une variété garde la règle du jeu.
                if (StrainRegistry.FromTiered(item) == null)
                {
                    return;
                }

                // A stack of 0 or less means the item's whole stack. For example, stack 0 with
                // m_stack 7 needs room for 7.
                int wanted = stack <= 0 ? item.m_stack : stack;

                // RoomIn only counts room for the same name, quality and world level, bounded by
                // the maximum stack size.
                __result = Tiers.RoomIn(__instance, item.m_shared.m_name, item.m_quality, item.m_worldLevel,
                    item.m_shared.m_maxStackSize) >= wanted;
            }
        }
    }
}
