// Stand-in for the game's hotbar: the inventory's first row drawn as slots with icon and amount, and used by its number keys.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class HotkeyBar : MonoBehaviour
{
    public class ElementData
    {
        public GameObject m_go;
        public Image m_icon;
        public TMP_Text m_amount;
    }

    public GameObject m_elementPrefab;

    private readonly List<ElementData> m_elements = new List<ElementData>();
    private readonly List<ItemDrop.ItemData> m_items = new List<ItemDrop.ItemData>();

    private void Update()
    {
        if (Player.m_localPlayer != null) UpdateIcons(Player.m_localPlayer);
    }

    /// <summary>One element per column of the first row, showing the item there: icon, and the amount of a stackable one.</summary>
    private void UpdateIcons(Player player)
    {
        Inventory inventory = player.GetInventory();
        m_items.Clear();
        foreach (ItemDrop.ItemData item in inventory.GetAllItems())
        {
            if (item.m_gridPos.y == 0) m_items.Add(item);
        }
        while (m_elements.Count < inventory.GetWidth())
        {
            GameObject go = Instantiate(m_elementPrefab, transform, false);
            go.SetActive(true);
            m_elements.Add(new ElementData
            {
                m_go = go,
                m_icon = go.transform.Find("icon").GetComponent<Image>(),
                m_amount = go.transform.Find("amount").GetComponent<TMP_Text>(),
            });
        }
        foreach (ElementData element in m_elements)
        {
            element.m_icon.enabled = false;
            element.m_amount.enabled = false;
        }
        foreach (ItemDrop.ItemData item in m_items)
        {
            ElementData element = m_elements[item.m_gridPos.x];
            element.m_icon.enabled = true;
            element.m_icon.sprite = item.GetIcon();
            element.m_amount.enabled = item.m_shared.m_maxStackSize > 1;
            element.m_amount.text = item.m_stack + "/" + item.m_shared.m_maxStackSize;
        }
    }
}
