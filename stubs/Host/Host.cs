// Stand-in for the game's start and main loop, the host's part: the chainloader loads the
// plug-in; ObjectDB and ZNetScene get the vanilla prefabs and Jotunn's OnVanillaPrefabsAvailable
// fires; the GUI comes up with Jotunn's canvases; the world starts (ZNet, ZoneSystem, Game,
// EnvMan, the HUDs, InventoryGui, EnemyHud, StoreGui, MessageHud, the console); the local player
// spawns. Frames then run on demand.
using System.Collections.Generic;
using BepInEx.Bootstrap;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace StandIn
{
    public static class Host
    {
        /// <summary>The length of a frame, in seconds, when none is given.</summary>
        public const float FrameSeconds = 0.02f;

        public static GameObject GuiRoot { get; private set; }
        public static GameObject World { get; private set; }

        /// <summary>Starts the game with the plug-in at pluginPath loaded, up to the spawned local player.</summary>
        public static void Start(string pluginPath)
        {
            Chainloader.LoadPlugins(pluginPath);
            StartGame();
        }

        private static void StartGame()
        {
            Vanilla.CreateAll();
            var databases = new GameObject("_GameData");
            databases.SetActive(false);
            ObjectDB objectDB = databases.AddComponent<ObjectDB>();
            // Only the items made in Vanilla reach this ObjectDB, and Puke, with a 15-second time
            // to live, is its only status effect. The game's ObjectDB holds every item and many
            // status effects.
            objectDB.m_items.AddRange(Vanilla.Items);
            SE_Puke puke = ScriptableObject.CreateInstance<SE_Puke>();
            puke.name = "Puke";
            puke.m_name = "$se_puke_name";
            puke.m_ttl = 15f;
            objectDB.m_StatusEffects.Add(puke);
            ZNetScene scene = databases.AddComponent<ZNetScene>();
            scene.m_prefabs.AddRange(Vanilla.Prefabs);
            databases.SetActive(true);
            PrefabManager.RaiseVanillaPrefabsAvailable();

            GuiRoot = new GameObject("GUI", typeof(RectTransform), typeof(Canvas));
            GuiRoot.layer = Vanilla.LayerUi;
            GUIManager.Instance.CreateCustomGui(GuiRoot.transform,
                Vanilla.Icon("woodpanel_background", new Color32(110, 80, 50, 255)),
                Vanilla.Icon("slider_knob", new Color32(220, 200, 160, 255)));

            World = new GameObject("_GameMain");
            World.SetActive(false);
            World.AddComponent<ZNet>();
            World.AddComponent<ZoneSystem>();
            World.AddComponent<Game>();
            EnvMan env = World.AddComponent<EnvMan>();
            // Only four environments exist here, with Clear forced. The game defines many more.
            env.m_environments.Add(new EnvMan.EnvSetup { m_name = "Clear" });
            env.m_environments.Add(new EnvMan.EnvSetup { m_name = "Misty" });
            env.m_environments.Add(new EnvMan.EnvSetup { m_name = "Rain", m_isWet = true });
            env.m_environments.Add(new EnvMan.EnvSetup { m_name = "ThunderStorm", m_isWet = true });
            env.m_forceEnv = "Clear";
            World.AddComponent<SlowUpdater>();
            World.SetActive(true);

            Gui<Hud>("Hud");
            Gui<HotkeyBar>("HotKeyBar").GetComponent<HotkeyBar>().m_elementPrefab = Vanilla.GridElement();
            InventoryScreen();
            GameObject enemyHud = Gui<EnemyHud>("EnemyHud", false);
            enemyHud.GetComponent<EnemyHud>().m_baseHud = Vanilla.BaseHud(enemyHud.transform);
            enemyHud.SetActive(true);
            GameObject store = Gui<StoreGui>("Store", false);
            StoreGui storeGui = store.GetComponent<StoreGui>();
            storeGui.m_rootPanel = new GameObject("Store", typeof(RectTransform));
            storeGui.m_rootPanel.transform.SetParent(store.transform, false);
            storeGui.m_rootPanel.SetActive(false);
            storeGui.m_coinPrefab = PrefabManager.Instance.GetPrefab("Coins");
            store.SetActive(true);
            Gui<MessageHud>("MessageHud");
            Gui<Console>("Console");

            SpawnPlayer();
        }

        private static GameObject Gui<T>(string name, bool active = true) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.layer = Vanilla.LayerUi;
            go.SetActive(false);
            go.transform.SetParent(GuiRoot.transform, false);
            go.AddComponent<T>();
            if (active) go.SetActive(true);
            return go;
        }

        /// <summary>The inventory screen with its player grid, crafting tab, skills dialog and other panels.</summary>
        private static void InventoryScreen()
        {
            GameObject go = Gui<InventoryGui>("InventoryGui", false);
            InventoryGui gui = go.GetComponent<InventoryGui>();
            var root = new GameObject("root", typeof(RectTransform));
            root.transform.SetParent(go.transform, false);
            root.SetActive(false);
            gui.m_inventoryRoot = root;
            gui.m_tabCraft = Vanilla.CraftTab(root.transform);

            var grid = new GameObject("PlayerGrid", typeof(RectTransform), typeof(InventoryGrid));
            grid.transform.SetParent(root.transform, false);
            gui.m_playerGrid = grid.GetComponent<InventoryGrid>();
            gui.m_playerGrid.m_elementPrefab = Vanilla.GridElement();

            var skills = new GameObject("Skills", typeof(RectTransform), typeof(SkillsDialog));
            skills.transform.SetParent(go.transform, false);
            var frame = new GameObject("SkillsFrame", typeof(RectTransform));
            frame.transform.SetParent(skills.transform, false);
            ((RectTransform)frame.transform).sizeDelta = new Vector2(458f, 657f);
            skills.SetActive(false);
            gui.m_skillsDialog = skills.GetComponent<SkillsDialog>();

            var texts = new GameObject("Texts", typeof(RectTransform), typeof(TextsDialog));
            texts.transform.SetParent(go.transform, false);
            texts.SetActive(false);
            gui.m_textsDialog = texts.GetComponent<TextsDialog>();
            gui.m_trophiesPanel = Panel(go, "Trophies");
            gui.m_achievementsPanel = Panel(go, "Achievements");

            var bar = new GameObject("CraftProgress", typeof(RectTransform), typeof(GuiBar));
            bar.transform.SetParent(root.transform, false);
            var fill = new GameObject("bar", typeof(RectTransform), typeof(Image));
            fill.transform.SetParent(bar.transform, false);
            fill.GetComponent<Image>().color = new Color(1f, 0.6f, 0.1f, 1f);
            gui.m_craftProgressBar = bar.GetComponent<GuiBar>();
            gui.m_craftProgressBar.m_bar = (RectTransform)fill.transform;

            gui.m_craftingVibration = Vanilla.Sfx("vfx_crafting_vibration");
            gui.m_craftItemEffects = Vanilla.Effects(Vanilla.Sfx("sfx_gui_craftitem"));
            gui.m_craftItemDoneEffects = Vanilla.Effects(Vanilla.Sfx("sfx_gui_craftitem_end"));
            gui.m_moveItemEffects = Vanilla.Effects(Vanilla.Sfx("sfx_gui_inventory_move"));
            go.SetActive(true);
        }

        private static GameObject Panel(GameObject parent, string name)
        {
            var panel = new GameObject(name, typeof(RectTransform));
            panel.transform.SetParent(parent.transform, false);
            panel.SetActive(false);
            return panel;
        }

        /// <summary>A new local player at the origin, with an empty 8x4 inventory, as after logging in; its profile's saved custom data, if given, is loaded before it spawns.</summary>
        public static Player SpawnPlayer(Dictionary<string, string> savedCustomData = null)
        {
            if (Player.m_localPlayer != null)
            {
                Object.DestroyImmediate(Player.m_localPlayer.gameObject);
            }
            GameObject prefab = ZNetScene.instance.GetPrefab("Player");
            GameObject go = Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
            Player player = go.GetComponent<Player>();
            // Only the saved custom data is copied into the new player. When the game loads a
            // profile, it also restores inventory, skills and position.
            if (savedCustomData != null) player.m_customData = new Dictionary<string, string>(savedCustomData);
            player.OnSpawned(true);
            return player;
        }

        public static void RunFrames(int count, float dt = FrameSeconds) => StandInEngine.RunFrames(count, dt);

        /// <summary>Runs frames until the given seconds have passed.</summary>
        public static void RunSeconds(float seconds, float dt = FrameSeconds)
        {
            int frames = Mathf.CeilToInt(seconds / dt - 0.0001f);
            StandInEngine.RunFrames(frames, dt);
        }

        /// <summary>Runs a line typed into the game's console.</summary>
        public static void Command(string line) => Console.instance.TryRunCommand(line);

        /// <summary>Quits: the plug-in's object is destroyed, so its OnDestroy runs.</summary>
        public static void Quit() => Chainloader.Unload();
    }
}
