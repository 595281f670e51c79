// Stand-in for the game's console (Terminal and Console: registered commands, cheats behind
// devcommands, help, setkey) and its Localization ($tokens read from the current language's
// table, then English, else shown as [token]; the English table holds the game's own words
// that the mod's texts use, in the stand-in's own wording).
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public partial class Terminal : MonoBehaviour
{
    public class ConsoleEventArgs
    {
        public string[] Args;
        public string FullLine;
        public Terminal Context;
    }

    public delegate void ConsoleEvent(ConsoleEventArgs args);

    public class ConsoleCommand
    {
        public string Command;
        public string Description;
        public bool IsCheat;
        private readonly ConsoleEvent m_action;

        public ConsoleCommand(string command, string description, ConsoleEvent action, bool isCheat = false)
        {
            Command = command.ToLowerInvariant();
            Description = description;
            IsCheat = isCheat;
            m_action = action;
            commands[Command] = this;
        }

        public void RunAction(ConsoleEventArgs args) => m_action(args);
    }

    public static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();

    /// <summary>Whether cheat commands run: devcommands switches it.</summary>
    protected static bool m_cheat;

    private readonly List<string> m_chatBuffer = new List<string>();

    /// <summary>Every line printed by any console, and the listeners that print it.</summary>
    public static event Action<string> LinePrinted;

    static Terminal()
    {
        InitTerminal();
    }

    private static void InitTerminal()
    {
        new ConsoleCommand("help", "Shows the commands", args =>
        {
            var names = new List<string>(commands.Keys);
            names.Sort(StringComparer.Ordinal);
            foreach (string name in names)
            {
                args.Context.AddString(name + " - " + commands[name].Description);
            }
        });
        new ConsoleCommand("devcommands", "Toggles cheats", args =>
        {
            // This toggles with no permission check; in multiplayer the game lets only the host or
            // an admin switch dev commands on.
            m_cheat = !m_cheat;
            args.Context.AddString("Dev commands: " + m_cheat);
        });
        new ConsoleCommand("setkey", "[name] Sets a global key", args =>
        {
            if (args.Args.Length < 2)
            {
                args.Context.AddString("Syntax: setkey [key]");
                return;
            }
            ZoneSystem.instance.SetGlobalKey(args.Args[1]);
            args.Context.AddString("Setting global key " + args.Args[1]);
        }, true);
        new ConsoleCommand("removekey", "[name] Removes a global key", args =>
        {
            if (args.Args.Length < 2) return;
            ZoneSystem.instance.RemoveGlobalKey(args.Args[1]);
            args.Context.AddString("Removing global key " + args.Args[1]);
        }, true);
        new ConsoleCommand("listkeys", "Lists the global keys", args =>
        {
            foreach (string key in ZoneSystem.instance.GetGlobalKeys()) args.Context.AddString(key);
        }, true);
    }

    public static bool IsCheatsEnabled() => m_cheat;

    public void AddString(string text)
    {
        // The buffer grows without limit here; the game drops its oldest lines past a fixed count.
        m_chatBuffer.Add(text);
        LinePrinted?.Invoke(text);
    }

    public List<string> GetBuffer() => m_chatBuffer;

    /// <summary>Runs a command line: the first word names the command; a cheat needs devcommands.</summary>
    public void TryRunCommand(string text, bool silentFail = false, bool skipAllowedCheck = false)
    {
        string[] args = text.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (args.Length == 0) return;
        if (!commands.TryGetValue(args[0].ToLowerInvariant(), out ConsoleCommand command))
        {
            if (!silentFail) AddString("Unknown command: " + args[0]);
            return;
        }
        if (command.IsCheat && !m_cheat && !skipAllowedCheck)
        {
            AddString("'" + args[0] + "' is a cheat command: enable devcommands first.");
            return;
        }
        command.RunAction(new ConsoleEventArgs { Args = args, FullLine = text, Context = this });
    }
}

public partial class Console : Terminal
{
    public static Console instance;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}

public partial class Localization
{
    private static Localization m_instance;

    /// <summary>Stand-in setting: the game's language, read when the localization starts.</summary>
    public static string s_standInLanguage = "English";

    private static readonly Regex Word = new Regex(@"\$([A-Za-z0-9_]+)");

    private readonly Dictionary<string, Dictionary<string, string>> m_tables = new Dictionary<string, Dictionary<string, string>>();
    private string m_language;

    public static Localization instance => m_instance ?? (m_instance = new Localization());

    private Localization()
    {
        // The language comes from s_standInLanguage, whereas the game reads the player's saved
        // language preference.
        m_language = s_standInLanguage;
        AddWords("English", GameWords);
    }

    public void SetLanguage(string language) => m_language = language;

    internal void AddWords(string language, IEnumerable<KeyValuePair<string, string>> words)
    {
        if (!m_tables.TryGetValue(language, out Dictionary<string, string> table))
        {
            table = new Dictionary<string, string>();
            m_tables[language] = table;
        }
        foreach (KeyValuePair<string, string> word in words) table[word.Key] = word.Value;
    }

    public bool TryTranslate(string word, out string translated)
    {
        if (m_tables.TryGetValue(m_language, out Dictionary<string, string> table) && table.TryGetValue(word, out translated)) return true;
        if (m_tables.TryGetValue("English", out table) && table.TryGetValue(word, out translated)) return true;
        translated = null;
        return false;
    }

    /// <summary>Each $word is replaced by its text, or by [word] when no table has it.</summary>
    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text)) return text;
        return Word.Replace(text, match => TryTranslate(match.Groups[1].Value, out string translated) ? translated : "[" + match.Groups[1].Value + "]");
    }

    /// <summary>
    /// These words are this stub's own wording; the game loads its tables from its translation
    /// files, which hold far more.
    /// </summary>
    private static readonly Dictionary<string, string> GameWords = new Dictionary<string, string>
    {
        { "inventory_full", "Inventory full" },
        { "inventory_pickup", "Pick up" },
        { "inventory_damage", "Damage" },
        { "inventory_chop", "Chop" },
        { "inventory_pickaxe", "Pickaxe" },
        { "inventory_pierce", "Pierce" },
        { "inventory_blunt", "Blunt" },
        { "inventory_fire", "Fire" },
        { "inventory_frost", "Frost" },
        { "inventory_poison", "Poison" },
        { "inventory_dmgmod", "Damage taken" },
        { "inventory_resistant", "Resistant" },
        { "inventory_weak", "Weak" },
        { "inventory_slightlyresistant", "Slightly resistant" },
        { "inventory_slightlyweak", "Slightly weak" },
        { "inventory_veryresistant", "Very resistant" },
        { "inventory_veryweak", "Very weak" },
        { "inventory_immune", "Immune" },
        { "item_value", "Value" },
        { "item_total", "total" },
        { "item_quality", "Quality" },
        { "item_weight", "Weight" },
        { "item_armor", "Armor" },
        { "item_falldamage", "Fall damage" },
        { "item_movement_modifier", "Movement speed" },
        { "item_parrybonus", "Parry bonus" },
        { "item_swimspeed_modifier", "Swim speed" },
        { "item_seteffect", "Effect" },
        { "item_food_health", "Health" },
        { "item_crafter", "Made by" },
        { "item_noteleport", "Cannot be teleported" },
        { "se_ttl", "Duration" },
        { "se_health_upfront", "Health at once" },
        { "se_stamina_upfront", "Stamina at once" },
        { "se_healthregen", "Health regeneration" },
        { "se_staminaregen", "Stamina regeneration" },
        { "se_eitrregen", "Eitr regeneration" },
        { "se_sneakmod", "Stealth" },
        { "se_noisemod", "Noise" },
        { "se_runstamina", "Running stamina use" },
        { "se_dodgestamina", "Dodge stamina use" },
        { "se_attackstamina", "Attack stamina use" },
        { "se_blockstamina", "Block stamina use" },
        { "se_jumpheight", "Jump height" },
        { "se_jumpstamina", "Jump stamina use" },
        { "se_swimstamina", "Swim stamina use" },
        { "se_stagger", "Stagger" },
        { "se_max_carryweight", "Carry weight" },
        { "msg_cantconsume", "You can't take this now" },
        { "msg_cantuseon", "You can't use that here" },
        { "msg_olditem", "This item is from an older world" },
        { "msg_skillup", "Skill improved" },
        { "msg_sold", "Sold" },
        { "msg_missingrequirement", "Missing requirement" },
        { "msg_notcultivated", "The ground is not cultivated" },
        { "enemy_fader", "Fader" },
        { "enemy_frozenking", "the Frozen King" },
        { "piece_plant_healthy", "Healthy" },
        { "piece_plant_notcultivated", "Not cultivated" },
        { "KEY_Use", "E" },
    };
}
