using HarmonyLib;
using Ragnaroll.Content;
using Ragnaroll.Core;
using Ragnaroll.Cultivation;

namespace Ragnaroll.Patches
{
    internal static class HoverPatch
    {
        private const string UseKeyHint = "[<color=yellow><b>$KEY_Use</b></color>] ";

        [HarmonyPatch(typeof(Plant), "GetHoverText")]
        internal static class Sapling
        {
            /// <summary>
            /// Below the game's name and health, a strain's sapling shows its stage and what it
            /// needs, then the use key's hint when a healthy plant has a care due.
            /// </summary>
            private static void Postfix(Plant __instance, ref string __result)
            {
                ZNetView view = __instance.GetComponent<ZNetView>();
                Strain strain = StrainRegistry.FromZNetView(view);
                if (strain == null)
                {
                    return;
                }
                PlantState state = PlantState.From(view);
                CareAction care = PlantCare.Pending(state, strain);
                string need = care == CareAction.Water ? "$ragnaroll_hover_care_thirsty"
                    : care == CareAction.Prune ? "$ragnaroll_hover_care_prune" : "$ragnaroll_hover_care_none";
                __result += "\n" + Translations.Get("$ragnaroll_hover_stage_" + PlantCare.StageOf(state, strain).ToString().ToLowerInvariant())
                    + ", " + Translations.Get(need);
                // TendablePlant refuses a plant that is not healthy, so no hint is offered for it.
                if (care != CareAction.None && __instance.GetStatus() == Plant.Status.Healthy)
                {
                    __result += "\n" + Translations.Get(UseKeyHint + (care == CareAction.Water ? "$ragnaroll_hover_water" : "$ragnaroll_hover_prune"));
                }
            }
        }

        [HarmonyPatch(typeof(Pickable), "GetHoverText")]
        internal static class Ripe
        {
            /// <summary>A ripe strain plant that pollen reached names the pollinating strain.</summary>
            private static void Postfix(Pickable __instance, ref string __result)
            {
                Strain pollen = StrainRegistry.ById(PlantState.From(__instance.gameObject)?.PollenStrainId);
                if (pollen == null || string.IsNullOrEmpty(__result))
                {
                    return;
                }
                __result += "\n" + Translations.Get("$ragnaroll_hover_pollinated") + " " + Translations.Get(pollen.NameToken);
            }
        }
    }
}
