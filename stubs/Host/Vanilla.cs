// Stand-in for the game's own content: the vanilla prefabs, effects and GUI pieces that the mod
// reads, each with just what the mod reads from it (see STANDIN.md). Art is blank placeholders.
using System;
using System.Collections.Generic;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace StandIn
{
    internal static class Vanilla
    {
        internal const int LayerDefault = 0;
        internal const int LayerItem = 1;
        internal const int LayerPiece = 2;
        internal const int LayerPieceNonSolid = 3;
        internal const int LayerUi = 4;

        private static GameObject s_container;
        private static readonly Dictionary<string, GameObject> s_effects = new Dictionary<string, GameObject>();

        internal static readonly List<GameObject> Prefabs = new List<GameObject>();
        internal static readonly List<GameObject> Items = new List<GameObject>();

        /// <summary>The inactive parent that keeps the game's prefabs from running.</summary>
        internal static Transform Container
        {
            get
            {
                if (s_container == null)
                {
                    s_container = new GameObject("VanillaPrefabs");
                    s_container.SetActive(false);
                }
                return s_container.transform;
            }
        }

        // ------------------------------------------------------------------ pixels

        internal static Texture2D Texture(string name, int size, Color32 color) => AssetBundle.Plain(name, size, color);

        internal static Sprite Icon(string name, Color32 color) => AssetBundle.PlainSprite(name, color);

        internal static Material MaterialOf(string name, Color color)
        {
            var material = new Material(Shader.Find("Custom/Vegetation")) { name = name };
            material.color = color;
            material.mainTexture = Texture(name + "_tex", 16, new Color32(90, 140, 60, 255));
            return material;
        }

        private static Mesh MeshOf(string name, Vector3 center, Vector3 size)
        {
            return new Mesh { name = name, bounds = new Bounds(center, size) };
        }

        // ------------------------------------------------------------------ building blocks

        internal static GameObject Prefab(string name, int layer = LayerDefault)
        {
            var go = new GameObject(name) { layer = layer };
            go.transform.SetParent(Container, false);
            return go;
        }

        private static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var go = new GameObject(name, components) { layer = parent.layer };
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        private static MeshRenderer Model(GameObject parent, string name, Material material)
        {
            GameObject model = Child(parent, name);
            model.AddComponent<MeshFilter>().sharedMesh = MeshOf(name, new Vector3(0f, 0.25f, 0f), new Vector3(0.3f, 0.5f, 0.3f));
            MeshRenderer renderer = model.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            return renderer;
        }

        /// <summary>A sound effect: an object with an AudioSource and its ZSFX.</summary>
        internal static GameObject Sfx(string name)
        {
            if (s_effects.TryGetValue(name, out GameObject existing)) return existing;
            GameObject sfx = Prefab(name);
            sfx.AddComponent<AudioSource>();
            sfx.AddComponent<ZSFX>();
            sfx.AddComponent<TimedDestruction>().m_timeout = 2f;
            s_effects[name] = sfx;
            return sfx;
        }

        /// <summary>A visual effect: particles, removed after a while.</summary>
        internal static GameObject Vfx(string name)
        {
            if (s_effects.TryGetValue(name, out GameObject existing)) return existing;
            GameObject vfx = Prefab(name);
            vfx.AddComponent<ParticleSystem>();
            vfx.AddComponent<TimedDestruction>().m_timeout = 2f;
            s_effects[name] = vfx;
            return vfx;
        }

        internal static EffectList Effects(params GameObject[] prefabs)
        {
            var list = new EffectList { m_effectPrefabs = new EffectList.EffectData[prefabs.Length] };
            for (int i = 0; i < prefabs.Length; i++) list.m_effectPrefabs[i] = new EffectList.EffectData { m_prefab = prefabs[i] };
            return list;
        }

        private static void Register(GameObject prefab)
        {
            Prefabs.Add(prefab);
        }

        // ------------------------------------------------------------------ items

        internal static GameObject Item(string name, string token, ItemDrop.ItemData.ItemType type, int maxStack, int value, float weight, Color32 color)
        {
            GameObject go = Prefab(name, LayerItem);
            go.AddComponent<ZNetView>();
            ItemDrop drop = go.AddComponent<ItemDrop>();
            // Only name, description, type, stack size, value, weight and one icon are filled in.
            // The game's items also carry damage, durability, food and other shared data.
            ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
            shared.m_name = token;
            shared.m_description = token + "_description";
            shared.m_itemType = type;
            shared.m_maxStackSize = maxStack;
            shared.m_value = value;
            shared.m_weight = weight;
            shared.m_icons = new[] { Icon(name, color) };
            go.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
            Model(go, "model", MaterialOf(name + "_mat", Color.white));
            Register(go);
            Items.Add(go);
            return go;
        }

        /// <summary>Every vanilla prefab the mod names, and those they lean on.</summary>
        internal static void CreateAll()
        {
            Item("CarrotSeeds", "$item_carrotseeds", ItemDrop.ItemData.ItemType.Material, 100, 0, 0.1f, new Color32(200, 140, 60, 255));
            Item("Barley", "$item_barley", ItemDrop.ItemData.ItemType.Material, 50, 0, 0.5f, new Color32(220, 200, 120, 255));
            Item("LeatherScraps", "$item_leatherscraps", ItemDrop.ItemData.ItemType.Material, 50, 0, 0.5f, new Color32(120, 80, 50, 255));
            Item("Wood", "$item_wood", ItemDrop.ItemData.ItemType.Material, 50, 0, 2f, new Color32(150, 110, 70, 255));
            Item("Resin", "$item_resin", ItemDrop.ItemData.ItemType.Material, 100, 0, 0.3f, new Color32(230, 160, 40, 255));
            Item("FineWood", "$item_finewood", ItemDrop.ItemData.ItemType.Material, 50, 0, 2f, new Color32(190, 150, 100, 255));
            Item("Bronze", "$item_bronze", ItemDrop.ItemData.ItemType.Material, 30, 0, 4f, new Color32(200, 130, 60, 255));
            Item("Coins", "$item_coins", ItemDrop.ItemData.ItemType.Misc, 999, 1, 0.01f, new Color32(250, 210, 60, 255));
            Item("Dandelion", "$item_dandelion", ItemDrop.ItemData.ItemType.Material, 50, 0, 0.1f, new Color32(240, 220, 40, 255));
            Item("Carrot", "$item_carrot", ItemDrop.ItemData.ItemType.Consumable, 20, 0, 0.3f, new Color32(240, 120, 30, 255)).GetComponent<ItemDrop>().m_itemData.m_shared.m_food = 10f;
            GameObject cultivator = Item("Cultivator", "$item_cultivator", ItemDrop.ItemData.ItemType.Tool, 1, 0, 5f, new Color32(120, 120, 120, 255));

            // The cultivator's piece table gets the carrot sapling alone, while the game's
            // cultivator builds many more plants.
            GameObject table = Prefab("_CultivatorPieceTable");
            table.AddComponent<PieceTable>();
            cultivator.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = table.GetComponent<PieceTable>();
            Register(table);

            GameObject carrotPickable = Pickable("Pickable_Carrot", "Carrot");
            GameObject sapling = Sapling(carrotPickable);
            table.GetComponent<PieceTable>().m_pieces.Add(sapling);
            Pickable("Pickable_Dandelion", "Dandelion");
            Torch();
            Candle();
            Haldor();
            Item("Amber", "$item_amber", ItemDrop.ItemData.ItemType.Material, 20, 5, 0.1f, new Color32(230, 150, 30, 255));
            // Eikthyr is a bare Character with its defeat key and a ZNetView, with none of the
            // other components the game's boss has.
            GameObject eikthyr = Prefab("Eikthyr");
            eikthyr.AddComponent<ZNetView>();
            Character boss = eikthyr.AddComponent<Character>();
            boss.m_defeatSetGlobalKey = "defeated_eikthyr";
            Register(eikthyr);
            Workbench();

            GameObject fermenter = Prefab("fermenter", LayerPiece);
            fermenter.AddComponent<ZNetView>();
            fermenter.AddComponent<Fermenter>().m_addedEffects = Effects(Sfx("sfx_fermenter_add"), Vfx("vfx_fermenter_add"));
            Register(fermenter);

            GameObject bathtub = Prefab("piece_bathtub", LayerPiece);
            bathtub.AddComponent<ZNetView>();
            bathtub.AddComponent<Piece>().m_placeEffect = Effects(Sfx("sfx_build_hammer_wood"), Vfx("vfx_watersplash_bathtub"), Vfx("vfx_Place_bathtub"));
            Register(bathtub);

            GameObject bush = Prefab("Bush01", LayerPiece);
            bush.AddComponent<ZNetView>();
            bush.AddComponent<Destructible>().m_hitEffect = Effects(Sfx("sfx_bush_hit"), Vfx("vfx_bush_leaf_puff"));
            Register(bush);

            // The player prefab has only these few components, far fewer than the game's player.
            GameObject player = Prefab("Player", LayerDefault);
            player.AddComponent<ZNetView>();
            player.AddComponent<ZSyncAnimation>();
            player.AddComponent<Skills>();
            player.AddComponent<CapsuleCollider>();
            player.AddComponent<Player>().m_consumeItemEffects = Effects(Sfx("sfx_eat"), Vfx("vfx_eat"));
            Register(player);

            // The bed has only a Bed component, with no ZNetView or Piece, unlike the game's bed,
            // which is a networked build piece.
            GameObject bed = Prefab("bed", LayerPiece);
            bed.AddComponent<Bed>();
            Register(bed);

            PrefabManager.Cache.Add(Icon("item_background", new Color32(40, 35, 30, 200)));
        }

        private static GameObject Pickable(string name, string item)
        {
            GameObject go = Prefab(name, LayerPieceNonSolid);
            go.AddComponent<ZNetView>();
            Pickable pickable = go.AddComponent<Pickable>();
            pickable.m_itemPrefab = Items.Find(prefab => prefab.name == item);
            pickable.m_pickEffector = Effects(Sfx("sfx_pickable_pick"));
            GameObject visual = Child(go, "visual");
            Model(visual, "flower", MaterialOf(name + "_mat", Color.white));
            pickable.m_hideWhenPicked = visual;
            go.AddComponent<SphereCollider>().radius = 0.3f;
            Register(go);
            return go;
        }

        /// <summary>The carrot sapling: a plant with its four visuals, healthy and sick materials, and an LOD group.</summary>
        private static GameObject Sapling(GameObject grown)
        {
            GameObject go = Prefab("sapling_carrot", LayerPieceNonSolid);
            go.AddComponent<ZNetView>();
            Piece piece = go.AddComponent<Piece>();
            piece.m_name = "$piece_sapling_carrot";
            piece.m_cultivatedGroundOnly = true;
            piece.m_placeEffect = Effects(Sfx("sfx_build_cultivator"), Vfx("vfx_Place_sapling"));
            Plant plant = go.AddComponent<Plant>();
            plant.m_name = "$prop_carrot";
            plant.m_growTime = 3000f;
            plant.m_growTimeMax = 5000f;
            plant.m_grownPrefabs = new[] { grown };
            plant.m_needCultivatedGround = true;
            plant.m_destroyIfCantGrow = true;

            Material healthy = MaterialOf("carrot_healthy", new Color(0.8f, 0.8f, 0.8f, 1f));
            Material sick = MaterialOf("carrot_sick", new Color(0.6f, 0.4f, 0.8f, 1f));
            var renderers = new List<Renderer>();
            GameObject[] slots = new GameObject[4];
            string[] names = { "healthy", "unhealthy", "healthyGrown", "unhealthyGrown" };
            for (int i = 0; i < 4; i++)
            {
                slots[i] = Child(go, names[i]);
                renderers.Add(Model(slots[i], "carrot_" + names[i], i % 2 == 0 ? healthy : sick));
                if (i > 0) slots[i].SetActive(false);
            }
            AccessField(plant, "m_healthy", slots[0]);
            AccessField(plant, "m_unhealthy", slots[1]);
            AccessField(plant, "m_healthyGrown", slots[2]);
            AccessField(plant, "m_unhealthyGrown", slots[3]);

            LODGroup lods = go.AddComponent<LODGroup>();
            lods.SetLODs(new[] { new LOD(0.2f, renderers.ToArray()), new LOD(0.05f, renderers.ToArray()) });
            go.AddComponent<CapsuleCollider>().radius = 0.2f;
            Register(go);
            return go;
        }

        private static void AccessField(object target, string field, object value)
        {
            target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>A torch: its place effect's visual, and the fuel effect whose prefab holds the smoke.</summary>
        private static void Torch()
        {
            GameObject go = Prefab("piece_groundtorch_wood", LayerPiece);
            go.AddComponent<ZNetView>();
            go.AddComponent<Piece>().m_placeEffect = Effects(Sfx("sfx_build_hammer_wood"), Vfx("vfx_Place_wood_pole"));

            GameObject fuel = Prefab("vfx_FireAddFuel");
            fuel.AddComponent<ZNetView>();
            fuel.AddComponent<TimedDestruction>().m_timeout = 4f;
            GameObject smoke = Child(fuel, "smoke", typeof(ParticleSystem));
            smoke.transform.localPosition = new Vector3(0f, 0.8f, 0f);
            ParticleSystem.ColorOverLifetimeModule over = smoke.GetComponent<ParticleSystem>().colorOverLifetime;
            over.enabled = true;
            over.color = new ParticleSystem.MinMaxGradient(new Gradient
            {
                colorKeys = new[] { new GradientColorKey(new Color(0.3f, 0.3f, 0.3f), 0f), new GradientColorKey(Color.black, 1f) },
                alphaKeys = new[] { new GradientAlphaKey(0.6f, 0f), new GradientAlphaKey(0f, 1f) }
            });
            Child(fuel, "flare", typeof(ParticleSystem));
            Child(fuel, "sparks", typeof(ParticleSystem));
            go.AddComponent<Fireplace>().m_fuelAddedEffects = Effects(Sfx("sfx_FireAddFuel"), fuel);
            Register(go);
        }

        /// <summary>A resin candle: its toggle-on effect of variant 2 has a sound child and a light.</summary>
        private static void Candle()
        {
            GameObject go = Prefab("Candle_resin", LayerPiece);
            go.AddComponent<ZNetView>();
            GameObject on = Prefab("fx_candle_on");
            Child(on, "light");
            GameObject off = Prefab("fx_candle_lighter");
            GameObject sound = Child(off, "sfx", typeof(AudioSource), typeof(ZSFX));
            sound.GetComponent<ZSFX>().m_minVol = 0.8f;
            sound.GetComponent<ZSFX>().m_maxVol = 1f;
            sound.GetComponent<ZSFX>().m_closedCaptionToken = "$caption_lighter";
            Child(off, "flash", typeof(ParticleSystem));
            EffectList toggle = Effects(on, off);
            toggle.m_effectPrefabs[0].m_variant = 1;
            toggle.m_effectPrefabs[1].m_variant = 2;
            go.AddComponent<Fireplace>().m_toggleOnEffects = toggle;
            Register(go);
        }

        /// <summary>The trader, his own offers, and his pipe under HaldorTheTrader.</summary>
        private static void Haldor()
        {
            GameObject go = Prefab("Haldor", LayerDefault);
            go.AddComponent<ZNetView>();
            Trader trader = go.AddComponent<Trader>();
            trader.m_name = "$npc_haldor";
            // Haldor sells only these two offers, while the game's trader has a much longer list.
            trader.m_items.Add(new Trader.TradeItem { m_prefab = Find("Resin"), m_stack = 20, m_price = 40 });
            trader.m_items.Add(new Trader.TradeItem { m_prefab = Find("Bronze"), m_stack = 5, m_price = 150, m_requiredGlobalKey = "defeated_eikthyr" });
            GameObject retired = Child(go, "HaldorTheTrader");
            retired.SetActive(false);
            GameObject body = Child(go, "HaldorTheTrader");
            GameObject pipe = Child(body, "Pipe");
            SkinnedMeshRenderer renderer = pipe.AddComponent<SkinnedMeshRenderer>();
            renderer.sharedMesh = MeshOf("Haldor_pipe", new Vector3(0f, 0.002f, 0.001f), new Vector3(0.004f, 0.002f, 0.0015f));
            renderer.sharedMaterial = MaterialOf("Haldor_mat", Color.white);
            go.AddComponent<CapsuleCollider>();
            Register(go);
        }

        private static ItemDrop Find(string item) => Items.Find(prefab => prefab.name == item).GetComponent<ItemDrop>();

        private static void Workbench()
        {
            GameObject go = Prefab("piece_workbench", LayerPiece);
            go.AddComponent<ZNetView>();
            Piece piece = go.AddComponent<Piece>();
            piece.m_name = "$piece_workbench";
            CraftingStation station = go.AddComponent<CraftingStation>();
            station.m_name = "$piece_workbench";
            station.m_useAnimation = 1;
            station.m_craftItemEffects = Effects(Sfx("sfx_gui_craftitem_workbench"));
            station.m_craftItemDoneEffects = Effects(Sfx("sfx_gui_craftitem_workbench_end"));
            go.AddComponent<BoxCollider>();
            Register(go);
        }

        // ------------------------------------------------------------------ GUI

        /// <summary>The enemy HUD's base: its level stars drawn on a shared sprite atlas.</summary>
        internal static GameObject BaseHud(Transform parent)
        {
            var atlas = new Texture2D(32, 16, TextureFormat.RGBA32, false) { name = "hud_atlas" };
            var pixels = new Color32[32 * 16];
            for (int y = 0; y < 16; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    // Two diamonds: the outline's in the left half, the fill's in the right half.
                    int cx = x < 16 ? 7 : 22;
                    int radius = x < 16 ? 7 : 5;
                    bool inside = Math.Abs(x - cx) + Math.Abs(y - 7) <= radius;
                    pixels[y * 32 + x] = inside ? new Color32(255, 255, 255, 255) : new Color32(0, 0, 0, 0);
                }
            }
            atlas.SetPixels32(pixels);
            atlas.Apply(false, true);
            Sprite outline = Sprite.Create(atlas, new Rect(0f, 0f, 15f, 15f), new Vector2(0.5f, 0.5f), 100f);
            Sprite fill = Sprite.Create(atlas, new Rect(17f, 2f, 11f, 11f), new Vector2(0.5f, 0.5f), 100f);

            var hud = new GameObject("BaseHud", typeof(RectTransform));
            hud.transform.SetParent(parent, false);
            // Only the level_2 star pair is built. The game's enemy base HUD also has the name,
            // health bar, level_3 stars and alert icons.
            var level = new GameObject("level_2", typeof(RectTransform));
            level.transform.SetParent(hud.transform, false);
            var star = new GameObject("star", typeof(RectTransform), typeof(Image));
            star.transform.SetParent(level.transform, false);
            star.GetComponent<Image>().sprite = outline;
            star.GetComponent<Image>().color = new Color32(40, 30, 20, 255);
            var inner = new GameObject("star (1)", typeof(RectTransform), typeof(Image));
            inner.transform.SetParent(star.transform, false);
            inner.GetComponent<Image>().sprite = fill;
            inner.GetComponent<Image>().color = new Color32(255, 200, 40, 255);
            hud.SetActive(false);
            return hud;
        }

        /// <summary>A slot of the player grid, as the game's element prefab draws it.</summary>
        internal static GameObject GridElement()
        {
            var go = new GameObject("InventoryElement", typeof(RectTransform), typeof(Image), typeof(Button));
            go.transform.SetParent(Container, false);
            go.GetComponent<Image>().sprite = PrefabManager.Cache.GetPrefab<Sprite>("item_background");
            Button button = go.GetComponent<Button>();
            button.targetGraphic = go.GetComponent<Image>();
            button.transition = Selectable.Transition.ColorTint;
            ColorBlock colors = button.colors;
            colors.normalColor = new Color(0.8f, 0.8f, 0.8f, 0.5f);
            colors.highlightedColor = new Color(1f, 1f, 1f, 0.7f);
            colors.colorMultiplier = 1f;
            button.colors = colors;
            // The game's grid element also holds durability, binding and equipped markers, which
            // are absent here.
            new GameObject("icon", typeof(RectTransform), typeof(Image)).transform.SetParent(go.transform, false);
            new GameObject("amount", typeof(RectTransform), typeof(TextMeshProUGUI)).transform.SetParent(go.transform, false);
            new GameObject("quality", typeof(RectTransform), typeof(TextMeshProUGUI)).transform.SetParent(go.transform, false);
            return go;
        }

        /// <summary>The crafting page's tab: its caption, sounds, rest colours and gamepad hint.</summary>
        internal static Button CraftTab(Transform parent)
        {
            var go = new GameObject("TabCraft", typeof(RectTransform), typeof(Image), typeof(Button), typeof(ButtonSfx), typeof(ButtonTextColor), typeof(UIGamePad));
            go.transform.SetParent(parent, false);
            go.GetComponent<Button>().targetGraphic = go.GetComponent<Image>();
            go.GetComponent<ButtonSfx>().m_sfxPrefab = Sfx("sfx_gui_button");
            var caption = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI));
            caption.transform.SetParent(go.transform, false);
            caption.GetComponent<TextMeshProUGUI>().text = "$inventory_craftbutton";
            var hint = new GameObject("gamepad_hint", typeof(RectTransform));
            hint.transform.SetParent(go.transform, false);
            go.GetComponent<UIGamePad>().m_hint = hint;
            return go.GetComponent<Button>();
        }
    }
}
