using HarmonyLib;
using Ragnaroll.Cultivation;

namespace Ragnaroll.Patches
{
    /// <summary>
    /// The sapling's genetics are held while Grow runs, for the ripe plant it spawns.
    /// </summary>
    internal static class GrowthPatch
    {
        private static PlantState.Snapshot s_growing;

        [HarmonyPatch(typeof(Plant), "Grow")]
        internal static class Sapling
        {
            /// <summary>
            /// Read before Grow removes the sapling. A plant that is not a strain's leaves an empty
            /// snapshot.
            /// </summary>
            private static void Prefix(Plant __instance)
            {
                PlantState state = PlantState.From(__instance.gameObject);
                s_growing = state == null ? default : state.Capture();
            }

            /// <summary>
            /// Finalizers run even when Grow throws, so no snapshot outlives its growth.
            /// </summary>
            private static void Finalizer()
            {
                s_growing = default;
            }
        }

        [HarmonyPatch(typeof(Pickable), "Awake")]
        internal static class Ripe
        {
            /// <summary>
            /// The ripe plant wakes inside Grow, in the sapling's place: it takes the sapling's
            /// strain and mix, and the pollen of the nearest other strain.
            /// </summary>
            private static void Postfix(Pickable __instance)
            {
                if (!s_growing.IsCultivated)
                {
                    return;
                }
                PlantState.From(__instance.gameObject)?.Restore(s_growing,
                    Pollination.NearestOtherStrain(__instance.gameObject, s_growing.StrainId));
            }
        }
    }
}
