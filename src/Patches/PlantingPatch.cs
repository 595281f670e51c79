using HarmonyLib;
using Ragnaroll.Content;
using Ragnaroll.Cultivation;

namespace Ragnaroll.Patches
{
    [HarmonyPatch(typeof(Piece), "SetCreator")]
    internal static class PlantingPatch
    {
        /// <summary>
        /// The game names the creator of every piece it places, once the piece stands in the world
        /// with its plant time set. A strain's sapling then records its strain and the planter's
        /// current mix for it; any other piece passes untouched.
        /// </summary>
        private static void Postfix(Piece __instance)
        {
            ZNetView view = __instance.GetComponent<ZNetView>();
            Strain strain = StrainRegistry.FromZNetView(view);
            if (strain == null)
            {
                return;
            }
            PlantState.From(view).Plant(strain.Id, FertilizerBench.Current(Player.m_localPlayer, strain.Id));
        }
    }
}
