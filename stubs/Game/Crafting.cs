// Stand-in for the game's recipes: the player discovering them from known materials, and crafting a known one at a station.
using System.Collections.Generic;
using UnityEngine;

public partial class Player
{
    private readonly HashSet<string> m_knownRecipes = new HashSet<string>();

    public bool IsRecipeKnown(string name) => m_knownRecipes.Contains(name);

    /// <summary>Learns each enabled recipe whose requirements are met in discovery.</summary>
    private void UpdateKnownRecipesList()
    {
        if (ObjectDB.instance == null) return;
        foreach (Recipe recipe in ObjectDB.instance.m_recipes)
        {
            if (recipe.m_enabled && recipe.m_item != null && HaveRequirements(recipe, true, 0))
            {
                m_knownRecipes.Add(recipe.m_item.m_itemData.m_shared.m_name);
            }
        }
    }

    /// <summary>
    /// In discovery, every material is known. Otherwise the player stands at the recipe's station
    /// of at least its level, and carries the materials for the amount.
    /// </summary>
    public bool HaveRequirements(Recipe piece, bool discover, int qualityLevel, int amount = 1)
    {
        CraftingStation station = piece.m_craftingStation;
        if (!discover && station != null && (m_currentStation == null || m_currentStation.m_name != station.m_name
                                              || m_currentStation.GetLevel() < piece.m_minStationLevel))
        {
            return false;
        }
        foreach (Piece.Requirement requirement in piece.m_resources)
        {
            string material = requirement.m_resItem.m_itemData.m_shared.m_name;
            if (discover ? !m_knownMaterial.Contains(material)
                         : m_inventory.CountItems(material) < requirement.GetAmount(qualityLevel) * amount) return false;
        }
        return true;
    }
}

public partial class InventoryGui
{
    /// <summary>
    /// Stand-in control: a recipe picked in the crafting list, then the craft button. A known recipe
    /// whose requirements are met takes its materials and gives its items, with the station's effects.
    /// </summary>
    public void StandInCraft(Recipe recipe)
    {
        Player player = Player.m_localPlayer;
        if (player == null || !player.IsRecipeKnown(recipe.m_item.m_itemData.m_shared.m_name) || !player.HaveRequirements(recipe, false, 1)) return;
        Inventory inventory = player.GetInventory();
        if (!inventory.CanAddItem(recipe.m_item.m_itemData, recipe.m_amount))
        {
            player.Message(MessageHud.MessageType.Center, "$inventory_full");
            return;
        }
        foreach (Piece.Requirement requirement in recipe.m_resources)
        {
            inventory.RemoveItem(requirement.m_resItem.m_itemData.m_shared.m_name, requirement.GetAmount(1));
        }
        inventory.AddItem(recipe.m_item.gameObject.name, recipe.m_amount, 1, 0, 0L, "");
        CraftingStation station = player.GetCurrentCraftingStation();
        (station != null ? station.m_craftItemDoneEffects : m_craftItemDoneEffects).Create(player.transform.position, Quaternion.identity);
        UpdateCraftingPanel(false);
    }
}
