/*
 * Declares every setting of the mod as a static ConfigEntry field and fills them all in Bind,
 * which must run on the plugin's ConfigFile before any field is read, since each one is null until
 * then. Numbered section names such as "01 - General" group the settings in that order. The
 * ServerRule helpers attach an attributes object with IsAdminOnly set, while Language,
 * VerboseLogging and Eyelids get plain description strings and stay per player. Where an
 * AcceptableValueRange is given, BepInEx keeps the stored value inside that range.
 */
using BepInEx.Configuration;
using Ragnaroll.Content;

namespace Ragnaroll.Core
{
    /// <summary>
    /// Binds every setting of the mod. Those marked as server rules are
    /// admin-only; the others each player sets for themselves.
    /// </summary>
    internal static class ModConfig
    {
        /// <summary>
        /// Bound with a plain string rather than ServerRule, so each player picks their own
        /// language.
        /// </summary>
        internal static ConfigEntry<ModLanguage> Language;
        internal static ConfigEntry<bool> VerboseLogging;

        /// <summary>
        /// Trade rules: whether the trader stocks seeds, which boss defeats gate each strain, and
        /// the base price the strains scale.
        /// </summary>
        internal static ConfigEntry<bool> SeedsSoldByTrader;
        internal static ConfigEntry<bool> StrainsUnlockedByBosses;
        internal static ConfigEntry<bool> OnlyBossesDefeatedWithMod;
        /// <summary>
        /// Range 1 to 5000 keeps a pack from ever being free. Each strain applies its own
        /// multiplier to this value.
        /// </summary>
        internal static ConfigEntry<int> SeedBasePrice;

        /// <summary>
        /// Farming rules. This one scales every strain's growth time, from 0.01 to 10; the 0.01
        /// floor rules out a zero growth time.
        /// </summary>
        internal static ConfigEntry<float> GrowTimeMultiplier;
        /// <summary>
        /// Both influences run from 0 (no effect) to 1 (full effect). A tending value of 1 means
        /// full care brings the harvest forward by 40%.
        /// </summary>
        internal static ConfigEntry<float> QualityYieldInfluence;
        internal static ConfigEntry<float> CareTimeInfluence;
        internal static ConfigEntry<bool> RainWatersCrops;
        /// <summary>
        /// Radius in metres, from 0 to 10. At 0 no neighbour is close enough to pollinate, so
        /// crossbreeding stops.
        /// </summary>
        internal static ConfigEntry<float> PollinationRadius;

        /// <summary>
        /// Effect rules: a server-side duration scale for every strain, and the per-player eyelid
        /// overlay.
        /// </summary>
        internal static ConfigEntry<float> EffectDurationMultiplier;
        internal static ConfigEntry<bool> Eyelids;

        /// <summary>
        /// Tolerance rules: saturation capacity at skill 0 and 100, wear-off speed at 100, and the
        /// experience multiplier. Each range has a floor above zero, except the gain rate, where 0
        /// freezes the skill.
        /// </summary>
        internal static ConfigEntry<float> ToleranceFloorMinutes;
        internal static ConfigEntry<float> ToleranceCeilingMinutes;
        internal static ConfigEntry<float> ToleranceCeilingWearOff;
        internal static ConfigEntry<float> ToleranceGainRate;

        /// <summary>
        /// A new attributes object is built on every call, so no two settings share one instance.
        /// </summary>
        private static ConfigurationManagerAttributes ServerRule()
        {
            return new ConfigurationManagerAttributes { IsAdminOnly = true };
        }

        /// <summary>
        /// Wraps a description and an optional range into a ConfigDescription marked admin-only.
        /// With no range, any value is accepted.
        /// </summary>
        private static ConfigDescription ServerRule(string description, AcceptableValueBase range = null)
        {
            return new ConfigDescription(description, range, ServerRule());
        }

        /// <summary>
        /// Binds every entry in turn. The trade and farming settings are bound in a different order
        /// from the field declarations, but this has no effect on lookup.
        /// </summary>
        internal static void Bind(ConfigFile config)
        {
            //  General

            Language = config.Bind(
                "01 - General", "Language", ModLanguage.Auto,
                "Language of Ragnaroll's texts. Auto follows the game's language. Takes effect when the game restarts.");

            // Per player. It only changes what this client writes to its own BepInEx console.
            VerboseLogging = config.Bind(
                "01 - General", "Verbose logging", false,
                "Writes the details of Ragnaroll's operations to the BepInEx console.");

            //  Trade

            SeedsSoldByTrader = config.Bind(
                "02 - Trade", "Seeds sold by Haldor", true,
                ServerRule("Adds the seeds to the trader's stock. Disable to obtain them another way."));

            // Gates each landrace on a boss defeat and two cross results on later bosses. Turning
            // it off lifts both locks and makes the next setting irrelevant.
            StrainsUnlockedByBosses = config.Bind(
                "02 - Trade", "Strains unlocked by bosses", true,
                ServerRule("Haldor only sells a landrace once the boss that unlocks it is defeated: "
                    + "Yggdrahaze after Eikthyr, Draugr Kush after The Elder, Skadi Lights after Bonemass, "
                    + "Lox Ryder after Moder, Galdr Dream after Yagluth, Meadtonic after The Queen. "
                    + "Likewise, Loki Haze only comes out of a cross after Fader, and Thor OG after the Frozen King. "
                    + "Disable to sell everything from the start and lift both locks."));

            // Narrows which defeats count. Admins can unlock a boss by hand by setting the key
            // prefixed with ragnaroll_.
            OnlyBossesDefeatedWithMod = config.Bind(
                "02 - Trade", "Only bosses defeated with the mod", true,
                ServerRule("A boss only unlocks its strain if it was defeated with Ragnaroll installed, from version 1.1.0 on. "
                    + "On a world where bosses were defeated before the mod, players must defeat them again. "
                    + "The game's own progression is unaffected. No effect when \"Strains unlocked by bosses\" is disabled. "
                    + "An admin can unlock a boss by hand with the console command setkey ragnaroll_ followed by the game's key, "
                    + "for example setkey ragnaroll_defeated_gdking. Disable to count every defeated boss."));

            // Base price in coins. Each strain applies its own multiplier to it.
            SeedBasePrice = config.Bind(
                "02 - Trade", "Base seed pack price", 120,
                ServerRule("Price in coins. Each strain then applies its own multiplier.", new AcceptableValueRange<int>(1, 5000)));

            //  Farming

            QualityYieldInfluence = config.Bind(
                "03 - Farming", "Quality influence on yield", 1f,
                ServerRule("0 = the yield is always minimal, 1 = a perfect crop gives the maximum yield.",
                    new AcceptableValueRange<float>(0f, 1f)));

            // A higher value also makes crops thirsty more often, so that every watering still
            // fits before the harvest.
            CareTimeInfluence = config.Bind(
                "03 - Farming", "Time saved by tending", 1f,
                ServerRule("0 = watering and pruning save no time, 1 = full tending brings the harvest forward by 40%. "
                    + "Crops also get thirsty more often as this rises, so that every watering fits before harvest.",
                    new AcceptableValueRange<float>(0f, 1f)));

            // When on, rain waters a thirsty sprout as if a player had done it by hand.
            RainWatersCrops = config.Bind(
                "03 - Farming", "Rain waters crops", true,
                ServerRule("In the rain, a thirsty sprout is watered as if by hand. Disable to leave all the watering to the players."));

            // Default of 2 metres. Only a neighbour of another strain counts.
            PollinationRadius = config.Bind(
                "03 - Farming", "Pollination radius", 2f,
                ServerRule("Distance, in metres, at which a ripening plant is pollinated by its nearest neighbour of another strain. "
                    + "0 disables crossbreeding.", new AcceptableValueRange<float>(0f, 10f)));

            // Bound last in the farming section although declared first.
            GrowTimeMultiplier = config.Bind(
                "03 - Farming", "Growth time multiplier", 1f,
                ServerRule("Below 1, crops grow faster. Applies to every strain. 0.01 brings growth down to a few "
                    + "dozen seconds, handy for testing.", new AcceptableValueRange<float>(0.01f, 10f)));

            //  Effects

            EffectDurationMultiplier = config.Bind(
                "04 - Effects", "Effect duration multiplier", 1f,
                ServerRule("Below 1, joint effects last less. Applies to every strain. "
                    + "0.05 makes them expire in a few seconds, handy for testing.",
                    new AcceptableValueRange<float>(0.01f, 10f)));

            //  Eyelids shadow whatever the client renders and touch no network state, so the server's
            //  value would mean nothing on a client. The player sets it for themselves.

            Eyelids = config.Bind(
                "04 - Effects", "Eyelid overlay", true,
                "Black bands that close in from the top and bottom of the screen as you smoke, "
                    + "and shut on the joint that makes you vomit. Disable to keep a clear view, in combat for instance: "
                    + "nothing will then warn you that the next joint is one too many. "
                    + "Each player sets it for themselves, even on a server.");

            //  Tolerance

            ToleranceFloorMinutes = config.Bind(
                "05 - Tolerance", "Tolerance at level 0", 1f,
                ServerRule("Minutes of saturation a character with no tolerance can carry before the next joint makes them vomit. "
                    + "Every joint adds two minutes, whatever its strain and quality; a CBD adds nothing. "
                    + "Saturation wears off at one minute per minute at level 0, faster as the skill rises, and a night's sleep clears it.",
                    new AcceptableValueRange<float>(0.1f, 240f)));

            // Between level 0 and 100, tolerance rises with the square of the level. At 100,
            // joints stop adding to saturation at all.
            ToleranceCeilingMinutes = config.Bind(
                "05 - Tolerance", "Tolerance at level 100", 30f,
                ServerRule("Minutes of saturation carried at the top of the skill. "
                    + "In between, tolerance rises with the square of the level, so it mostly grows near the top. "
                    + "Once the skill reaches 100, joints no longer add to saturation at all.",
                    new AcceptableValueRange<float>(1f, 480f)));

            // Level 0 always wears off one minute per minute. This sets the rate at level 100,
            // with a range of 1 to 50.
            ToleranceCeilingWearOff = config.Bind(
                "05 - Tolerance", "Saturation wear-off speed at level 100", 10f,
                ServerRule("Minutes of saturation that wear off per minute at skill level 100, against one at level 0. "
                    + "In between, the speed rises with the square of the level, so it mostly shows near the top.",
                    new AcceptableValueRange<float>(1f, 50f)));

            // Scales the experience each smoked joint grants. A value of 0 stops the skill from
            // rising.
            ToleranceGainRate = config.Bind(
                "05 - Tolerance", "Tolerance progression speed", 1f,
                ServerRule("Multiplies the experience each smoked joint gives. 0 freezes the skill.", new AcceptableValueRange<float>(0f, 10f)));
        }
    }
}
