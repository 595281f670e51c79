// Stand-in for the game's items: ItemDrop with its ItemData and SharedData, the tooltip lines and
// icons, and Inventory with the game's stacking rules (same name, quality and world level).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

[Serializable]
public struct Vector2i : IEquatable<Vector2i>
{
    public int x;
    public int y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public bool Equals(Vector2i other) => x == other.x && y == other.y;
    public override bool Equals(object obj) => obj is Vector2i other && Equals(other);
    public override int GetHashCode() => x * 397 ^ y;
    public static bool operator ==(Vector2i a, Vector2i b) => a.Equals(b);
    public static bool operator !=(Vector2i a, Vector2i b) => !a.Equals(b);
    public override string ToString() => "(" + x + ", " + y + ")";
}

public static partial class PlayerProfile
{
    /// <summary>Lets items made with cheats pass as honest ones.</summary>
    public static bool s_bypassCheatChecks;
}

public partial class ItemDrop : MonoBehaviour, Interactable
{
    public ItemData m_itemData = new ItemData();

    private void Awake()
    {
        if (m_itemData.m_dropPrefab == null && ObjectDB.instance != null)
        {
            m_itemData.m_dropPrefab = ObjectDB.instance.GetItemPrefab(ZNetView.GetPrefabName(gameObject));
        }
    }

    /// <summary>The item lying in the world: a copy of its drop prefab at the position, holding the item with this stack.</summary>
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        ItemDrop drop = Instantiate(item.m_dropPrefab, position, rotation).GetComponent<ItemDrop>();
        drop.m_itemData = item.Clone();
        drop.m_itemData.m_stack = amount;
        return drop;
    }

    /// <summary>Picking it up with the use key: what the inventory takes goes into it, the rest stays on the ground.</summary>
    public bool Interact(Humanoid character, bool repeat, bool alt)
    {
        if (repeat) return false;
        Inventory inventory = character.GetInventory();
        int taken = m_itemData.m_stack;
        while (taken > 0 && !inventory.CanAddItem(m_itemData, taken)) taken--;
        if (taken == 0) return false;
        ItemData item = m_itemData.Clone();
        item.m_stack = taken;
        inventory.AddItem(item);
        m_itemData.m_stack -= taken;
        if (m_itemData.m_stack == 0) ZNetScene.instance.Destroy(gameObject);
        return true;
    }

    public bool UseItem(Humanoid user, ItemData item) => false;

    [Serializable]
    public class ItemData
    {
        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public int m_variant;
        public int m_worldLevel;
        public long m_crafterID;
        public string m_crafterName = "";
        public Vector2i m_gridPos = new Vector2i(0, 0);
        public bool m_equipped;
        public bool m_pickedUp;
        public bool m_cheated;
        public SharedData m_shared = new SharedData();

        [NonSerialized] public GameObject m_dropPrefab;
        [NonSerialized] public Dictionary<string, string> m_customData = new Dictionary<string, string>();

        public enum ItemType
        {
            Material = 1,
            Consumable = 2,
            Misc = 16,
            Tool = 19
        }

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public Sprite[] m_icons = new Sprite[0];
            public ItemType m_itemType = ItemType.Misc;
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public float m_scaleByQuality;
            public float m_scaleWeightByQuality;
            public float m_weight = 1f;
            public int m_value;
            public bool m_teleportable = true;
            public bool m_useDurability;
            public float m_maxDurability = 100f;
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public StatusEffect m_consumeStatusEffect;
            public PieceTable m_buildPieces;
        }

        public ItemData Clone()
        {
            var copy = (ItemData)MemberwiseClone();
            copy.m_customData = new Dictionary<string, string>(m_customData);
            return copy;
        }

        /// <summary>
        /// Weight here is the base weight times the stack, whatever the quality; the game's
        /// GetWeight also adds m_scaleWeightByQuality for each quality level above 1, so higher
        /// qualities weigh more there.
        /// </summary>
        public float GetWeight() => m_shared.m_weight * m_stack;

        public int GetValue() => m_shared.m_value * m_stack;

        public Sprite GetIcon()
        {
            Sprite[] icons = m_shared.m_icons;
            if (icons == null || icons.Length == 0) return null;
            // An empty icon list gives null and an out-of-range variant is clamped in this stub,
            // while the game indexes the icon list by the variant directly.
            return icons[Mathf.Clamp(m_variant, 0, icons.Length - 1)];
        }

        public string GetTooltip(int stackOverride = -1)
        {
            return GetTooltip(this, m_quality, false, m_worldLevel, stackOverride, false);
        }

        /// <summary>
        /// The game's tooltip: description, then one line per fact. The value line reads
        /// "$item_value: &lt;color=orange&gt;unit (total $item_total)&lt;/color&gt;" and the quality line
        /// "$item_quality: &lt;color=orange&gt;n&lt;/color&gt;"; an item with a consume effect ends with the
        /// effect's tooltip at the item's level.
        /// </summary>
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride, bool showInfo)
        {
            // Only these few lines are written in this stub; the game's tooltip also lists
            // durability, food stamina and eitr, damage, armor and other stats.
            var text = new StringBuilder(256);
            text.Append(item.m_shared.m_description);
            text.Append("\n");
            if (item.m_shared.m_itemType == ItemType.Consumable && item.m_shared.m_food > 0f)
            {
                text.AppendFormat(CultureInfo.InvariantCulture, "\n$item_food_health: <color=orange>{0}</color>", item.m_shared.m_food);
            }
            if (item.m_crafterID != 0L)
            {
                text.AppendFormat("\n$item_crafter: <color=orange>{0}</color>", item.m_crafterName);
            }
            if (!item.m_shared.m_teleportable)
            {
                text.Append("\n$item_noteleport");
            }
            if (item.m_shared.m_value > 0)
            {
                text.AppendFormat(CultureInfo.InvariantCulture, "\n$item_value: <color=orange>{0} ({1} $item_total)</color>", item.m_shared.m_value, item.GetValue());
            }
            text.AppendFormat(CultureInfo.InvariantCulture, "\n$item_weight: <color=orange>{0}</color>", item.GetWeight().ToString("0.0", CultureInfo.InvariantCulture));
            if (item.m_shared.m_maxQuality > 1 && !crafting)
            {
                text.AppendFormat(CultureInfo.InvariantCulture, "\n$item_quality: <color=orange>{0}</color>", qualityLevel);
            }
            StatusEffect effect = item.m_shared.m_consumeStatusEffect;
            if (effect != null)
            {
                StatusEffect atLevel = effect.Clone();
                atLevel.SetLevel(qualityLevel, 0f);
                text.AppendFormat("\n\n$item_seteffect: <color=orange>{0}</color>\n{1}", effect.m_name, atLevel.GetTooltipString());
            }
            return text.ToString();
        }

        /// <summary>Minutes and seconds, as the game's effect tooltips write a duration.</summary>
        public static string GetDurationString(float time)
        {
            int total = Mathf.CeilToInt(time);
            int minutes = total / 60;
            int seconds = total % 60;
            if (minutes > 0 && seconds > 0) return minutes + "m " + seconds + "s";
            if (minutes > 0) return minutes + "m ";
            return seconds + "s ";
        }
    }
}

/// <summary>A grid of item stacks: the player's inventory, a chest's.</summary>
public partial class Inventory
{
    private readonly int m_width;
    private readonly int m_height;
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public Action m_onChanged;

    /// <summary>
    /// The name and background sprite are ignored in this stub, unlike the game's Inventory, which
    /// keeps both.
    /// </summary>
    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_width = w;
        m_height = h;
    }

    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);
    public int NrOfItems() => m_inventory.Count;

    public int GetEmptySlots() => m_width * m_height - m_inventory.Count;

    public ItemDrop.ItemData GetItemAt(int x, int y)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_gridPos.x == x && item.m_gridPos.y == y) return item;
        }
        return null;
    }

    public int CountItems(string name, int quality = -1)
    {
        int count = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_shared.m_name == name && (quality < 0 || item.m_quality == quality)) count += item.m_stack;
        }
        return count;
    }

    /// <summary>
    /// Room for the stack: what stacks of the same name and world level lack, whatever their
    /// quality (adding stacks by quality too, which the mod's RoomForTier narrows), then empty slots.
    /// </summary>
    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        if (stack <= 0) stack = item.m_stack;
        return FreeStackSpace(item.m_shared.m_name, item.m_worldLevel) + GetEmptySlots() * item.m_shared.m_maxStackSize >= stack;
    }

    public bool CanAddItem(GameObject prefab, int stack = -1)
    {
        ItemDrop drop = prefab.GetComponent<ItemDrop>();
        return drop != null && CanAddItem(drop.m_itemData, stack);
    }

    private int FreeStackSpace(string name, int worldLevel)
    {
        int space = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_shared.m_name == name && item.m_worldLevel == worldLevel) space += Math.Max(0, item.m_shared.m_maxStackSize - item.m_stack);
        }
        return space;
    }

    private static bool SameKind(ItemDrop.ItemData item, string name, int quality, int worldLevel)
    {
        return item.m_shared.m_name == name && item.m_quality == quality && item.m_worldLevel == worldLevel;
    }

    /// <summary>Adds an item as it is: topping up stacks of its kind, then filling empty slots.</summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (!CanAddItem(item, item.m_stack)) return false;
        int left = item.m_stack;
        foreach (ItemDrop.ItemData stack in m_inventory)
        {
            if (left <= 0) break;
            if (!SameKind(stack, item.m_shared.m_name, item.m_quality, item.m_worldLevel)) continue;
            int moved = Math.Min(left, stack.m_shared.m_maxStackSize - stack.m_stack);
            if (moved <= 0) continue;
            stack.m_stack += moved;
            left -= moved;
        }
        bool first = true;
        while (left > 0)
        {
            Vector2i slot = FindEmptySlot();
            if (slot.x < 0) break;
            ItemDrop.ItemData placed = first ? item : item.Clone();
            first = false;
            placed.m_stack = Math.Min(left, item.m_shared.m_maxStackSize);
            placed.m_gridPos = slot;
            left -= placed.m_stack;
            m_inventory.Add(placed);
        }
        Changed();
        return left == 0;
    }

    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName, bool pickedUp = false, bool cheated = false)
    {
        return AddItem(name, stack, quality, variant, crafterID, crafterName, new Vector2i(-1, -1), cheated, pickedUp, true);
    }

    /// <summary>
    /// Makes items from a prefab by name. A position inside the grid puts them there when it is
    /// empty; otherwise they go where they fit. Null when the prefab is unknown or nothing fits.
    /// </summary>
    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName, Vector2i position, bool cheated, bool pickedUp, bool notify)
    {
        GameObject prefab = ObjectDB.instance == null ? null : ObjectDB.instance.GetItemPrefab(name);
        ItemDrop drop = prefab == null ? null : prefab.GetComponent<ItemDrop>();
        if (drop == null) return null;
        ItemDrop.ItemData item = drop.m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_quality = Mathf.Clamp(quality, 1, Math.Max(1, item.m_shared.m_maxQuality));
        item.m_variant = variant;
        item.m_crafterID = crafterID;
        item.m_crafterName = crafterName;
        item.m_cheated = cheated;
        item.m_pickedUp = pickedUp;
        item.m_worldLevel = Game.m_worldLevel;
        item.m_stack = stack;
        if (!CanAddItem(item, stack)) return null;
        bool inGrid = position.x >= 0 && position.y >= 0 && position.x < m_width && position.y < m_height;
        if (inGrid && GetItemAt(position.x, position.y) == null && stack <= item.m_shared.m_maxStackSize)
        {
            item.m_gridPos = position;
            m_inventory.Add(item);
            Changed();
            return item;
        }
        return AddItem(item) ? item : null;
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Remove(item)) return false;
        Changed();
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item)) return false;
        item.m_stack -= Math.Min(amount, item.m_stack);
        if (item.m_stack <= 0) m_inventory.Remove(item);
        Changed();
        return true;
    }

    public void RemoveItem(string name, int amount, int itemQuality = -1)
    {
        foreach (ItemDrop.ItemData item in m_inventory.ToArray())
        {
            if (amount <= 0) break;
            if (item.m_shared.m_name != name || (itemQuality >= 0 && item.m_quality != itemQuality)) continue;
            int taken = Math.Min(amount, item.m_stack);
            item.m_stack -= taken;
            amount -= taken;
            if (item.m_stack <= 0) m_inventory.Remove(item);
        }
        Changed();
    }

    public void RemoveAll()
    {
        m_inventory.Clear();
        Changed();
    }

    /// <summary>Moves a stack to a free slot of this same inventory.</summary>
    public void MoveItemToThis(ItemDrop.ItemData item, int x, int y)
    {
        item.m_gridPos = new Vector2i(x, y);
        Changed();
    }

    private Vector2i FindEmptySlot()
    {
        for (int y = 0; y < m_height; y++)
        {
            for (int x = 0; x < m_width; x++)
            {
                if (GetItemAt(x, y) == null) return new Vector2i(x, y);
            }
        }
        return new Vector2i(-1, -1);
    }

    public void Changed() => m_onChanged?.Invoke();
}
