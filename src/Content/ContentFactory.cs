/*
 * Registers the mod's content by cloning vanilla prefabs through Jotunn's managers and overwriting
 * their fields. For each strain it builds a seed item, a bud item carrying the strain's status
 * effect, a joint sharing that effect, a ripe pickable that drops the buds, and a cultivator
 * sapling that grows into that pickable. It then builds the tolerance skill, the smoke effects,
 * the rolling papers and the pipe. Each strain and each crafted item is built inside its own
 * try/catch, so one failure is logged and the rest still register. Within a strain, later steps
 * use the objects returned by earlier ones and stop when one comes back null. ApplyGrowTimes can
 * be called again later to push each strain's grow time onto the sapling prefabs and onto plants
 * already in the world.
 */
using System;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Ragnaroll.Assets;
using Ragnaroll.Cultivation;
using Ragnaroll.Core;
using UnityEngine;

namespace Ragnaroll.Content
{
    /// <summary>
    /// Builds the custom prefabs, items, piece and status effects, each cloned
    /// from vanilla content.
    /// </summary>
    internal static class ContentFactory
    {
        // Longest grow time as a multiple of the shortest.
        private const float GrowTimeSpread = 1.2f;

        // Radius of the capsule used to pick a ripe plant.
        private const float PickRadius = 0.25f;

        /// <summary>Registers one plant of every strain, then the crafted goods.</summary>
        internal static void CreateAll()
        {
            // Strains are isolated from one another: an exception in one is logged with its id,
            // and the loop goes on to the next.
            foreach (Strain strain in StrainRegistry.All)
            {
                try { Create(strain); }
                catch (Exception ex) { Log.Error($"Création de la variété « {strain.Id} » impossible : {ex}"); }
            }

            // These two calls have no try/catch, so an exception here leaves CreateAll before the
            // papers and the pipe are built.
            CreateTolerance();
            SmokeEffects.CreatePrefabs();

            try { CreateRollingPapers(); }
            catch (Exception ex) { Log.Error($"Création des feuilles à rouler impossible : {ex}"); }

            try { CreatePipe(); }
            catch (Exception ex) { Log.Error($"Création de la pipe impossible : {ex}"); }
        }

        /// <summary>Tolerance skill and the saturation effect.</summary>
        private static void CreateTolerance()
        {
            Tolerance.Register(RagnarollAssets.LoadSprite("icon_skill_tolerance"));
            SaturationEffect.CreateTemplate();
        }

        /// <summary>
        /// Reapplies the grow times to the sapling prefabs and to the saplings
        /// already in the world.
        /// </summary>
        internal static void ApplyGrowTimes()
        {
            foreach (Strain strain in StrainRegistry.All)
            {
                // A sapling prefab that was never registered, or that has no Plant component, is
                // skipped without a log.
                GameObject sapling = PrefabManager.Instance.GetPrefab(strain.SaplingPieceName);
                Plant plant = sapling == null ? null : sapling.GetComponent<Plant>();
                if (plant != null)
                {
                    SetGrowTime(plant, strain);
                }
            }

            var updated = 0;
            // The second pass reaches live instances: every SlowUpdate is narrowed to Plant, and
            // only plants whose ZNetView maps to a strain are changed, so other crops keep their
            // own times.
            foreach (SlowUpdate update in SlowUpdate.GetAllInstaces())
            {
                var plant = update as Plant;
                if (plant == null)
                {
                    continue;
                }

                Strain strain = StrainRegistry.FromZNetView(plant.GetComponent<ZNetView>());
                if (strain != null)
                {
                    SetGrowTime(plant, strain);
                    updated++;
                }
            }

            // The count covers only plants in the world, not the prefabs updated in the first
            // loop.
            Log.Debug($"Temps de pousse réappliqué ({updated} plantes en terre).");
        }

        private static void SetGrowTime(Plant plant, Strain strain)
        {
            // Example: if GrowSeconds returns 3000, the plant gets m_growTime 3000 and
            // m_growTimeMax 3600 (3000 × 1.2).
            var seconds = strain.GrowSeconds();
            plant.m_growTime = seconds;
            plant.m_growTimeMax = seconds * GrowTimeSpread;
        }

        // ------------------------------------------------------------------

        /// <summary>Builds one complete chain: seeds → flower → dried buds.</summary>
        private static void Create(Strain strain)
        {
            // Seed and bud are both built before anything is checked, so the joint is still
            // created from the bud even when the seed failed.
            GameObject seedItem = CreateSeedItem(strain);
            GameObject budItem = CreateBudItem(strain);
            if (budItem != null)
            {
                try { CreateJointItem(strain, budItem); }
                catch (Exception ex) { Log.Error($"Création du joint de « {strain.Id} » impossible : {ex}"); }
            }

            // The plant needs both the bud (its drop) and the seed (its planting cost). Without
            // either, the strain stops here with its items registered but no plant.
            if (seedItem == null || budItem == null)
            {
                return;
            }

            // The pickable is built first because the sapling lists it in m_grownPrefabs.
            GameObject grownPrefab = CreateGrownPickable(strain, budItem);
            if (grownPrefab == null)
            {
                return;
            }

            GameObject saplingPiece = CreateSaplingPiece(strain, grownPrefab, seedItem);
            if (saplingPiece == null)
            {
                return;
            }

            // These calls are reached only when both the pickable and the sapling were created.
            Pollination.IndexLayers(grownPrefab);
            Pollination.IndexLayers(saplingPiece);

            Log.Info($"Variété « {strain.Id} » enregistrée.");
        }

        /// <summary>The seed item of a strain.</summary>
        private static GameObject CreateSeedItem(Strain strain)
        {
            GameObject seedItem = Clone(strain.SeedItemName, "CarrotSeeds");
            if (seedItem == null)
            {
                return null;
            }

            ItemDrop.ItemData.SharedData shared = seedItem.GetComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_name = strain.SeedNameToken;
            shared.m_description = strain.SeedDescriptionToken;
            shared.m_maxStackSize = 50;
            shared.m_value = 0;

            Sprite icon = RagnarollAssets.LoadSprite("icon_seeds_" + strain.Id);
            if (icon == null)
            {
                // Falls back to the shared seed icon.
                icon = RagnarollAssets.LoadSprite("icon_seeds");
            }

            // If neither sprite loads, the icons cloned from CarrotSeeds stay in place.
            if (icon != null)
            {
                shared.m_icons = new[] { icon };
            }

            PlantModels.DressSeedItem(seedItem, strain);
            ItemManager.Instance.AddItem(new CustomItem(seedItem, false));
            return seedItem;
        }

        /// <summary>The harvested bud, carrying the strain's status effect.</summary>
        private static GameObject CreateBudItem(Strain strain)
        {
            GameObject budItem = Clone(strain.BudItemName, "Barley");
            if (budItem == null)
            {
                return null;
            }

            var itemDrop = budItem.GetComponent<ItemDrop>();
            ItemDrop.ItemData.SharedData shared = itemDrop.m_itemData.m_shared;
            shared.m_name = strain.BudNameToken;
            shared.m_description = strain.BudDescriptionToken;
            shared.m_maxStackSize = 50;
            // Only the bud takes the strain's unit value; the seed and the joint are set to 0.
            shared.m_value = strain.UnitValue;
            // Called after the shared fields are set; it also sets the quality of this prefab's
            // item data.
            CarryTier(itemDrop);

            Sprite icon = RagnarollAssets.LoadSprite("icon_bud_" + strain.Id);
            if (icon != null)
            {
                shared.m_icons = new[] { icon };
            }

            // TierIcons gets the strain-specific sprite even when it is null, together with its
            // sprite name.
            TierIcons.Register(shared.m_name, icon, "icon_bud_" + strain.Id);

            // The Barley template's item type is overridden to Material.
            shared.m_itemType = ItemDrop.ItemData.ItemType.Material;

            // The effect takes whatever icon the item ended with: the strain sprite if it loaded,
            // otherwise the first icon kept from Barley, otherwise none.
            Sprite effectIcon = shared.m_icons != null && shared.m_icons.Length > 0 ? shared.m_icons[0] : null;
            var effect = StrainEffect.Create(strain, effectIcon);
            shared.m_consumeStatusEffect = effect;
            // The same effect object is attached to the item and registered with Jotunn.
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(effect, false));

            PlantModels.DressBudItem(budItem, strain);
            ItemManager.Instance.AddItem(new CustomItem(budItem, false));
            return budItem;
        }

        /// <summary>
        /// A rolled joint, sharing the bud's weight and status effect.
        /// </summary>
        private static void CreateJointItem(Strain strain, GameObject budItem)
        {
            GameObject jointItem = Clone(strain.JointItemName, "Barley");
            if (jointItem == null)
            {
                return;
            }

            var itemDrop = jointItem.GetComponent<ItemDrop>();
            ItemDrop.ItemData.SharedData shared = itemDrop.m_itemData.m_shared;
            // This reads the bud's data after CreateBudItem has finished, so its weight, icons and
            // status effect are final.
            ItemDrop.ItemData.SharedData budShared = budItem.GetComponent<ItemDrop>().m_itemData.m_shared;

            shared.m_name = strain.JointNameToken;
            shared.m_description = strain.JointDescriptionToken;
            shared.m_maxStackSize = 50;
            shared.m_weight = budShared.m_weight;
            shared.m_value = 0;
            CarryTier(itemDrop);

            Sprite icon = RagnarollAssets.LoadSprite("icon_joint_" + strain.Id);
            // TierIcons is registered before any fallback, so it may receive null here even when
            // the joint later gets an icon.
            TierIcons.Register(shared.m_name, icon, "icon_joint_" + strain.Id);
            if (icon == null)
            {
                icon = RagnarollAssets.LoadSprite("icon_joint");
            }

            // The icon falls back from the strain sprite to the generic joint sprite, then to the
            // bud's first icon. If all are missing, Barley's icon stays.
            if (icon == null && budShared.m_icons != null && budShared.m_icons.Length > 0)
            {
                icon = budShared.m_icons[0];
            }

            if (icon != null)
            {
                shared.m_icons = new[] { icon };
            }

            shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable;

            // Smoked, not eaten: no food stats.
            shared.m_food = 0f;
            shared.m_foodStamina = 0f;
            shared.m_foodEitr = 0f;
            // The joint refers to the bud's status effect instance, so both apply the same effect.
            shared.m_consumeStatusEffect = budShared.m_consumeStatusEffect;

            PlantModels.DressJointItem(jointItem, strain);
            ItemManager.Instance.AddItem(new CustomItem(jointItem, false));
        }

        /// <summary>
        /// Lets the item carry a quality tier without scaling its size or weight.
        /// </summary>
        private static void CarryTier(ItemDrop itemDrop)
        {
            ItemDrop.ItemData.SharedData shared = itemDrop.m_itemData.m_shared;
            // Quality may go up to 4, and this prefab's item starts at 2. Zeroing both scale
            // factors keeps every tier at the same size and weight.
            shared.m_maxQuality = 4;
            shared.m_scaleByQuality = 0f;
            shared.m_scaleWeightByQuality = 0f;

            itemDrop.m_itemData.m_quality = 2;
        }

        // ---------------------------------------------------------------
        // Rolling papers
        // ---------------------------------------------------------------

        /// <summary>
        /// Makes rolling papers by hand at any workbench. A self-contained recipe,
        /// with no dependency on resources specific to the mod.
        /// </summary>
        private static void CreateRollingPapers()
        {
            // The papers are cloned from LeatherScraps and take their weight and stack size from
            // RollingPapers.
            GameObject papers = Clone(RollingPapers.ItemName, "LeatherScraps");
            if (papers == null)
            {
                return;
            }

            ItemDrop.ItemData.SharedData shared = papers.GetComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_name = RollingPapers.NameToken;
            shared.m_description = RollingPapers.DescriptionToken;
            shared.m_maxStackSize = RollingPapers.StackSize;
            shared.m_weight = RollingPapers.Weight;
            shared.m_value = 0;
            shared.m_itemType = ItemDrop.ItemData.ItemType.Material;

            Sprite icon = RagnarollAssets.LoadSprite(RollingPapers.IconName);
            if (icon != null)
            {
                shared.m_icons = new[] { icon };
            }

            PlantModels.DressPaperItem(papers);
            ItemManager.Instance.AddItem(new CustomItem(papers, false));

            var recipe = new CustomRecipe(new RecipeConfig
            {
                Item = RollingPapers.ItemName,
                Amount = RollingPapers.PerCraft,
                CraftingStation = CraftingStations.Workbench,
                MinStationLevel = RollingPapers.WorkbenchLevel,
                Requirements = new[]
                {
                    new RequirementConfig("Wood", RollingPapers.WoodPerCraft, 0, recover: true),
                    new RequirementConfig("Resin", RollingPapers.ResinPerCraft, 0, recover: true),
                }
            });

            // RollingPapers.Recipe is set only when Jotunn accepts the recipe; otherwise it is
            // left untouched and an error is logged.
            if (ItemManager.Instance.AddRecipe(recipe))
            {
                RollingPapers.Recipe = recipe.Recipe;
            }
            else
            {
                Log.Error("Recette des feuilles à rouler refusée par Jotunn : elles ne se fabriqueront pas.");
            }
        }

        /// <summary>
        /// Crafts a pipe at a level 2 workbench from fine wood and bronze. A plain
        /// item cloned from barley, with its own model and rendered icon.
        /// </summary>
        private static void CreatePipe()
        {
            GameObject pipe = Clone(Pipe.ItemName, "Barley");
            if (pipe == null)
            {
                return;
            }

            ItemDrop.ItemData.SharedData shared = pipe.GetComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_name = Pipe.NameToken;
            shared.m_description = Pipe.DescriptionToken;
            shared.m_itemType = ItemDrop.ItemData.ItemType.Misc;
            // The pipe does not stack, has a single quality and no durability. Its food values and
            // consume effect are cleared so that nothing inherited from Barley remains.
            shared.m_maxStackSize = 1;
            shared.m_maxQuality = 1;
            shared.m_value = 0;
            shared.m_useDurability = false;
            shared.m_food = 0f;
            shared.m_foodStamina = 0f;
            shared.m_foodEitr = 0f;
            shared.m_consumeStatusEffect = null;

            GameObject display = PlantModels.DressPipeItem(pipe);   // empty: the icon carries no smoke
            // No icon is rendered when the pipe model was not dressed. In that case no warning is
            // logged either, and the Barley icon stays.
            Sprite icon = display == null ? null : PlantModels.RenderPipeIcon(display);
            if (icon != null)
            {
                // The rendered sprite goes through PipeIcons.SetEmpty before it becomes the item's
                // icon.
                shared.m_icons = new[] { PipeIcons.SetEmpty(icon) };
            }
            else if (display != null)
            {
                // Otherwise the pipe keeps the icon of the item it was cloned from.
                Log.Warning("Icône de « RagnarollPipe » non rendue : elle garde celle de « Barley ».");
            }
            ItemManager.Instance.AddItem(new CustomItem(pipe, false));

            var recipe = new CustomRecipe(new RecipeConfig
            {
                Item = Pipe.ItemName,
                Amount = 1,
                CraftingStation = CraftingStations.Workbench,
                MinStationLevel = Pipe.WorkbenchLevel,
                Requirements = new[]
                {
                    new RequirementConfig("FineWood", Pipe.FineWoodPerCraft, 0, recover: true),
                    new RequirementConfig("Bronze", Pipe.BronzePerCraft, 0, recover: true),
                }
            });

            // As with the papers, Pipe.Recipe is set only when Jotunn accepts the recipe.
            if (ItemManager.Instance.AddRecipe(recipe))
            {
                Pipe.Recipe = recipe.Recipe;
            }
            else
            {
                Log.Error("Recette de la pipe refusée par Jotunn : elle ne se fabriquera pas.");
            }
        }

        /// <summary>
        /// The ripe plant, cloned from Pickable_Dandelion, yielding the strain's buds.
        /// </summary>
        private static GameObject CreateGrownPickable(Strain strain, GameObject budItem)
        {
            GameObject prefab = Clone(strain.GrownPickableName, "Pickable_Dandelion");
            if (prefab == null)
            {
                return null;
            }

            var pickable = prefab.GetComponent<Pickable>();
            if (pickable == null)
            {
                Log.Error("« Pickable_Dandelion » n'a pas de composant Pickable.");
                return null;
            }

            pickable.m_itemPrefab = budItem;
            // Each pick drops strain.MinYield buds.
            pickable.m_amount = strain.MinYield;
            pickable.m_respawnTimeMinutes = 0f;
            pickable.m_overrideName = strain.NameToken;
            pickable.m_dontScale = true;
            pickable.m_maxLevelBonusChance = 0f;

            // The lambda gives DressPickable the slot that holds the model, created on demand by
            // RipeSlot. The collider is refitted only when dressing succeeds, using the height it
            // reports.
            if (PlantModels.DressPickable(prefab, strain, () => RipeSlot(prefab, pickable), out float pickHeight))
            {
                FitPickCollider(prefab, pickHeight);
            }

            // This must come after DressPickable: RipeSlot reads m_hideWhenPicked to find the
            // visual, so clearing it earlier would make RipeSlot create an empty child instead.
            pickable.m_hideWhenPicked = null;

            PrefabManager.Instance.AddPrefab(prefab);
            return prefab;
        }

        /// <summary>
        /// The visual of the ripe prefab: the object hidden when picked, or else a
        /// new empty child.
        /// </summary>
        private static GameObject RipeSlot(GameObject prefab, Pickable pickable)
        {
            if (pickable.m_hideWhenPicked != null)
            {
                return pickable.m_hideWhenPicked;
            }

            // The child takes the prefab's layer and is parented with worldPositionStays false, so
            // it sits at the prefab's origin.
            var visual = new GameObject("visual") { layer = prefab.layer };
            visual.transform.SetParent(prefab.transform, false);
            return visual;
        }

        /// <summary>
        /// Replaces the prefab's colliders with one upright capsule as tall as the
        /// dressed plant.
        /// </summary>
        private static void FitPickCollider(GameObject prefab, float height)
        {
            // Inactive children are included, so no collider from the dandelion template survives.
            foreach (Collider collider in prefab.GetComponentsInChildren<Collider>(true))
            {
                // DestroyImmediate removes each collider at once, so the capsule added next is the
                // prefab's only collider.
                UnityEngine.Object.DestroyImmediate(collider);
            }

            var pick = prefab.AddComponent<CapsuleCollider>();
            pick.direction = 1;                                // Y axis
            pick.radius = PickRadius;
            pick.height = height;
            // Centring at half height puts the capsule's base at the origin. For example, height
            // 1.6 gives a centre at y 0.8, spanning y 0 to 1.6 with radius 0.25.
            pick.center = new Vector3(0f, height / 2f, 0f);
        }

        /// <summary>
        /// Clones the carrot sapling, so the stock growth code applies unchanged.
        /// </summary>
        private static GameObject CreateSaplingPiece(Strain strain, GameObject grownPrefab, GameObject seedItem)
        {
            GameObject piece = Clone(strain.SaplingPieceName, "sapling_carrot");
            if (piece == null)
            {
                return null;
            }

            var plant = piece.GetComponent<Plant>();
            if (plant == null)
            {
                Log.Error("« sapling_carrot » n'a pas de composant Plant.");
                return null;
            }

            plant.m_name = strain.NameToken;
            // The sapling grows only into this strain's pickable.
            plant.m_grownPrefabs = new[] { grownPrefab };
            SetGrowTime(plant, strain);
            // A scale of exactly 1 matches the models dressed onto the sapling and the pickable.
            plant.m_minScale = 1f;
            plant.m_maxScale = 1f;
            // The plant needs cultivated ground, and it is kept rather than destroyed when it
            // cannot grow.
            plant.m_needCultivatedGround = true;
            plant.m_destroyIfCantGrow = false;

            piece.AddComponent<TendablePlant>();

            PlantModels.DressSapling(piece, strain);

            // The cultivator icon is the bud sprite, falling back to the seed item's current icon.
            Sprite icon = RagnarollAssets.LoadSprite("icon_bud_" + strain.Id);
            if (icon == null)
            {
                icon = seedItem.GetComponent<ItemDrop>().m_itemData.GetIcon();
            }

            // Each planting costs one seed, which is not recovered when the piece is removed.
            var pieceConfig = new PieceConfig
            {
                Name = strain.NameToken,
                Description = strain.DescriptionToken,
                Icon = icon,
                PieceTable = PieceTables.Cultivator,
                Requirements = new[]
                {
                    new RequirementConfig { Item = seedItem.name, Amount = 1, Recover = false }
                }
            };

            PieceManager.Instance.AddPiece(new CustomPiece(piece, false, pieceConfig));
            return piece;
        }

        /// <summary>Clones a vanilla prefab and names it.</summary>
        private static GameObject Clone(string newName, string templateName)
        {
            // A null clone is logged here and returned. Every caller then stops building that item
            // or plant.
            GameObject clone = PrefabManager.Instance.CreateClonedPrefab(newName, templateName);
            if (clone == null)
            {
                Log.Error($"Prefab vanilla « {templateName} » introuvable : « {newName} » n'a pas été créé. " +
                          "Vérifie Content/VanillaPrefabs.cs.");
            }

            return clone;
        }
    }
}
