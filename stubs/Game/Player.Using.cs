// Stand-in for the game's ways of using an item: a right click on an inventory slot, and the hotbar keys.
using System;
using UnityEngine;

public partial class InventoryGrid
{
    public Action<InventoryGrid, ItemDrop.ItemData, Vector2i> m_onRightClick;

    /// <summary>Stand-in control: a right click on the slot, as the game's element button reports it.</summary>
    public void OnRightClick(Vector2i pos)
    {
        m_onRightClick?.Invoke(this, m_inventory == null ? null : m_inventory.GetItemAt(pos.x, pos.y), pos);
    }
}

public partial class InventoryGui
{
    /// <summary>The game's right click on a slot: the local player uses the item there.</summary>
    private void OnRightClickItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos)
    {
        Player player = Player.m_localPlayer;
        if (item != null && player != null) player.UseItem(grid.GetInventory(), item, true);
    }
}

public partial class Player
{
    /// <summary>The keys 1 to 8 use the item in the first row's slot of that number.</summary>
    private void Update()
    {
        if (m_localPlayer != this) return;
        for (int slot = 1; slot <= 8; slot++)
        {
            if (Input.GetKeyDown(KeyCode.Alpha0 + slot)) UseHotbarItem(slot);
        }
    }

    public void UseHotbarItem(int index)
    {
        ItemDrop.ItemData item = m_inventory.GetItemAt(index - 1, 0);
        if (item != null) UseItem(null, item, false);
    }
}
