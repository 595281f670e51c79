using HarmonyLib;
using Ragnaroll.Content;
using Ragnaroll.Core;
using Ragnaroll.Cultivation;
using Ragnaroll.Gui;

namespace Ragnaroll.Patches
{
    [HarmonyPatch(typeof(Pickable), "Drop")]
    internal static class HarvestPatch
    {
        /// <summary>
        /// A ripe strain plant drops its harvest in place of its plain buds: buds at the tier of
        /// its mix and seeds of what its pollen made, into the picker's inventory. The trial goes
        /// into the grower's journal, a cross into the crossing journal. Returning false skips the
        /// game's drop; any other pickable drops as before.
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
            inventory.AddItem(strain.BudItemName, outcome.Yield, (int)outcome.Tier, 0, 0L, "", true, false);
            if (outcome.Seeds > 0)
            {
                inventory.AddItem(outcome.SeedStrain.SeedItemName, outcome.Seeds, 1, 0, 0L, "", true, false);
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
    }
}
