// Stand-in for Jotunn's managers (Jotunn.Managers): prefabs cloned under an inactive container,
// items, effects and recipes put into ObjectDB, pieces into their piece table, skills, console
// commands and texts registered with the game, the custom GUI canvases and their widgets. The
// renderer is not rebuilt: RenderManager answers a blank readable sprite of the size asked.
using System;
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();

        /// <summary>Fires once the game's prefabs are in ObjectDB and ZNetScene.</summary>
        public static event Action OnVanillaPrefabsAvailable;

        private readonly Dictionary<string, GameObject> m_prefabs = new Dictionary<string, GameObject>();
        private GameObject m_container;

        /// <summary>The inactive parent of every clone, so that clones run nothing.</summary>
        public GameObject PrefabContainer
        {
            get
            {
                if (m_container == null)
                {
                    m_container = new GameObject("Prefabs");
                    m_container.SetActive(false);
                    UnityEngine.Object.DontDestroyOnLoad(m_container);
                }
                return m_container;
            }
        }

        internal static void RaiseVanillaPrefabsAvailable()
        {
            OnVanillaPrefabsAvailable?.Invoke();
        }

        public GameObject CreateClonedPrefab(string name, string baseName)
        {
            GameObject source = GetPrefab(baseName);
            return source == null ? null : CreateClonedPrefab(name, source);
        }

        public GameObject CreateClonedPrefab(string name, GameObject prefab)
        {
            if (prefab == null) return null;
            GameObject clone = UnityEngine.Object.Instantiate(prefab, PrefabContainer.transform, false);
            clone.name = name;
            return clone;
        }

        public void AddPrefab(GameObject prefab)
        {
            if (prefab == null) return;
            m_prefabs[prefab.name] = prefab;
            // This stub overwrites an earlier prefab of the same name, and a prefab added before
            // ZNetScene exists never reaches ZNetScene. Jotunn instead keeps the first prefab of a
            // name and registers its prefabs with ZNetScene when that scene starts.
            if (ZNetScene.instance != null && !ZNetScene.instance.m_prefabs.Contains(prefab)) ZNetScene.instance.m_prefabs.Add(prefab);
        }

        /// <summary>Added prefabs first, then ObjectDB's items, then the game's own.</summary>
        public GameObject GetPrefab(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (m_prefabs.TryGetValue(name, out GameObject prefab) && prefab != null) return prefab;
            if (ObjectDB.instance != null)
            {
                prefab = ObjectDB.instance.GetItemPrefab(name);
                if (prefab != null) return prefab;
            }
            return ZNetScene.instance == null ? null : ZNetScene.instance.GetPrefab(name);
        }

        /// <summary>The game's loaded assets by name and type.</summary>
        public static class Cache
        {
            private static readonly Dictionary<(Type, string), UnityEngine.Object> s_assets = new Dictionary<(Type, string), UnityEngine.Object>();

            internal static void Add(UnityEngine.Object asset) => s_assets[(asset.GetType(), asset.name)] = asset;

            public static T GetPrefab<T>(string name) where T : UnityEngine.Object
            {
                foreach (KeyValuePair<(Type, string), UnityEngine.Object> pair in s_assets)
                {
                    if (pair.Key.Item2 == name && pair.Value is T typed) return typed;
                }
                return null;
            }
        }
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();

        public bool AddItem(CustomItem customItem)
        {
            // In this stub, nothing is added and false comes back while ObjectDB.instance is null.
            // Jotunn keeps the item and adds it whenever ObjectDB is built.
            if (customItem?.ItemPrefab == null || customItem.ItemDrop == null || ObjectDB.instance == null) return false;
            GameObject prefab = customItem.ItemPrefab;
            if (!ObjectDB.instance.m_items.Contains(prefab)) ObjectDB.instance.m_items.Add(prefab);
            customItem.ItemDrop.m_itemData.m_dropPrefab = prefab;
            PrefabManager.Instance.AddPrefab(prefab);
            return true;
        }

        public bool AddStatusEffect(CustomStatusEffect customStatusEffect)
        {
            if (customStatusEffect?.StatusEffect == null || ObjectDB.instance == null) return false;
            if (!ObjectDB.instance.m_StatusEffects.Contains(customStatusEffect.StatusEffect)) ObjectDB.instance.m_StatusEffects.Add(customStatusEffect.StatusEffect);
            return true;
        }

        /// <summary>Resolves the item, the station and the requirements by name; false when one is unknown.</summary>
        public bool AddRecipe(CustomRecipe customRecipe)
        {
            if (customRecipe == null || ObjectDB.instance == null) return false;
            RecipeConfig config = customRecipe.Config;
            Recipe recipe = customRecipe.Recipe;
            GameObject item = PrefabManager.Instance.GetPrefab(config.Item);
            recipe.m_item = item == null ? null : item.GetComponent<ItemDrop>();
            if (recipe.m_item == null) return false;
            if (!string.IsNullOrEmpty(config.CraftingStation))
            {
                GameObject station = PrefabManager.Instance.GetPrefab(config.CraftingStation);
                recipe.m_craftingStation = station == null ? null : station.GetComponent<CraftingStation>();
                if (recipe.m_craftingStation == null) return false;
            }
            Piece.Requirement[] requirements = Requirements(config.Requirements);
            if (requirements == null) return false;
            recipe.m_resources = requirements;
            if (!ObjectDB.instance.m_recipes.Contains(recipe)) ObjectDB.instance.m_recipes.Add(recipe);
            return true;
        }

        internal static Piece.Requirement[] Requirements(RequirementConfig[] configs)
        {
            var requirements = new List<Piece.Requirement>();
            foreach (RequirementConfig config in configs ?? new RequirementConfig[0])
            {
                GameObject prefab = PrefabManager.Instance.GetPrefab(config.Item);
                ItemDrop drop = prefab == null ? null : prefab.GetComponent<ItemDrop>();
                if (drop == null) return null;
                requirements.Add(new Piece.Requirement
                {
                    m_resItem = drop,
                    m_amount = config.Amount,
                    m_amountPerLevel = config.AmountPerLevel,
                    m_recover = config.Recover
                });
            }
            return requirements.ToArray();
        }
    }

    public class PieceManager
    {
        public static PieceManager Instance { get; } = new PieceManager();

        /// <summary>The piece goes into its table, with the name, icon and requirements of its config.</summary>
        public bool AddPiece(CustomPiece customPiece)
        {
            if (customPiece?.PiecePrefab == null || customPiece.Piece == null) return false;
            PieceConfig config = customPiece.Config;
            Piece piece = customPiece.Piece;
            if (!string.IsNullOrEmpty(config.Name)) piece.m_name = config.Name;
            if (!string.IsNullOrEmpty(config.Description)) piece.m_description = config.Description;
            if (config.Icon != null) piece.m_icon = config.Icon;
            Piece.Requirement[] requirements = ItemManager.Requirements(config.Requirements);
            if (requirements == null) return false;
            piece.m_resources = requirements;
            PieceTable table = GetPieceTable(config.PieceTable);
            if (table == null) return false;
            if (!table.m_pieces.Contains(customPiece.PiecePrefab)) table.m_pieces.Add(customPiece.PiecePrefab);
            PrefabManager.Instance.AddPrefab(customPiece.PiecePrefab);
            return true;
        }

        public PieceTable GetPieceTable(string name)
        {
            GameObject prefab = PrefabManager.Instance.GetPrefab(name);
            return prefab == null ? null : prefab.GetComponent<PieceTable>();
        }
    }

    public class SkillManager
    {
        public static SkillManager Instance { get; } = new SkillManager();

        /// <summary>The skill type is derived from the identifier, so it is the same in every session.</summary>
        public Skills.SkillType AddSkill(SkillConfig config)
        {
            // This number differs from Jotunn's, which uses the absolute stable hash of the
            // identifier. config.Name is not used here either, so the skill gets no display name
            // from it.
            var type = (Skills.SkillType)(1000 + (config.Identifier.GetStableHashCode() & 0x3FFFFFFF) % 1000000);
            Skills.s_customSkills.RemoveAll(def => def.m_skill == type);
            Skills.s_customSkills.Add(new Skills.SkillDef
            {
                m_skill = type,
                m_icon = config.Icon,
                m_description = config.Description,
                m_increseStep = config.IncreaseStep
            });
            return type;
        }
    }

    /// <summary>Renders objects to sprites; the stand-in has no renderer and answers a blank image.</summary>
    public class RenderManager
    {
        public static RenderManager Instance { get; } = new RenderManager();

        public class RenderRequest
        {
            public GameObject Target { get; }
            public Quaternion Rotation { get; set; } = Quaternion.identity;
            public float DistanceMultiplier { get; set; } = 1f;
            public int Width { get; set; } = 128;
            public int Height { get; set; } = 128;
            public bool UseCache { get; set; } = true;

            public RenderRequest(GameObject target)
            {
                Target = target;
            }
        }

        public Sprite Render(RenderRequest request)
        {
            // Rotation, DistanceMultiplier and UseCache are ignored in this stub, while Jotunn
            // uses the first two to pose and frame the target.
            if (request.Target == null) return null;
            var texture = new Texture2D(request.Width, request.Height, TextureFormat.RGBA32, false);
            texture.name = request.Target.name;
            texture.SetPixels32(new Color32[request.Width * request.Height]);
            texture.Apply();
            Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, request.Width, request.Height), new Vector2(0.5f, 0.5f), 100f);
            sprite.name = request.Target.name;
            return sprite;
        }
    }

    public class CommandManager
    {
        public static CommandManager Instance { get; } = new CommandManager();

        /// <summary>Registers with the game's console; the command runs on the words after its name.</summary>
        public void AddConsoleCommand(ConsoleCommand command)
        {
            new Terminal.ConsoleCommand(command.Name, command.Help, args =>
            {
                string[] words = new string[Math.Max(0, args.Args.Length - 1)];
                Array.Copy(args.Args, 1, words, 0, words.Length);
                command.Run(words, args.Context);
            }, command.IsCheat);
        }
    }

    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();

        private readonly CustomLocalization m_localization = new CustomLocalization();

        public CustomLocalization GetLocalization() => m_localization;
    }

    /// <summary>The mods' canvases over the game's GUI, and widgets drawn in the game's style.</summary>
    public class GUIManager
    {
        public static GUIManager Instance { get; } = new GUIManager();

        public static GameObject CustomGUIFront { get; private set; }
        public static GameObject CustomGUIBack { get; private set; }

        /// <summary>Fires once the GUI is up and the custom canvases exist.</summary>
        public static event Action OnCustomGUIAvailable;

        public Font AveriaSerif { get; private set; }
        public Font AveriaSerifBold { get; private set; }
        public DefaultControls.Resources ValheimControlResources { get; private set; }

        /// <summary>Called by the game's start once its GUI root exists.</summary>
        internal void CreateCustomGui(Transform guiRoot, Sprite background, Sprite knob)
        {
            AveriaSerif = new Font("AveriaSerifLibre-Regular");
            AveriaSerifBold = new Font("AveriaSerifLibre-Bold");
            ValheimControlResources = new DefaultControls.Resources { standard = background, background = background, knob = knob };
            CustomGUIBack = Canvas("CustomGUIBack", guiRoot, 0);
            CustomGUIFront = Canvas("CustomGUIFront", guiRoot, 1);
            OnCustomGUIAvailable?.Invoke();
        }

        private static GameObject Canvas(string name, Transform parent, int order)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Canvas));
            go.layer = parent.gameObject.layer;
            go.transform.SetParent(parent, false);
            var canvas = go.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = order;
            return go;
        }

        private static RectTransform Place(GameObject go, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width, float height)
        {
            var rect = (RectTransform)go.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.anchoredPosition = position;
            rect.sizeDelta = new Vector2(width, height);
            return rect;
        }

        public GameObject CreateText(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position,
            Font font, int fontSize, Color color, bool outline, Color outlineColor, float width, float height, bool addContentSizeFitter)
        {
            var go = new GameObject("Text", typeof(RectTransform), typeof(Text));
            Place(go, parent, anchorMin, anchorMax, position, width, height);
            var label = go.GetComponent<Text>();
            label.text = text;
            label.font = font;
            label.fontSize = fontSize;
            label.color = color;
            // This stub adds a Shadow, which draws one offset copy, where Jotunn adds an Outline,
            // which draws around every side. addContentSizeFitter is also ignored here, while
            // Jotunn adds a ContentSizeFitter when it is true.
            if (outline)
            {
                var shadow = go.AddComponent<Shadow>();
                shadow.effectColor = outlineColor;
            }
            return go;
        }

        public GameObject CreateButton(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width, float height)
        {
            var go = new GameObject(text, typeof(RectTransform), typeof(Image), typeof(Button), typeof(ButtonSfx));
            Place(go, parent, anchorMin, anchorMax, position, width, height);
            go.GetComponent<Button>().targetGraphic = go.GetComponent<Image>();
            var caption = new GameObject("Text", typeof(RectTransform), typeof(Text));
            caption.transform.SetParent(go.transform, false);
            Text label = caption.GetComponent<Text>();
            label.text = text;
            label.font = AveriaSerifBold;
            return go;
        }

        public GameObject CreateWoodpanel(Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width, float height, bool draggable)
        {
            // draggable is ignored in this stub, while Jotunn makes the panel movable with the
            // mouse when it is true.
            var go = new GameObject("Woodpanel", typeof(RectTransform), typeof(Image));
            Place(go, parent, anchorMin, anchorMax, position, width, height);
            go.GetComponent<Image>().sprite = ValheimControlResources.background;
            return go;
        }

        public void ApplySliderStyle(Slider slider, Vector2 handleSize)
        {
            // Only the handle size is set in this stub. Jotunn also gives the slider the game's
            // sprites and colors.
            if (slider.handleRect != null) slider.handleRect.sizeDelta = handleSize;
        }
    }
}
