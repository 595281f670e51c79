using System;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using Ragnaroll.Core;
using UnityEngine;
using Xunit;

namespace Ragnaroll.Tests
{
    /// <summary>The stand-in game, started once per test run with the plug-in loaded as the game loads it.</summary>
    public sealed class GameFixture
    {
        internal static readonly MemoryLogListener Log = new MemoryLogListener();
        internal static string ConfigDirectory { get; private set; }

        /// <summary>What the log printed while the game started.</summary>
        internal static System.Collections.Generic.List<string> BootLog { get; private set; }

        public GameFixture()
        {
            ConfigDirectory = Path.Combine(Path.GetTempPath(), "ragnaroll-tests-" + Guid.NewGuid().ToString("N"));
            BepInEx.Paths.ConfigPath = ConfigDirectory;
            BepInEx.Logging.Logger.Listeners.Clear();
            BepInEx.Logging.Logger.Listeners.Add(Log);
            StandIn.Host.Start(typeof(RagnarollPlugin).Assembly.Location);
            StandIn.Host.RunFrames(2);
            BootLog = Log.Lines.ToList();
        }
    }

    [CollectionDefinition("Game")]
    public sealed class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    /// <summary>
    /// Every test runs in the one started game, one at a time, with a freshly spawned local
    /// player, the settings at their defaults and the world's keys, messages and log cleared.
    /// </summary>
    [Collection("Game")]
    public abstract class GameTest
    {
        protected GameTest(GameFixture fixture)
        {
            foreach (ConfigEntryBase entry in typeof(ModConfig).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
                         .Select(field => field.GetValue(null)).OfType<ConfigEntryBase>())
            {
                if (!Equals(entry.BoxedValue, entry.DefaultValue)) entry.BoxedValue = entry.DefaultValue;
            }
            ZoneSystem.instance.ResetGlobalKeys();
            ZNet.s_standInIsServer = true;
            ZNet.s_standInIsAdmin = false;
            EnvMan.instance.SetForceEnvironment("Clear");
            if (Terminal.IsCheatsEnabled()) global::Console.instance.TryRunCommand("devcommands");
            Player = StandIn.Host.SpawnPlayer();
            InventoryGui.instance.Hide();
            MessageHud.instance.m_shown.Clear();
            global::Console.instance.GetBuffer().Clear();
            StandInEngine.Exceptions.Clear();
            GameFixture.Log.Clear();
        }

        protected Player Player { get; }

        protected static MemoryLogListener Log => GameFixture.Log;

        /// <summary>Types a line into the game's console and answers what it printed.</summary>
        protected static string Console(string line)
        {
            var buffer = global::Console.instance.GetBuffer();
            int before = buffer.Count;
            StandIn.Host.Command(line);
            return string.Join("\n", buffer.Skip(before));
        }

        /// <summary>
        /// Starts the plug-in again, as the game's next start does. Content exists from the first
        /// load, so the grow time listener that its creation adds is put back by hand.
        /// </summary>
        protected static void LoadPluginAgain()
        {
            BepInEx.Bootstrap.Chainloader.LoadPlugins(typeof(RagnarollPlugin).Assembly.Location);
            System.Reflection.MethodInfo onGrowTimeChanged = typeof(RagnarollPlugin).GetMethod("OnGrowTimeChanged", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            ModConfig.GrowTimeMultiplier.SettingChanged += (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), onGrowTimeChanged);
        }

        protected static void Frames(int count, float dt = StandIn.Host.FrameSeconds) => StandIn.Host.RunFrames(count, dt);

        protected static string LastMessage(MessageHud.MessageType type)
        {
            return MessageHud.instance.m_shown.LastOrDefault(shown => shown.Type == type).Text;
        }
    }
}
