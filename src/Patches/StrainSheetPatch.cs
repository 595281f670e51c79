/*
 * When the local player uses a seed from the inventory GUI, this plays a click and opens that
 * strain's sheet panel instead of running UseItem. Other items, callers and characters fall
 * through to the game.
 */
using HarmonyLib;
using Ragnaroll.Content;
using Ragnaroll.Gui;

namespace Ragnaroll.Patches
{
    [HarmonyPatch(typeof(Humanoid), "UseItem")]
    internal static class StrainSheetPatch
    {
        private static bool Prefix(Humanoid __instance, ItemDrop.ItemData item, bool fromInventoryGui)
        {
            if (!fromInventoryGui || item == null)
            {
                return true;
            }
            if (__instance != Player.m_localPlayer)
            {
                return true;
            }
            Strain strain = StrainRegistry.FromSeed(item);
            if (strain == null)
            {
                return true;
            }
            Widgets.PlayClick();
            StrainSheetPanel.Open(strain);
            // Returning false skips the original UseItem.
            return false;
        }
    }
}
