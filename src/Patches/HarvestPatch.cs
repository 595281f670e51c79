using HarmonyLib;
using Ragnaroll.Content;
using Ragnaroll.Core;
using Ragnaroll.Cultivation;
using Ragnaroll.Gui;
using UnityEngine;

namespace Ragnaroll.Patches
{
    [HarmonyPatch(typeof(Pickable), "Drop")]
    internal static class HarvestPatch
    {
        /// <summary>
        /// A ripe strain plant drops its harvest in place of its plain buds: buds at the tier of
        /// its mix and seeds of what its pollen made, into the picker's inventory, what it can't
        /// take on the ground. The trial goes into the grower's journal, a cross into the crossing
        /// journal. Returning false skips the game's drop; any other pickable drops as before.
        /// </summary>
        private static bool Prefix(Pickable __instance, Humanoid picker)
        {
            ZNetView view = __instance.GetComponent<ZNetView>();
            Strain strain = StrainRegistry.FromZNetView(view);
            if (strain == null || picker == null)
            {
                return true;
            }
            PlantState state = PlantState.From(view);
            HarvestOutcome outcome = HarvestOutcome.Of(state, strain);
            Inventory inventory = picker.GetInventory();
            Vector3 at = __instance.transform.position;
            Give(inventory, strain.BudItemName, outcome.Yield, (int)outcome.Tier, at);
            if (outcome.Seeds > 0)
            {
                Give(inventory, outcome.SeedStrain.SeedItemName, outcome.Seeds, 1, at);
            }

            Player player = picker as Player;
            GrowerJournal.Record(player, strain.Id, state.Npk, outcome.FertilizerScore, outcome.Yield);
            if (outcome.Pollen != null)
            {
                // The pair draws the cross only once its seeds come of it.
                Strain drew = outcome.SeedStrain == strain ? null : outcome.SeedStrain;
                CrossingJournal.Record(player, strain.Id, outcome.Pollen.Id, drew);
                string pollen = Translations.Get(outcome.Pollen.NameToken);
                string text = outcome.LockedHybrid != null
                    ? string.Format(Translations.Get("$ragnaroll_harvest_cross_locked"), pollen, Translations.Get(outcome.LockedHybrid.UnlockBossToken))
                    : drew != null
                        ? string.Format(Translations.Get("$ragnaroll_harvest_cross"), pollen, Translations.Get(drew.NameToken))
                        : string.Format(Translations.Get("$ragnaroll_harvest_cross_none"), pollen);
                picker.Message(MessageHud.MessageType.TopLeft, text);
            }
            HarvestMessage.Add(strain, outcome.Tier, outcome.Yield, outcome.Seeds);
            return false;
        }

        /// <summary>
        /// What the inventory takes goes into it; the rest lies on the ground at the plant, as the
        /// game drops a pickable's yield, with its tier.
        /// </summary>
        private static void Give(Inventory inventory, string itemName, int amount, int quality, Vector3 at)
        {
            GameObject prefab = ObjectDB.instance.GetItemPrefab(itemName);
            ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
            item.m_dropPrefab = prefab;
            item.m_quality = quality;
            item.m_worldLevel = Game.m_worldLevel;
            int taken = amount;
            while (taken > 0 && !inventory.CanAddItem(item, taken)) taken--;
            if (taken > 0)
            {
                inventory.AddItem(itemName, taken, quality, 0, 0L, "", true, false);
            }
            if (taken < amount)
            {
                ItemDrop.DropItem(item, amount - taken, at, Quaternion.identity);
            }
        }
    }
}
