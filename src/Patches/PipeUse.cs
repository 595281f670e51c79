/*
 * Handles the pipe item. Load packs bud heads into it, Unload turns its contents back into bud,
 * and Use either hands it to a hovered interactable or smokes one load. Contents are read and
 * written through Pipe as a strain, a tier and a count stored on the item. Resolve binds the
 * private turn-toward animation once; without it, using the pipe on objects still works.
 */
using System;
using System.Reflection;
using HarmonyLib;
using Ragnaroll.Content;
using Ragnaroll.Core;
using UnityEngine;

namespace Ragnaroll.Patches
{
    internal static class PipeUse
    {
        private const string SmokeAnimation = "eat";

        private static Action<Humanoid, GameObject> s_interactAnimation;
        private static bool s_resolved;

        /// <summary>
        /// Reflection runs once. On failure the delegate stays null and a warning is logged, with
        /// the exception message if there was one.
        /// </summary>
        internal static void Resolve()
        {
            if (s_resolved)
            {
                return;
            }
            s_resolved = true;
            string detail = "";
            try
            {
                MethodInfo method = AccessTools.Method(typeof(Humanoid), "DoInteractAnimation", new[] { typeof(GameObject) });
                if (method != null)
                {
                    s_interactAnimation = AccessTools.MethodDelegate<Action<Humanoid, GameObject>>(method, null, true);
                }
            }
            catch (Exception e)
            {
                detail = " " + e.Message;
            }
            if (s_interactAnimation == null)
            {
                Log.Warning("Humanoid.DoInteractAnimation introuvable : la pipe utilisée sur un objet le sera sans que le joueur se tourne vers lui." + detail);
            }
        }

        internal static bool Load(InventoryGui gui, InventoryGrid grid, Vector2i pos, Player player, Inventory inventory, ItemDrop.ItemData pipe, ItemDrop.ItemData bud, int offered, Strain strain)
        {
            Tier tier = Tiers.Of(bud);
            int loaded = 0;
            // Only the same strain and tier can be topped up. A pipe holding anything else
            // refuses, with a message naming its contents.
            if (Pipe.TryRead(pipe, out Strain heldStrain, out Tier heldTier, out int heldCount))
            {
                if (heldStrain != strain || heldTier != tier)
                {
                    player.Message(MessageHud.MessageType.Center, string.Format(Translations.Get("$ragnaroll_pipe_holds"), Pipe.Describe(heldStrain, heldTier, heldCount)), 0, null, false);
                    return false;
                }
                loaded = heldCount;
            }
            // Adds only what fits. With 7 held, 5 offered and a Capacity of 10, 3 heads move.
            int added = Mathf.Min(offered, Pipe.Capacity - loaded);
            if (added <= 0)
            {
                player.Message(MessageHud.MessageType.Center, string.Format(Translations.Get("$ragnaroll_pipe_full"), Pipe.Describe(strain, tier, loaded)), 0, null, false);
                return false;
            }
            // A cheated bud marks the pipe cheated. An honest bud never clears an existing mark.
            bool cheated = bud.m_cheated && !PlayerProfile.s_bypassCheatChecks;
            // The icon is read before RemoveItem, which may take the whole stack away.
            Sprite icon = bud.GetIcon();
            inventory.RemoveItem(bud, added);
            Pipe.Write(pipe, strain, tier, loaded + added);
            if (cheated)
            {
                pipe.m_cheated = true;
            }
            gui.m_moveItemEffects.Create(gui.transform.position, Quaternion.identity, null, 1f, -1, default(ZDOID));
            player.Message(MessageHud.MessageType.TopLeft, Translations.Count(added, "$ragnaroll_pipe_loaded_one", "$ragnaroll_pipe_loaded"), 0, icon, false);
            // Every path through Load returns false, whether or not heads were added.
            JointRoll.EndDrag(gui, grid, pos);
            Log.Debug(string.Format("Pipe bourrée de {0} têtes de « {1} », {2} : {3} / {4}.", added, strain.Id, tier, loaded + added, Pipe.Capacity));
            return false;
        }

        /// <summary>
        /// Returns true when the click was handled, including the full-inventory refusal. Returns
        /// false when there is no usable player, the pipe isn't in the local player's own
        /// inventory, it holds nothing, or the bud prefab can't be found.
        /// </summary>
        internal static bool Unload(InventoryGui gui, InventoryGrid grid, ItemDrop.ItemData pipe)
        {
            Player player = Player.m_localPlayer;
            if (player == null || player.IsTeleporting())
            {
                return false;
            }
            Inventory inventory = player.GetInventory();
            if (grid.GetInventory() != inventory || !inventory.ContainsItem(pipe))
            {
                return false;
            }
            if (!Pipe.TryRead(pipe, out Strain strain, out Tier tier, out int count))
            {
                return false;
            }
            GameObject prefab = ObjectDB.instance.GetItemPrefab(strain.BudItemName);
            ItemDrop budDrop = prefab == null ? null : prefab.GetComponent<ItemDrop>();
            if (budDrop == null)
            {
                return false;
            }
            ItemDrop.ItemData.SharedData budShared = budDrop.m_itemData.m_shared;
            int quality = (int)tier;
            // All or nothing: the pipe is emptied only if every head fits as bud of the stored
            // tier.
            if (Tiers.RoomIn(inventory, budShared.m_name, quality, Game.m_worldLevel, budShared.m_maxStackSize) < count)
            {
                player.Message(MessageHud.MessageType.Center, "$inventory_full", 0, null, false);
                return true;
            }
            bool cheated = pipe.m_cheated && !PlayerProfile.s_bypassCheatChecks;
            // Contents are cleared before the bud is added. The pipe's cheat mark carries over to
            // the bud.
            Pipe.Clear(pipe);
            inventory.AddItem(strain.BudItemName, count, quality, 0, 0L, "", new Vector2i(-1, -1), cheated, false, true);
            gui.m_moveItemEffects.Create(gui.transform.position, Quaternion.identity, null, 1f, -1, default(ZDOID));
            player.Message(MessageHud.MessageType.TopLeft, Translations.Count(count, "$ragnaroll_pipe_unloaded_one", "$ragnaroll_pipe_unloaded"), 0, TierIcons.IconOf(budShared, quality), false);
            Log.Debug(string.Format("Pipe vidée : {0} têtes de « {1} », {2}.", count, strain.Id, tier));
            return true;
        }

        internal static void Use(Player player, ItemDrop.ItemData pipe, bool fromInventoryGui)
        {
            // Outside the inventory GUI, a hovered interactable that accepts the pipe takes
            // priority over smoking.
            if (!fromInventoryGui && UseOnHovered(player, pipe))
            {
                return;
            }
            if (!Pipe.TryRead(pipe, out Strain strain, out Tier tier, out int count))
            {
                player.Message(MessageHud.MessageType.Center, "$ragnaroll_pipe_nothing", 0, null, false);
                return;
            }
            // A load is spent only when Smoking.Smoke succeeds. The eat trigger serves as the
            // smoking gesture.
            if (!Smoking.Smoke(player, strain, tier))
            {
                return;
            }
            ZSyncAnimation zanim = JointRoll.Animator(player);
            if (zanim != null)
            {
                zanim.SetTrigger(SmokeAnimation);
            }
            Pipe.Write(pipe, strain, tier, count - 1);
        }

        private static bool UseOnHovered(Player player, ItemDrop.ItemData pipe)
        {
            // Needs a Hoverable and an Interactable above the hovered object, and the item must be
            // accepted by UseItem before the player turns toward it.
            GameObject hovered = player.GetHoverObject();
            if (hovered == null || hovered.GetComponentInParent<Hoverable>() == null)
            {
                return false;
            }
            Interactable interactable = hovered.GetComponentInParent<Interactable>();
            if (interactable == null || !interactable.UseItem(player, pipe))
            {
                return false;
            }
            s_interactAnimation?.Invoke(player, hovered);
            return true;
        }
    }
}
