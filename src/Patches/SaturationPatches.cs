using HarmonyLib;
using Ragnaroll.Cultivation;

namespace Ragnaroll.Patches
{
    /// <summary>
    /// La saturation d'une connexion à l'autre : rétablie quand le joueur apparaît, vidée quand
    /// il se réveille d'une nuit de sommeil.
    /// </summary>
    internal static class SaturationPatches
    {
        [HarmonyPatch(typeof(Player), "OnSpawned")]
        internal static class RestoreOnSpawn
        {
            // The game loads the saved custom data before the player spawns, so it is there to
            // read.
            private static void Postfix(Player __instance)
            {
                SaturationEffect.Restore(__instance);
            }
        }

        [HarmonyPatch(typeof(Player), "SetSleeping")]
        internal static class ClearOnWaking
        {
            /// <summary>
            /// Only a sleeper who wakes clears it; lying down, or a call that changes nothing,
            /// leaves it.
            /// </summary>
            private static void Prefix(Player __instance, bool sleep)
            {
                if (!sleep && __instance.IsSleeping())
                {
                    SaturationEffect.Clear(__instance);
                }
            }
        }
    }
}
