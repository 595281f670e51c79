// Stand-in for Jotunn's configuration classes (Jotunn.Configs) and entity wrappers
// (Jotunn.Entities): plain descriptions of items, recipes, pieces, skills and console commands
// that the managers turn into game objects.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Jotunn.Configs
{
    public static class CraftingStations
    {
        public const string Workbench = "piece_workbench";
    }

    public static class PieceTables
    {
        public const string Cultivator = "_CultivatorPieceTable";
    }

    public class RequirementConfig
    {
        public string Item { get; set; } = "";
        public int Amount { get; set; } = 1;
        public int AmountPerLevel { get; set; }
        public bool Recover { get; set; }

        public RequirementConfig()
        {
        }

        public RequirementConfig(string item, int amount, int amountPerLevel = 0, bool recover = false)
        {
            Item = item;
            Amount = amount;
            AmountPerLevel = amountPerLevel;
            Recover = recover;
        }
    }

    public class RecipeConfig
    {
        public string Name { get; set; }
        public string Item { get; set; }
        public int Amount { get; set; } = 1;
        public bool Enabled { get; set; } = true;
        public string CraftingStation { get; set; } = "";
        public int MinStationLevel { get; set; } = 1;
        public RequirementConfig[] Requirements { get; set; } = new RequirementConfig[0];
    }

    public class PieceConfig
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public Sprite Icon { get; set; }
        public string PieceTable { get; set; } = "";
        public RequirementConfig[] Requirements { get; set; } = new RequirementConfig[0];
    }

    public class SkillConfig
    {
        public string Identifier { get; set; } = "";
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public Sprite Icon { get; set; }
        public float IncreaseStep { get; set; } = 1f;
    }
}

namespace Jotunn.Entities
{
    using Jotunn.Configs;

    public class CustomItem
    {
        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }

        /// <summary>
        /// fixReference is ignored in this stub. In Jotunn, when it is true, the manager swaps the
        /// prefab's mock references for the game's real objects once those exist. The same holds
        /// for CustomStatusEffect and CustomPiece.
        /// </summary>
        public CustomItem(GameObject itemPrefab, bool fixReference)
        {
            ItemPrefab = itemPrefab;
            ItemDrop = itemPrefab == null ? null : itemPrefab.GetComponent<ItemDrop>();
        }
    }

    public class CustomStatusEffect
    {
        public StatusEffect StatusEffect { get; }

        public CustomStatusEffect(StatusEffect statusEffect, bool fixReference)
        {
            StatusEffect = statusEffect;
        }
    }

    /// <summary>A recipe from its description; ItemManager.AddRecipe resolves its names.</summary>
    public class CustomRecipe
    {
        public Recipe Recipe { get; }
        public RecipeConfig Config { get; }

        public CustomRecipe(RecipeConfig config)
        {
            Config = config;
            Recipe = ScriptableObject.CreateInstance<Recipe>();
            Recipe.name = string.IsNullOrEmpty(config.Name) ? "Recipe_" + config.Item : config.Name;
            Recipe.m_amount = config.Amount;
            Recipe.m_enabled = config.Enabled;
            Recipe.m_minStationLevel = config.MinStationLevel;
        }
    }

    public class CustomPiece
    {
        public GameObject PiecePrefab { get; }
        public Piece Piece { get; }
        public PieceConfig Config { get; }

        public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig config)
        {
            PiecePrefab = piecePrefab;
            Piece = piecePrefab == null ? null : piecePrefab.GetComponent<Piece>();
            Config = config;
        }
    }

    /// <summary>A console command of a mod; Jotunn hands Run the words after the command's name.</summary>
    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }
        public abstract string Help { get; }
        public virtual bool IsCheat => false;

        public abstract void Run(string[] args, Terminal context);
    }

    /// <summary>A mod's texts, by language; they go into the game's tables.</summary>
    public class CustomLocalization
    {
        public void AddTranslation(ref string language, Dictionary<string, string> translations)
        {
            Localization.instance.AddWords(language, translations);
        }
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel
    {
        EveryoneMustHaveMod
    }

    public enum VersionStrictness
    {
        Minor
    }

    /// <summary>How strictly clients and servers must share the mod; read when peers connect, which one peer never does.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        /// <summary>
        /// Both arguments are dropped in this stub, unlike Jotunn, which keeps them in properties
        /// that its check on connecting peers reads.
        /// </summary>
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
        {
        }
    }

    public static class AssetUtils
    {
        /// <summary>The bundle stored as an embedded resource whose name ends with bundleName; null when none.</summary>
        public static AssetBundle LoadAssetBundleFromResources(string bundleName, System.Reflection.Assembly resourceAssembly)
        {
            foreach (string resource in resourceAssembly.GetManifestResourceNames())
            {
                if (!resource.EndsWith(bundleName, StringComparison.Ordinal)) continue;
                using (System.IO.Stream stream = resourceAssembly.GetManifestResourceStream(resource))
                {
                    return AssetBundle.LoadFromStream(stream);
                }
            }
            return null;
        }
    }
}

/// <summary>Attributes a configuration manager reads from a setting's tags.</summary>
public sealed class ConfigurationManagerAttributes
{
    public bool? IsAdminOnly;
}
