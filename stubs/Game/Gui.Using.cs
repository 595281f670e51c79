// Stand-in for the game's use of an item: a right click on an inventory grid's slot, and a hotbar key.
using System;
using UnityEngine;

public partial class InventoryGrid
{
    public Action<InventoryGrid, ItemDrop.ItemData, Vector2i> m_onRightClick;

    /// <summary>Stand-in control: a right click on the slot, as the game's element button reports it.</summary>
    public void OnRightClick(Vector2i pos)
    {
        ItemDrop.ItemData item = m_inventory == null ? null : m_inventory.GetItemAt(pos.x, pos.y);
        m_onRightClick?.Invoke(this, item, pos);
    }
}

public partial class InventoryGui
{
    /// <summary>The game's right click on a slot: the item is used from the inventory screen.</summary>
    private void OnRightClickItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos)
    {
        Player player = Player.m_localPlayer;
        if (item != null && player != null && m_dragItem == null) player.UseItem(grid.GetInventory(), item, true);
    }
}

public partial class Player
{
    /// <summary>A hotbar key: the item in that slot of the first row is used, not from the inventory screen.</summary>
    public void UseHotbarItem(int index)
    {
        ItemDrop.ItemData item = m_inventory.GetItemAt(index - 1, 0);
        if (item != null) UseItem(null, item, false);
    }
}
