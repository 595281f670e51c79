using System.Collections.Generic;
using Ragnaroll.Cultivation;

namespace Ragnaroll.Content;

/// <summary>Rolling papers: inert sheets made at the workbench, ten per crafting.
///
/// The item's recipe is set by code.</summary>
internal static class RollingPapers
{
    internal const string ItemName = "RagnarollRollingPapers";
    internal const string NameToken = "$ragnaroll_rollingpapers";
    internal const string DescriptionToken = "$ragnaroll_rollingpapers_desc";
    internal const string IconName = "icon_rolling_papers";

    /// <summary>
    /// A stack of 50 takes five crafts and weighs 5 kg at Weight.
    /// </summary>
    internal const int StackSize = 50;

    // Kilograms per sheet.
    internal const float Weight = 0.1f;

    // Sheets per crafting.
    internal const int PerCraft = 10;

    // Wood and resin per crafting, and the workbench level the recipe needs.
    internal const int WoodPerCraft = 1;
    internal const int ResinPerCraft = 1;
    internal const int WorkbenchLevel = 1;

    /// <summary>The recipe behind the item.</summary>
    internal static Recipe Recipe { get; set; }

    /// <summary>Is <paramref name="item"/> the workshop's product? The name token alone names it.</summary>
    internal static bool Is(ItemDrop.ItemData item) => item?.m_shared is { } shared && shared.m_name == NameToken;

    /// <summary>Is <paramref name="recipe"/> the bench's own? Either the very recipe, or one whose item
    /// is the papers.</summary>
    internal static bool IsRecipe(Recipe recipe)
    {
        // This check comes first: with Recipe still unset, a null recipe would otherwise match it
        // by reference.
        if (recipe is null) return false;
        if (ReferenceEquals(recipe, Recipe)) return true;
        ItemDrop item = recipe.m_item;
        // A recipe with no item is not the papers' unless it is Recipe itself.
        return item != null && Is(item.m_itemData);
    }

    /// <summary>Does the player know at least one strain's bud?</summary>
    internal static bool KnowsAnyBud(Player player)
    {
        // Returns false for no player, and also when no strain is registered.
        if (player == null) return false;
        IReadOnlyList<Strain> strains = StrainRegistry.All;
        for (int index = 0; index < strains.Count; index++)
            if (player.IsMaterialKnown(strains[index].BudNameToken)) return true;
        return false;
    }
}
