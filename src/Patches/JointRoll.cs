/*
 * Runs a timed joint roll started from the inventory GUI. Start stores the papers, bud, strain and
 * count in static state. Advance is fed frame time and shows progress until RollSeconds pass, then
 * Finish trades the two stacks for joints. Only one roll exists at a time: Running is true while
 * papers are held, and Clear ends the roll on every path (finish, cancel, stale GUI). Resolve must
 * succeed first, because the drag and crafting-panel calls go through delegates bound to private
 * InventoryGui members; EndDrag is shared with pipe loading.
 */
using System;
using System.Reflection;
using HarmonyLib;
using Jotunn.Managers;
using Ragnaroll.Content;
using Ragnaroll.Core;
using Ragnaroll.Gui;
using UnityEngine;

namespace Ragnaroll.Patches
{
    internal static class JointRoll
    {
        /// <summary>
        /// Open delegates to private InventoryGui members. ResolveDelegates sets them once, and
        /// each stays null if its member couldn't be bound.
        /// </summary>
        private static Action<InventoryGui, ItemDrop.ItemData, Inventory, int> s_setupDragItem;
        private static Action<InventoryGui, bool> s_setSplitDropping;
        private static Action<InventoryGui, bool> s_updateCraftingPanel;
        private static bool s_resolved;
        private static InventoryGui s_gui;
        private static Inventory s_inventory;
        private static ItemDrop.ItemData s_papers;
        private static ItemDrop.ItemData s_bud;
        /// <summary>
        /// Chooses which stack Finish treats as the target, whose slot the joints take first when
        /// that stack is used up.
        /// </summary>
        private static bool s_papersTargeted;
        private static Strain s_strain;
        private static int s_count;
        private static float s_duration;
        private static float s_elapsed;
        private static CraftingStation s_workbench;
        /// <summary>
        /// Set after a failed lookup, so the lookup and its warning happen only once.
        /// </summary>
        private static bool s_workbenchMissing;
        private static AccessTools.FieldRef<Character, ZSyncAnimation> s_zanim;
        private static Player s_player;

        private const string CraftingAnimation = "crafting";
        private const float RollSeconds = 3f;

        internal static bool Running => s_papers != null;

        /// <summary>
        /// Reflection runs only on the first call. Later calls just report whether all three GUI
        /// delegates exist.
        /// </summary>
        internal static bool Resolve()
        {
            if (!s_resolved)
            {
                s_resolved = true;
                ResolveDelegates();
                RollProgress.Resolve();
            }
            return s_setupDragItem != null && s_setSplitDropping != null && s_updateCraftingPanel != null;
        }

        private static void ResolveDelegates()
        {
            try
            {
                s_setupDragItem = Open<Action<InventoryGui, ItemDrop.ItemData, Inventory, int>>(AccessTools.Method(typeof(InventoryGui), "SetupDragItem", new[] { typeof(ItemDrop.ItemData), typeof(Inventory), typeof(int) }));
                s_setSplitDropping = Open<Action<InventoryGui, bool>>(AccessTools.PropertySetter(typeof(InventoryGui), "IsSplitDropping"));
                s_updateCraftingPanel = Open<Action<InventoryGui, bool>>(AccessTools.Method(typeof(InventoryGui), "UpdateCraftingPanel", new[] { typeof(bool) }));
            }
            catch (Exception e)
            {
                Log.Error(string.Format("InventoryGui : délégués du glisser impossibles à créer : {0}", e));
                // Nulling this delegate makes Resolve report failure even if other delegates were
                // bound before the exception.
                s_setupDragItem = null;
            }
            if (s_setupDragItem == null || s_setSplitDropping == null || s_updateCraftingPanel == null)
            {
                Log.Error("InventoryGui a changé : les joints ne se rouleront pas, la pipe ne se bourrera ni ne se videra, et des feuilles lâchées sur une tête s'échangeront avec elle.");
            }
            try
            {
                s_zanim = AccessTools.FieldRefAccess<Character, ZSyncAnimation>("m_zanim");
            }
            catch (Exception e)
            {
                Log.Warning("Character.m_zanim introuvable : le joueur roulera et fumera la pipe sans geste. " + e.Message);
            }
        }

        private static T Open<T>(MethodInfo method) where T : Delegate
        {
            if (method != null)
            {
                // A null target with virtual dispatch gives an open delegate whose first parameter
                // is the InventoryGui instance.
                return AccessTools.MethodDelegate<T>(method, null, true);
            }
            return default(T);
        }

        internal static bool IsRolling(ItemDrop.ItemData item)
        {
            return item != null && item == s_papers;
        }

        /// <summary>
        /// A roll tied to another GUI instance is stale, so it is cleared and the new GUI is
        /// treated as idle.
        /// </summary>
        internal static bool Busy(InventoryGui gui)
        {
            if (!Running)
            {
                return false;
            }
            if (s_gui == gui)
            {
                return true;
            }
            Clear();
            return false;
        }

        internal static ItemDrop JointOf(Strain strain)
        {
            GameObject prefab = ObjectDB.instance == null ? null : ObjectDB.instance.GetItemPrefab(strain.JointItemName);
            if (prefab != null)
            {
                return prefab.GetComponent<ItemDrop>();
            }
            return null;
        }

        internal static bool HasRoom(Inventory inventory, ItemDrop.ItemData bud, ItemDrop.ItemData papers, int count, ItemDrop.ItemData.SharedData jointShared, int quality)
        {
            int maxStack = jointShared.m_maxStackSize;
            // Each stack that is used up entirely frees its slot for one full stack of joints.
            // Example: bud 5, papers 10, count 5, max stack 20, no room elsewhere gives 0 + 1 × 20
            // = 20 ≥ 5, so the roll fits.
            int freedSlots = (count == bud.m_stack ? 1 : 0) + (count == papers.m_stack ? 1 : 0);
            return Tiers.RoomIn(inventory, jointShared.m_name, quality, Game.m_worldLevel, maxStack) + freedSlots * maxStack >= count;
        }

        internal static void EndDrag(InventoryGui gui, InventoryGrid grid, Vector2i pos)
        {
            // Ends the drag in progress: split dropping is turned off, the touch selection moves
            // to the dropped cell, and the drag item is emptied.
            s_setSplitDropping(gui, false);
            if (ZInput.IsTouchActive())
            {
                grid.SetTouchSelection(pos);
            }
            s_setupDragItem(gui, null, null, 1);
        }

        private static CraftingStation Workbench()
        {
            if (s_workbench != null || s_workbenchMissing)
            {
                return s_workbench;
            }
            // Effects and the use animation are taken from the vanilla workbench, and the result
            // is cached.
            GameObject prefab = PrefabManager.Instance.GetPrefab("piece_workbench");
            s_workbench = prefab == null ? null : prefab.GetComponent<CraftingStation>();
            if (s_workbench == null)
            {
                s_workbenchMissing = true;
                Log.Warning("« piece_workbench » introuvable ou sans CraftingStation : le roulage prendra les sons de la fabrication dans l'inventaire.");
            }
            return s_workbench;
        }

        internal static void Start(InventoryGui gui, Player player, ItemDrop.ItemData papers, ItemDrop.ItemData bud, bool papersTargeted, Strain strain, int count)
        {
            s_gui = gui;
            s_inventory = player.GetInventory();
            s_papers = papers;
            s_bud = bud;
            s_papersTargeted = papersTargeted;
            s_strain = strain;
            s_count = count;
            s_elapsed = 0f;
            s_duration = RollSeconds;
            if (gui.CraftingVibration != null)
            {
                UnityEngine.Object.Instantiate(gui.CraftingVibration);
            }
            CraftingStation workbench = Workbench();
            (workbench != null ? workbench.m_craftItemEffects : gui.m_craftItemEffects)
                .Create(player.transform.position, Quaternion.identity, null, 1f, -1, default(ZDOID));
            // Kept so that Clear resets the animation on this same player.
            s_player = player;
            if (workbench != null)
            {
                Animate(player, workbench.m_useAnimation);
            }
            Log.Debug(string.Format("Roulage de {0} joints de « {1} » lancé, {2:0.0} s.", count, strain.Id, s_duration));
        }

        internal static void Advance(InventoryGui gui, Player player, float dt, ItemDrop.ItemData dragItem)
        {
            // A roll belongs to one GUI instance and one inventory. Losing either stack cancels
            // it.
            if (gui != s_gui)
            {
                Cancel("interface remplacée");
                return;
            }
            Inventory inventory = player.GetInventory();
            if (inventory != s_inventory || !inventory.ContainsItem(s_papers) || !inventory.ContainsItem(s_bud))
            {
                Cancel("une des deux piles a quitté sa case");
                return;
            }
            // Progress is elapsed time over duration, so 1.5 s into a 3 s roll shows 0.5.
            s_elapsed += dt;
            if (s_elapsed < s_duration)
            {
                RollProgress.Show(gui, inventory, s_papers, s_elapsed / s_duration);
                return;
            }
            Finish(gui, player, inventory, dragItem);
        }

        private static void Finish(InventoryGui gui, Player player, Inventory inventory, ItemDrop.ItemData dragItem)
        {
            ItemDrop.ItemData papers = s_papers;
            ItemDrop.ItemData bud = s_bud;
            ItemDrop.ItemData target = s_papersTargeted ? papers : bud;
            ItemDrop.ItemData source = s_papersTargeted ? bud : papers;
            Strain strain = s_strain;
            // The stacks may have shrunk since Start, so the count is capped by both. For example,
            // 10 requested with 6 bud and 8 papers rolls 6.
            int count = Mathf.Min(s_count, Mathf.Min(bud.m_stack, papers.m_stack));
            // State is cleared before any check, so every exit from here ends the roll.
            Clear();
            if (count <= 0 || bud.m_equipped || papers.m_equipped || player.IsTeleporting())
            {
                return;
            }
            ItemDrop joint = JointOf(strain);
            if (joint == null)
            {
                return;
            }
            ItemDrop.ItemData.SharedData jointShared = joint.m_itemData.m_shared;
            int maxStack = jointShared.m_maxStackSize;
            int quality = (int)Tiers.Of(bud);
            // On failure nothing is removed and the full-inventory message is shown.
            if (!HasRoom(inventory, bud, papers, count, jointShared, quality))
            {
                player.Message(MessageHud.MessageType.Center, "$inventory_full", 0, null, false);
                return;
            }
            Vector2i slot = new Vector2i(-1, -1);
            // Joints take over a slot only when they fit in one stack and a stack is fully used,
            // the target first. Otherwise (-1,-1) lets AddItem place them. Example: papers 3
            // targeted, bud 7, count 3 puts the joints in the papers' cell.
            if (count <= maxStack)
            {
                if (count == target.m_stack)
                {
                    slot = target.m_gridPos;
                }
                else if (count == source.m_stack)
                {
                    slot = source.m_gridPos;
                }
            }
            // Cheated inputs give cheated joints placed automatically, unless cheat checks are
            // bypassed.
            bool cheated = (bud.m_cheated || papers.m_cheated) && !PlayerProfile.s_bypassCheatChecks;
            if (cheated)
            {
                slot = new Vector2i(-1, -1);
            }
            // The drag is dropped before its stack leaves the inventory.
            if (dragItem == bud || dragItem == papers)
            {
                s_setupDragItem(gui, null, null, 1);
            }
            // Both stacks are removed before AddItem, so a freed slot is already empty when the
            // joints go in.
            inventory.RemoveItem(target, count);
            inventory.RemoveItem(source, count);
            inventory.AddItem(strain.JointItemName, count, quality, 0, 0L, "", slot, cheated, false, true);
            CraftingStation workbench = Workbench();
            (workbench != null ? workbench.m_craftItemDoneEffects : gui.m_craftItemDoneEffects)
                .Create(player.transform.position, Quaternion.identity, null, 1f, -1, default(ZDOID));
            // Refreshes the crafting panel after the inventory change.
            s_updateCraftingPanel(gui, false);
            player.Message(MessageHud.MessageType.TopLeft, Translations.Count(count, "$ragnaroll_roll_one", "$ragnaroll_roll"), 0, TierIcons.IconOf(jointShared, quality), false);
            Log.Debug(string.Format("{0} joints de « {1} » roulés, {2}.", count, strain.Id, Tiers.Of(quality)));
        }

        /// <summary>
        /// The vibration plays as feedback before the roll is cancelled.
        /// </summary>
        internal static void CancelFromClick(InventoryGui gui)
        {
            if (gui.CraftingVibration != null)
            {
                UnityEngine.Object.Instantiate(gui.CraftingVibration);
            }
            Cancel("clic sur les feuilles");
        }

        internal static void Cancel(string reason)
        {
            Log.Debug("Roulage annulé : " + reason + ".");
            Clear();
        }

        internal static ZSyncAnimation Animator(Character character)
        {
            if (s_zanim != null && character != null)
            {
                return s_zanim(character);
            }
            return null;
        }

        private static void Animate(Player player, int animation)
        {
            // Leaves the animation alone while the player is at a crafting station. Clear sends 0
            // through here.
            if (s_zanim == null || player == null || player.GetCurrentCraftingStation() != null)
            {
                return;
            }
            ZSyncAnimation zanim = s_zanim(player);
            if (zanim != null)
            {
                zanim.SetInt(CraftingAnimation, animation);
            }
        }

        private static void Clear()
        {
            // The animation is reset before s_player is nulled. Count, duration and elapsed time
            // are kept, since Start sets them again.
            Animate(s_player, 0);
            s_player = null;
            s_gui = null;
            s_inventory = null;
            s_papers = null;
            s_bud = null;
            s_strain = null;
            RollProgress.Hide();
        }
    }
}
