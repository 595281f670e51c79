/*
 * When a character that carries a defeat global key dies, this sets the unlock key of the strain
 * tied to that key as a world global key.
 */
using HarmonyLib;
using Ragnaroll.Content;

namespace Ragnaroll.Patches
{
    [HarmonyPatch(typeof(Character), "OnDeath")]
    internal static class BossPatch
    {
        private static void Prefix(Character __instance, ZNetView ___m_nview)
        {
            string key = __instance.m_defeatSetGlobalKey;
            if (string.IsNullOrEmpty(key))
            {
                return;
            }
            // Only the peer that owns the network view sets the key. A missing view counts as
            // local.
            if (___m_nview != null && !___m_nview.IsOwner())
            {
                return;
            }
            Strain strain = StrainRegistry.FromUnlockKey(key);
            if (strain == null)
            {
                return;
            }
            ZoneSystem.instance.SetGlobalKey(strain.ModUnlockKey);
        }
    }
}
