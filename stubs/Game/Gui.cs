// Stand-in for the game's GUI: the inventory screen (its grids, crafting tab, skills dialog and
// other panels), the store, the enemy HUD with its level stars, the message HUD, and the small
// widgets the game puts on its buttons and bars.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>A slot of an inventory grid as drawn: icon, amount and quality texts.</summary>
public partial class InventoryElement
{
    public Vector2i m_pos;
    public GameObject m_go;
    public Image m_icon;
    public TMP_Text m_amount;
    public TMP_Text m_quality;
    public bool m_used;
}

public partial class InventoryGrid : MonoBehaviour
{
    public enum Modifier
    {
        Select,
        Move
    }

    public GameObject m_elementPrefab;
    public Action<InventoryGrid, ItemDrop.ItemData, Vector2i, Modifier> m_onSelected;

    private Inventory m_inventory;
    private readonly List<InventoryElement> m_elements = new List<InventoryElement>();

    public Inventory GetInventory() => m_inventory;

    public void UpdateInventory(Inventory inventory, Player player, ItemDrop.ItemData dragItem)
    {
        m_inventory = inventory;
        UpdateGui(player, dragItem);
    }

    /// <summary>One element per slot, row by row, showing the item there: icon, amount, quality.</summary>
    private void UpdateGui(Player player, ItemDrop.ItemData dragItem)
    {
        if (m_inventory == null) return;
        int width = m_inventory.GetWidth();
        int height = m_inventory.GetHeight();
        while (m_elements.Count < width * height)
        {
            int index = m_elements.Count;
            GameObject go = m_elementPrefab != null
                ? Instantiate(m_elementPrefab, transform, false)
                : new GameObject("element", typeof(RectTransform));
            go.SetActive(true);
            if (go.transform.parent != transform) go.transform.SetParent(transform, false);
            m_elements.Add(new InventoryElement
            {
                m_pos = new Vector2i(index % width, index / width),
                m_go = go,
                m_icon = Child<Image>(go, "icon"),
                m_amount = Child<TMP_Text>(go, "amount"),
                m_quality = Child<TMP_Text>(go, "quality"),
            });
        }
        foreach (InventoryElement element in m_elements)
        {
            element.m_used = false;
            element.m_icon.enabled = false;
            element.m_amount.enabled = false;
            element.m_quality.enabled = false;
        }
        // Only the icon, amount and quality are drawn; the game's slots also show durability and
        // equipped marks.
        foreach (ItemDrop.ItemData item in m_inventory.GetAllItems())
        {
            InventoryElement element = GetElement(item.m_gridPos.x, item.m_gridPos.y, width);
            if (element == null) continue;
            element.m_used = true;
            element.m_icon.enabled = true;
            element.m_icon.sprite = item.GetIcon();
            element.m_icon.color = item == dragItem ? Color.grey : Color.white;
            bool stacks = item.m_shared.m_maxStackSize > 1;
            element.m_amount.enabled = stacks;
            if (stacks) element.m_amount.text = item.m_stack + "/" + item.m_shared.m_maxStackSize;
            element.m_quality.enabled = item.m_shared.m_maxQuality > 1;
            if (item.m_shared.m_maxQuality > 1) element.m_quality.text = item.m_quality.ToString();
        }
    }

    private static T Child<T>(GameObject go, string name) where T : Component
    {
        Transform child = go.transform.Find(name);
        if (child == null)
        {
            child = new GameObject(name, typeof(RectTransform)).transform;
            child.SetParent(go.transform, false);
        }
        T found = child.GetComponent<T>();
        return found != null ? found : child.gameObject.AddComponent<T>();
    }

    public InventoryElement GetElement(int x, int y, int width)
    {
        int index = y * width + x;
        return x >= 0 && y >= 0 && x < width && index < m_elements.Count ? m_elements[index] : null;
    }

    /// <summary>Stand-in control: a click on the slot, as the game's element button reports it.</summary>
    public void OnLeftClick(Vector2i pos, Modifier mod = Modifier.Select)
    {
        ItemDrop.ItemData item = m_inventory == null ? null : m_inventory.GetItemAt(pos.x, pos.y);
        m_onSelected?.Invoke(this, item, pos, mod);
    }

    /// <summary>
    /// This does nothing here; the game moves its gamepad selection highlight to the slot.
    /// </summary>
    public void SetTouchSelection(Vector2i pos)
    {
    }
}

public partial class SkillsDialog : MonoBehaviour
{
}

public partial class TextsDialog : MonoBehaviour
{
}

/// <summary>The inventory screen.</summary>
public partial class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public Button m_tabCraft;
    public InventoryGrid m_playerGrid;
    public SkillsDialog m_skillsDialog;
    public TextsDialog m_textsDialog;
    public GameObject m_trophiesPanel;
    public GameObject m_achievementsPanel;
    public GameObject m_inventoryRoot;
    public GuiBar m_craftProgressBar;
    public GameObject m_craftingVibration;
    public EffectList m_craftItemEffects = new EffectList();
    public EffectList m_craftItemDoneEffects = new EffectList();
    public EffectList m_moveItemEffects = new EffectList();

    private ItemDrop.ItemData m_dragItem;
    private Inventory m_dragInventory;
    private int m_dragAmount = 1;
    private GameObject m_dragGo;

    public GameObject CraftingVibration => m_craftingVibration;
    public bool IsSplitDropping { get; private set; }

    public bool IsSkillsPanelOpen => m_skillsDialog != null && m_skillsDialog.gameObject.activeInHierarchy;
    public bool IsTextPanelOpen => m_textsDialog != null && m_textsDialog.gameObject.activeInHierarchy;
    public bool IsTrophisPanelOpen => m_trophiesPanel != null && m_trophiesPanel.activeInHierarchy;
    public bool IsAchievementsPanelOpen => m_achievementsPanel != null && m_achievementsPanel.activeInHierarchy;

    private void Awake()
    {
        instance = this;
        if (m_playerGrid != null) m_playerGrid.m_onSelected = OnSelectedItem;
        if (m_playerGrid != null) m_playerGrid.m_onRightClick = OnRightClickItem;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public static bool IsVisible() => instance != null && instance.m_inventoryRoot != null && instance.m_inventoryRoot.activeSelf;

    public void Show()
    {
        // The game's Show also takes a container to open beside the player's grid; this one shows
        // only the player's grid.
        if (m_inventoryRoot != null) m_inventoryRoot.SetActive(true);
        UpdateGrids();
    }

    public void Hide()
    {
        if (m_inventoryRoot != null) m_inventoryRoot.SetActive(false);
        SetupDragItem(null, null, 1);
    }

    private void Update()
    {
        if (IsVisible()) UpdateGrids();
    }

    private void UpdateGrids()
    {
        Player player = Player.m_localPlayer;
        if (player != null && m_playerGrid != null) m_playerGrid.UpdateInventory(player.GetInventory(), player, m_dragItem);
    }

    public ItemDrop.ItemData DragItem => m_dragItem;

    /// <summary>The game's click on a slot: picks up a stack, or drops the held one there.</summary>
    private void OnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, InventoryGrid.Modifier mod)
    {
        Player player = Player.m_localPlayer;
        if (player == null) return;
        if (m_dragItem == null)
        {
            // Shift+click moves a stack to the open container; the stand-in opens none.
            if (mod == InventoryGrid.Modifier.Move) return;
            if (item != null) SetupDragItem(item, grid.GetInventory(), item.m_stack);
            return;
        }
        Inventory inventory = grid.GetInventory();
        if (m_dragItem == item)
        {
            SetupDragItem(null, null, 1);
            return;
        }
        if (item == null)
        {
            inventory.MoveItemToThis(m_dragItem, pos.x, pos.y);
        }
        else if (item.m_shared.m_name == m_dragItem.m_shared.m_name && item.m_quality == m_dragItem.m_quality
                 && item.m_worldLevel == m_dragItem.m_worldLevel && item.m_stack < item.m_shared.m_maxStackSize)
        {
            int moved = Math.Min(m_dragAmount, item.m_shared.m_maxStackSize - item.m_stack);
            item.m_stack += moved;
            m_dragInventory.RemoveItem(m_dragItem, moved);
        }
        else
        {
            Vector2i from = m_dragItem.m_gridPos;
            item.m_gridPos = from;
            m_dragItem.m_gridPos = pos;
            inventory.Changed();
        }
        m_moveItemEffects.Create(transform.position, Quaternion.identity);
        SetupDragItem(null, null, 1);
        UpdateCraftingPanel(false);
    }

    private void SetupDragItem(ItemDrop.ItemData item, Inventory inventory, int amount)
    {
        m_dragItem = item;
        m_dragInventory = inventory;
        m_dragAmount = amount;
        if (m_dragGo != null)
        {
            Destroy(m_dragGo);
            m_dragGo = null;
        }
    }

    /// <summary>
    /// This is empty here; the game rebuilds its recipe list and the selected recipe's details.
    /// </summary>
    private void UpdateCraftingPanel(bool focusView = false)
    {
    }
}

public partial class GuiBar : MonoBehaviour
{
    public RectTransform m_bar;
}

public partial class ButtonSfx : MonoBehaviour
{
    public GameObject m_sfxPrefab;
    public GameObject m_sfxPrefabVibrationOnly;
    public GameObject m_selectSfxPrefab;
}

public partial class ButtonTextColor : MonoBehaviour
{
    private Color m_defaultColor = Color.white;
    private Color m_defaultMeshColor = Color.white;
}

public partial class UIGamePad : MonoBehaviour
{
    public GameObject m_hint;
}

/// <summary>The trader's store.</summary>
public partial class StoreGui : MonoBehaviour
{
    public static StoreGui instance;

    public GameObject m_rootPanel;
    public GameObject m_coinPrefab;
    public EffectList m_sellEffects = new EffectList();

    private Trader m_trader;
    private ItemDrop.ItemData m_sellItem;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public void Show(Trader trader)
    {
        m_trader = trader;
        if (m_rootPanel != null) m_rootPanel.SetActive(true);
    }

    public void Hide()
    {
        m_trader = null;
        if (m_rootPanel != null) m_rootPanel.SetActive(false);
    }

    public List<Trader.TradeItem> GetItems() => m_trader == null ? new List<Trader.TradeItem>() : m_trader.GetAvailableItems();

    /// <summary>Stand-in control: the stack picked in the sell list.</summary>
    public void SelectSellItem(ItemDrop.ItemData item) => m_sellItem = item;

    public void OnSellItem() => SellItem();

    /// <summary>The whole stack goes to the trader; its value times the stack comes back in coins.</summary>
    private void SellItem()
    {
        Player player = Player.m_localPlayer;
        ItemDrop.ItemData item = m_sellItem;
        if (player == null || item == null || !player.GetInventory().ContainsItem(item)) return;
        int price = item.m_shared.m_value * item.m_stack;
        player.GetInventory().RemoveItem(item);
        string coins = m_coinPrefab != null ? m_coinPrefab.name : "Coins";
        player.GetInventory().AddItem(coins, price, 1, 0, 0L, "", false, false);
        m_sellEffects.Create(transform.position, Quaternion.identity);
        m_sellItem = null;
        // The game fills the placeholders of $msg_sold with the amount, item and price and shows
        // the item's icon; here they are simply appended after the text.
        player.Message(MessageHud.MessageType.Center, "$msg_sold " + item.m_stack + " " + item.m_shared.m_name + " " + price);
    }
}

/// <summary>The HUD over creatures; its base HUD holds the level stars.</summary>
public partial class EnemyHud : MonoBehaviour
{
    public static EnemyHud instance;

    public GameObject m_baseHud;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}

public partial class Hud : MonoBehaviour
{
    public static Hud instance;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}

/// <summary>The messages shown on screen: top-left notes and centre messages, localized.</summary>
public partial class MessageHud : MonoBehaviour
{
    public static MessageHud instance;

    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }

    public struct Shown
    {
        public MessageType Type;
        public string Text;
        public int Amount;
        public Sprite Icon;
    }

    /// <summary>Every message shown, oldest first.</summary>
    public readonly List<Shown> m_shown = new List<Shown>();

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        string localized = Localization.instance.Localize(text);
        // Every message is kept and written to standard output here, whereas the game queues
        // top-left notes and lets a new centre message replace the last.
        m_shown.Add(new Shown { Type = type, Text = localized, Amount = amount, Icon = icon });
        System.Console.WriteLine("[" + type + "] " + localized + (amount > 1 ? " x" + amount : ""));
    }
}
