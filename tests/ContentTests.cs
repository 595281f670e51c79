/*
 * Checks the plug-in's content against the loaded game once its prefabs are built. For each strain
 * it looks for the seed, the bud with its StrainEffect, the joint, the sapling piece on the
 * cultivator table and the sapling's ripe prefab. It then checks the boot log, the Tolerance
 * skill, the saturation effect and the smoke prefabs. Last come the recipes for rolling papers and
 * the pipe, with their stations and costs.
 */
using System.Linq;
using Jotunn.Managers;
using Ragnaroll.Content;
using Ragnaroll.Cultivation;
using UnityEngine;
using Xunit;

namespace Ragnaroll.Tests
{
    /// <summary>Issue 3: the content built when the game's prefabs became available.</summary>
    public sealed class ContentTests : GameTest
    {
        public ContentTests(GameFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void EveryStrainAndCraftedGoodIsInTheGame()
        {
            ObjectDB db = ObjectDB.instance;
            // Saplings are found on the cultivator's piece table, reached through its scene
            // prefab.
            PieceTable cultivator = ZNetScene.instance.GetPrefab("_CultivatorPieceTable").GetComponent<PieceTable>();
            foreach (Strain strain in StrainRegistry.All)
            {
                Assert.NotNull(db.GetItemPrefab(strain.SeedItemName));
                ItemDrop bud = db.GetItemPrefab(strain.BudItemName).GetComponent<ItemDrop>();
                // The bud's consume effect must be a StrainEffect and the same instance that
                // ObjectDB lists among its status effects.
                Assert.IsType<StrainEffect>(bud.m_itemData.m_shared.m_consumeStatusEffect);
                Assert.Contains(bud.m_itemData.m_shared.m_consumeStatusEffect, db.m_StatusEffects);
                Assert.NotNull(db.GetItemPrefab(strain.JointItemName));
                GameObject sapling = cultivator.m_pieces.Single(piece => piece.name == strain.SaplingPieceName);
                // Single() fails unless the sapling has exactly one requirement, and that must be
                // one seed of its own strain.
                Piece.Requirement seed = sapling.GetComponent<Piece>().m_resources.Single();
                Assert.Equal(strain.SeedItemName, seed.m_resItem.name);
                Assert.Equal(1, seed.m_amount);
                // A sapling grows into exactly one prefab, the strain's pickable, with a capsule
                // collider and a ripe mesh chosen by family, such as plant_ripe_indica_0.
                GameObject ripe = sapling.GetComponent<Plant>().m_grownPrefabs.Single();
                Assert.Equal(strain.GrownPickableName, ripe.name);
                Assert.NotNull(ripe.GetComponent<CapsuleCollider>());
                Assert.Equal("plant_ripe_" + strain.Family.ToString().ToLowerInvariant() + "_0",
                    ripe.GetComponentInChildren<MeshFilter>(true).sharedMesh.name);
            }
            // Each of the 24 strains logs one French registration line at boot, and the boot log
            // holds no error or warning.
            Assert.Equal(24, GameFixture.BootLog.Count(line => line.Contains("] Variété « ") && line.EndsWith(" enregistrée.")));
            Assert.DoesNotContain(GameFixture.BootLog, line => line.StartsWith("[Error") || line.StartsWith("[Warning"));

            Assert.Equal("$ragnaroll_seeds_midgardskunk", db.GetItemPrefab("RagnarollSeeds_MidgardSkunk").GetComponent<ItemDrop>().m_itemData.m_shared.m_name);
            // The strain seeds carry the mod's own name token, while the game's carrot seeds keep
            // theirs.
            Assert.Equal("$item_carrotseeds", db.GetItemPrefab("CarrotSeeds").GetComponent<ItemDrop>().m_itemData.m_shared.m_name);
            // The Tolerance skill starts at level 0 and appears in the player's skill list with
            // its description token.
            Assert.Equal(0f, Player.GetSkillLevel(Tolerance.Type));
            Assert.Contains(Player.GetSkills().GetSkillList(), skill => skill.m_info.m_skill == Tolerance.Type && skill.m_info.m_description == "$ragnaroll_skill_tolerance_desc");
            Assert.Equal("item_bud", db.GetItemPrefab("RagnarollBud_MidgardSkunk").GetComponentInChildren<MeshFilter>(true).sharedMesh.name);
            Assert.NotNull(ObjectDB.instance.GetStatusEffect("SE_Ragnaroll_Saturation".GetStableHashCode()));
            Assert.NotNull(PrefabManager.Instance.GetPrefab("RagnarollSmokePuff"));
            Assert.NotNull(PrefabManager.Instance.GetPrefab("RagnarollSmokeTrail"));
            Assert.NotNull(PrefabManager.Instance.GetPrefab("RagnarollLightUp"));

            Recipe papers = db.m_recipes.Single(recipe => recipe.m_item.name == RollingPapers.ItemName);
            // The recipe in ObjectDB is the very object RollingPapers.Recipe exposes; it makes 10
            // papers at a level 1 workbench for 1 Wood and 1 Resin, in that order.
            Assert.Same(RollingPapers.Recipe, papers);
            Assert.Equal(10, papers.m_amount);
            Assert.Equal(1, papers.m_minStationLevel);
            Assert.Equal("piece_workbench", papers.m_craftingStation.name);
            Assert.Equal(new[] { "Wood:1", "Resin:1" }, papers.m_resources.Select(r => r.m_resItem.name + ":" + r.m_amount));
            Recipe pipe = db.m_recipes.Single(recipe => recipe.m_item.name == Pipe.ItemName);
            // The pipe needs station level 2 and costs 5 FineWood and 1 Bronze.
            Assert.Equal(2, pipe.m_minStationLevel);
            Assert.Equal(new[] { "FineWood:5", "Bronze:1" }, pipe.m_resources.Select(r => r.m_resItem.name + ":" + r.m_amount));
            // Its visual child uses the Haldor_pipe mesh, and its icon is the mod's own sprite.
            Assert.Equal("Haldor_pipe", db.GetItemPrefab(Pipe.ItemName).transform.Find("visual").GetComponent<MeshFilter>().sharedMesh.name);
            Assert.Equal("RagnarollPipeIcon", db.GetItemPrefab(Pipe.ItemName).GetComponent<ItemDrop>().m_itemData.GetIcon().name);
        }
    }
}
