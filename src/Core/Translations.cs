/*
 * Builds the mod's English and French text tables and registers them with Jotunn under the
 * "English" and "French" language names. A config setting decides whether each language gets its
 * own table or both get the same one. English() and French() each fill a dictionary of fixed keys,
 * then hand their own text templates to AddStrainTokens, which adds name and description entries
 * for every strain in StrainRegistry. Some of those entries are built from family descriptions
 * that must already be in the table. Register fills the tables that Get reads later, and the two
 * Count overloads use Get to pick a none, singular or plural text for a number.
 */
using System.Collections.Generic;
using Jotunn.Managers;
using Ragnaroll.Content;

namespace Ragnaroll.Core
{
    /// <summary>
    /// Holds no state of its own: every table is rebuilt from scratch each time Register runs, and
    /// Get and Count only read through the game's Localization.
    /// </summary>
    internal static class Translations
    {
        /// <summary>
        /// Reads the language setting once per call and gives each of the two language slots a
        /// dictionary built fresh for it. In the forced-language cases the same builder runs twice,
        /// so the two slots never share one dictionary instance.
        /// </summary>
        internal static void Register()
        {
            // Jotunn's localization container; both tables below are added to it.
            var localization = LocalizationManager.Instance.GetLocalization();

            // Three outcomes: Francais shows French text whatever language the game runs in,
            // English shows English text, and any other value gives each game language its own
            // text.
            switch (ModConfig.Language.Value)
            {
                // Both slots get the French table, so a player whose game is set to English still
                // sees the mod's texts in French.
                case ModLanguage.Francais:
                    {
                        // AddTranslation takes the language name by ref, and C# cannot pass a
                        // string literal by ref, so the name goes into a local first. The braces
                        // give each case its own scope, which lets every case reuse the names en
                        // and fr.
                        var en = "English";
                        // The English slot receives French text here, which is the point of this
                        // case.
                        localization.AddTranslation(ref en, French());
                        // Second slot of the forced-French case; the local is needed for the same
                        // ref reason.
                        var fr = "French";
                        // French() runs again rather than reusing the first result, so each slot
                        // owns a separate dictionary.
                        localization.AddTranslation(ref fr, French());
                        break;
                    }
                // Mirror of the case above: both slots get English text, so a game set to French
                // still shows English for this mod.
                case ModLanguage.English:
                    {
                        // Same ref-local pattern as in the French case.
                        var en = "English";
                        // English text for the English slot.
                        localization.AddTranslation(ref en, English());
                        // The French slot also receives English text in this case.
                        var fr = "French";
                        // French() is never called on this path.
                        localization.AddTranslation(ref fr, English());
                        break;
                    }

                // Any value other than the two explicit languages lands here, and each slot gets
                // the table written for it.
                default:
                    {
                        // The English slot gets the English table.
                        var en = "English";
                        // English() builds its dictionary here, once for this slot only.
                        localization.AddTranslation(ref en, English());
                        // The French slot gets the French table.
                        var fr = "French";
                        // French() builds its dictionary here, once for this slot only.
                        localization.AddTranslation(ref fr, French());
                        break;
                    }
            }
        }

        /// <summary>
        /// Returns a new dictionary on every call: the fixed English entries first, then the
        /// per-strain entries from AddStrainTokens. Callers fill the placeholders with
        /// string.Format, so they must pass at least as many arguments as a text's highest index
        /// needs. For example, ragnaroll_harvest_result needs four arguments and
        /// ragnaroll_collection_count needs three. Plural-aware texts come in _none, _one and plain
        /// groups so that Count can choose among them.
        /// </summary>
        private static Dictionary<string, string> English()
        {
            // The collection initializer calls Add, so a key listed twice here throws
            // ArgumentException while the table is built. The indexer writes in AddStrainTokens
            // overwrite silently instead. The ragnaroll_pipe_buds text puts the count at {2}, so
            // it needs three format arguments and cannot go through Count, which passes only one.
            // The ragnaroll_family_*_desc entries must stay in this table because AddStrainTokens
            // reads them when it builds each strain description.
            var tokens = new Dictionary<string, string>
            {
                { "ragnaroll_hover_water", "Water" },
                { "ragnaroll_hover_prune", "Prune" },
                { "ragnaroll_hover_stage_sprout", "Young sprout" },
                { "ragnaroll_hover_stage_growing", "Growing well" },
                { "ragnaroll_hover_stage_ripening", "Almost ripe" },
                { "ragnaroll_hover_care_thirsty", "thirsty" },
                { "ragnaroll_hover_care_prune", "ready to prune" },
                { "ragnaroll_hover_care_none", "well tended" },
                { "ragnaroll_care_watered", "{0} watered" },
                { "ragnaroll_care_pruned", "{0} pruned" },
                { "ragnaroll_tier_poor", "poor" },
                { "ragnaroll_tier_common", "common" },
                { "ragnaroll_tier_superior", "superior" },
                { "ragnaroll_tier_legendary", "legendary" },
                { "ragnaroll_sheet_close", "Close" },
                { "ragnaroll_sheet_dosage", "Mix for the next plantings" },
                { "ragnaroll_sheet_journal", "Nutrition log" },
                { "ragnaroll_sheet_journal_line", "{0}  (quality +{1}%)" },
                { "ragnaroll_sheet_journal_empty", "Nothing grown yet." },
                { "ragnaroll_sheet_growtime", "Grow time: {0}" },
                { "ragnaroll_sheet_minutes", "{0} min" },
                { "ragnaroll_sheet_value", "Bud value: {0}" },
                { "ragnaroll_sheet_value_range", "{0} to {1} coins depending on quality" },
                { "ragnaroll_sheet_yield", "Harvested so far: {0}" },
                { "ragnaroll_sheet_yield_range", "{0} to {1} buds" },
                { "ragnaroll_sheet_best", "Best mix so far: {0}" },
                { "ragnaroll_sheet_tab_infos", "Info" },
                { "ragnaroll_sheet_tab_nutrition", "Nutrition" },
                { "ragnaroll_sheet_tab_crosses", "Crosses" },
                { "ragnaroll_sheet_effect", "Effect: {0}" },
                { "ragnaroll_sheet_unknown", "Unknown" },
                { "ragnaroll_sheet_duration_fixed", "whatever the quality" },
                { "ragnaroll_to", "to" },
                { "ragnaroll_over", "over" },
                { "ragnaroll_sheet_collection", "Collection" },
                { "ragnaroll_sheet_view_strain", "Strain" },
                { "ragnaroll_sheet_crosses", "Crossing log" },
                { "ragnaroll_sheet_cross_line", "with {0}: {1}" },
                { "ragnaroll_sheet_cross_none", "nothing" },
                { "ragnaroll_sheet_crosses_empty", "No cross tried yet." },
                { "ragnaroll_collection_title", "Collection" },
                { "ragnaroll_collection_count", "{0} out of {1}, {2}" },
                { "ragnaroll_collection_seen_none", "no strain discovered" },
                { "ragnaroll_collection_seen_one", "1 strain discovered" },
                { "ragnaroll_collection_seen", "{0} strains discovered" },
                { "ragnaroll_collection_grown_none", "none grown" },
                { "ragnaroll_collection_grown_one", "1 grown" },
                { "ragnaroll_collection_grown", "{0} grown" },
                { "ragnaroll_hover_pollinated", "Pollinated by" },
                { "ragnaroll_harvest_result", "{0}, {1} quality: {2}, {3}" },
                { "ragnaroll_harvest_batch", "{0} plants harvested: {1}, {2}" },
                { "ragnaroll_harvest_buds_one", "1 bud" },
                { "ragnaroll_harvest_buds", "{0} buds" },
                { "ragnaroll_harvest_seeds_none", "no seed" },
                { "ragnaroll_harvest_seeds_one", "1 seed" },
                { "ragnaroll_harvest_seeds", "{0} seeds" },
                { "ragnaroll_harvest_cross", "Crossed with {0}: {1}" },
                { "ragnaroll_harvest_cross_none", "Crossed with {0}: nothing came of it" },
                { "ragnaroll_harvest_cross_locked", "Crossed with {0}: this pair awaits the fall of {1}" },
                { "ragnaroll_cross_discovered", "A cross of {0} and {1}" },
                { "ragnaroll_command_seeds_help", "[count] Gives count seeds (5 by default) of every strain" },
                { "ragnaroll_command_seeds_done", "Added: {0} of each of the {1} strains." },
                { "ragnaroll_command_seeds_invalid", "Expected a number of seeds above 0, not \"{0}\"." },
                { "ragnaroll_command_clearsaturation_help", "Empties your saturation, as a night's sleep does (admins only)" },
                { "ragnaroll_command_clearsaturation_done", "Saturation emptied." },
                { "ragnaroll_command_admin_only", "Only the host or a server admin can use this command." },
                { "ragnaroll_effect_midgardskunk", "Midgard Grip" },
                { "ragnaroll_effect_nottmist", "Mist Step" },
                { "ragnaroll_effect_yggdrahaze", "Yggdrasil Sap" },
                { "ragnaroll_effect_draugrkush", "Draugr Flesh" },
                { "ragnaroll_effect_skadilights", "Skadi's Breath" },
                { "ragnaroll_effect_loxryder", "Lox Cleaver" },
                { "ragnaroll_effect_galdrdream", "Galdr Chant" },
                { "ragnaroll_effect_meadtonic", "Eir's Balm" },
                { "ragnaroll_effect_fenrisdawg", "Wolf's Stride" },
                { "ragnaroll_effect_mimirhaze", "Mimir's Wisdom" },
                { "ragnaroll_effect_trollglue", "Troll's Spine" },
                { "ragnaroll_effect_bifrostexpress", "Rainbow Bridge" },
                { "ragnaroll_effect_heimdallog", "Heimdall's Watch" },
                { "ragnaroll_effect_granddaddypyre", "Tamed Ember" },
                { "ragnaroll_effect_valhallacake", "Valhalla Feast" },
                { "ragnaroll_effect_valkyrie99", "Valkyrie's Dance" },
                { "ragnaroll_effect_brokkrryder", "Brokkr's Bellows" },
                { "ragnaroll_effect_njordryder", "Njord's Swell" },
                { "ragnaroll_effect_kvasirwine", "Mead of Poetry" },
                { "ragnaroll_effect_idunnsgift", "Idunn's Apples" },
                { "ragnaroll_effect_lokihaze", "Twilight of the Gods" },
                { "ragnaroll_effect_thorog", "Thor's Guard" },
                { "ragnaroll_effect_freyjaryder", "Falcon Cloak" },
                { "ragnaroll_effect_odincure", "Odin's Charm" },
                { "ragnaroll_stat_experience", "Experience" },
                { "ragnaroll_stat_heal_over_time", "Healing over time" },
                { "ragnaroll_strain_midgardskunk_lore", "The farmstead plant of Midgard, squat and honest, smelling strong to the end of the field. Smoked before a brawl: it weighs down the arm as much as the stride." },
                { "ragnaroll_strain_nottmist_lore", "Picked at dusk, as Nott draws her veil over the meadows. You melt into the mist without a sound, but wounds heal poorly there." },
                { "ragnaroll_strain_yggdrahaze_lore", "A lanky haze said to grow from a root of the World Tree. Its sap keeps the breath long on the great roads, and leaves the skin softer." },
                { "ragnaroll_strain_draugrkush_lore", "A bog kush, sickly green, growing where draugrs sleep badly. It deafens the belly to the Swamp's venoms; the bones, though, fear clubs a little more." },
                { "ragnaroll_strain_skadilights_lore", "Frosted like an aurora over the peaks of Skadi, huntress of the snows. The cold no longer bites; it is the climb that steals your breath." },
                { "ragnaroll_strain_loxryder_lore", "A small ruderalis of the Plains, grazed by lox and always growing back before them. It gives the woodcutter's arm; the warrior's staggers at the first blow." },
                { "ragnaroll_strain_galdrdream_lore", "Veiled in lavender like the mist of the lands where galdr is sung. It feeds the eitr of those who can drink it, and weighs on the dodge of those who would rather run." },
                { "ragnaroll_strain_meadtonic_lore", "The gentle herb Eir's healers keep by the fire. No high, no dizziness: one puff, and the wound closes." },
                { "ragnaroll_strain_fenrisdawg_lore", "Born of a farm plant and a night plant, with the sharp smell of the wolf. You run with the pack and shoot true; you also bleed longer." },
                { "ragnaroll_strain_mimirhaze_lore", "Mimir is now only a head, but it knows everything. His haze makes you learn fast and walk slowly: you come out wiser, and late." },
                { "ragnaroll_strain_trollglue_lore", "Resin so thick it sticks to the fingers, and a troll's back for whoever smokes it. You come home from an expedition loaded like a mule, and the whole forest hears you coming." },
                { "ragnaroll_strain_bifrostexpress_lore", "Magenta and cyan, the colours of the bridge to Asgard. It carries you across the map in one go and lets you fall without breaking; best not to fight on the way." },
                { "ragnaroll_strain_heimdallog_lore", "Dense and dark, with pistils golden as the teeth of Bifrost's watchman. It holds the guard and times the parry; you no longer run, you wait." },
                { "ragnaroll_strain_granddaddypyre_lore", "Purple and ember, it bears the name of a funeral pyre. You cross the Ashlands without burning; the frost, though, finds its way back to the bones." },
                { "ragnaroll_strain_valhallacake_lore", "Frosted with trichomes like a wedding cake, served at the feast of fallen warriors. The day's wounds close on their own; blows land a little softer." },
                { "ragnaroll_strain_valkyrie99_lore", "Silvered like mail, light as the one who chooses the slain. You strike and dodge without running short of breath; the shield weighs heavier." },
                { "ragnaroll_strain_brokkrryder_lore", "The ruderalis of the mines, dull as ore, for those who dig and haul. Brokkr worked the bellows without rest; he could be heard from afar, and so can you." },
                { "ragnaroll_strain_njordryder_lore", "Sea green, with pistils of foam: a ruderalis for those who live on Njord's sea. You swim like a seal; on dry land, you drag your feet a little." },
                { "ragnaroll_strain_kvasirwine_lore", "Pale cherry red, sweet as the mead of poetry brewed from Kvasir's blood. It does not close the wound at once: it tends it for a long while." },
                { "ragnaroll_strain_idunnsgift_lore", "Apple green, like the fruit Idunn keeps so the gods never grow old. Breath and blood come back faster, at no cost." },
                { "ragnaroll_strain_lokihaze_lore", "Green-gold with ember pistils, it has the temper of the god who leads the giants to Ragnarok. All for the attack, nothing to hold on: you burn, and life no longer comes back." },
                { "ragnaroll_strain_thorog_lore", "Midnight blue, with pistils red as the giant-slayer's beard. Fire, frost and venom slide off the armour; you advance like a rock, slowly." },
                { "ragnaroll_strain_freyjaryder_lore", "Green-gold and downy, like Freyja's falcon cloak. You leap high and land unharmed; light as a feather, and as fragile." },
                { "ragnaroll_strain_odincure_lore", "Pale and pearly, for the charm by which Odin set a lame foal back on its feet. One puff closes the wound, and the blood keeps coming back long after." },
                { "ragnaroll_skill_tolerance", "Tolerance" },
                { "ragnaroll_skill_tolerance_desc", "Reduces the ill effects of overindulging. Watch your eyelids." },
                { "ragnaroll_rollingpapers", "Rolling papers" },
                { "ragnaroll_rollingpapers_desc", "Thin paper, made from wood and resin. Drag and drop a bud onto a paper to roll a joint." },
                { "ragnaroll_roll_one", "1 joint rolled" },
                { "ragnaroll_roll", "{0} joints rolled" },
                { "ragnaroll_pipe", "Churchwarden" },
                { "ragnaroll_pipe_desc", "Long pipe of fine wood, with a bronze bowl. Haldor claims his is longer. Drag and drop buds onto the pipe to fill it." },
                { "ragnaroll_pipe_contents", "Contents" },
                { "ragnaroll_pipe_contents_empty", "empty" },
                { "ragnaroll_pipe_help", "Shift+click: empty" },
                { "ragnaroll_pipe_buds_one", "1 {0} bud, {1} quality" },
                { "ragnaroll_pipe_buds", "{2} {0} buds, {1} quality" },
                { "ragnaroll_pipe_loaded_one", "1 bud put in the pipe" },
                { "ragnaroll_pipe_loaded", "{0} buds put in the pipe" },
                { "ragnaroll_pipe_unloaded_one", "1 bud taken out of the pipe" },
                { "ragnaroll_pipe_unloaded", "{0} buds taken out of the pipe" },
                { "ragnaroll_pipe_holds", "The pipe already holds {0}" },
                { "ragnaroll_pipe_full", "The pipe is full: {0}" },
                { "ragnaroll_pipe_nothing", "The pipe is empty" },
                { "ragnaroll_family_indica_desc", "Indica, a body effect." },
                { "ragnaroll_family_sativa_desc", "Sativa, a head effect." },
                { "ragnaroll_family_ruderalis_desc", "Ruderalis, a small hardy plant." },
                { "ragnaroll_family_cbd_desc", "CBD, a soothing effect." }
            };

            // Adds the eight entries per strain after the fixed ones, because strain descriptions
            // are built from the family entries above. Each name template has one {0} for the
            // strain's display name. For a strain shown as "Kush", for example, these give "Kush
            // seeds", "Kush bud" and "Kush joint".
            AddStrainTokens(tokens,
                "Every strain hides its own fertilizer sweet spot. Find it across harvests.",
                "{0} seeds", "Plant with the cultivator on tilled ground. Right-click: strain sheet.",
                "{0} bud", "Dried flower, to be rolled in rolling papers before it is smoked: its effect depends on the strain, its duration on the quality. Haldor buys it, and pays more for a well grown one.",
                "{0} joint", "A rolled bud, to be smoked: its effect depends on the strain, its duration on the quality.");
            // At this point the dictionary holds the fixed entries plus every strain's eight
            // entries; Register adds it to a language slot.
            return tokens;
        }

        /// <summary>
        /// Same shape as English(), with French text and the same keys, so either language slot
        /// finds every key. A new key belongs in both tables.
        /// </summary>
        private static Dictionary<string, string> French()
        {
            // The same rule applies here: a duplicate key in this initializer throws when the
            // table is built. The French plural and placeholder layout matches the English one, so
            // callers can pass the same arguments whichever table is active.
            var tokens = new Dictionary<string, string>
            {
                { "ragnaroll_hover_water", "Arroser" },
                { "ragnaroll_hover_prune", "Tailler" },
                { "ragnaroll_hover_stage_sprout", "Jeune pousse" },
                { "ragnaroll_hover_stage_growing", "En pleine croissance" },
                { "ragnaroll_hover_stage_ripening", "Bientôt mûre" },
                { "ragnaroll_hover_care_thirsty", "a soif" },
                { "ragnaroll_hover_care_prune", "à tailler" },
                { "ragnaroll_hover_care_none", "bien entretenue" },
                { "ragnaroll_care_watered", "{0} arrosée" },
                { "ragnaroll_care_pruned", "{0} taillée" },
                { "ragnaroll_tier_poor", "médiocre" },
                { "ragnaroll_tier_common", "normale" },
                { "ragnaroll_tier_superior", "supérieure" },
                { "ragnaroll_tier_legendary", "légendaire" },
                { "ragnaroll_sheet_close", "Fermer" },
                { "ragnaroll_sheet_dosage", "Dosage des prochaines plantations" },
                { "ragnaroll_sheet_journal", "Journal de nutrition" },
                { "ragnaroll_sheet_journal_line", "{0}  (qualité +{1}%)" },
                { "ragnaroll_sheet_journal_empty", "Aucune culture à ce jour." },
                { "ragnaroll_sheet_growtime", "Temps de pousse : {0}" },
                { "ragnaroll_sheet_minutes", "{0} min" },
                { "ragnaroll_sheet_value", "Valeur d'une tête : {0}" },
                { "ragnaroll_sheet_value_range", "{0} à {1} pièces selon la qualité" },
                { "ragnaroll_sheet_yield", "Récolté jusqu'ici : {0}" },
                { "ragnaroll_sheet_yield_range", "{0} à {1} têtes" },
                { "ragnaroll_sheet_best", "Meilleur dosage à ce jour : {0}" },
                { "ragnaroll_sheet_tab_infos", "Infos" },
                { "ragnaroll_sheet_tab_nutrition", "Nutrition" },
                { "ragnaroll_sheet_tab_crosses", "Croisements" },
                { "ragnaroll_sheet_effect", "Effet : {0}" },
                { "ragnaroll_sheet_unknown", "Inconnu" },
                { "ragnaroll_sheet_duration_fixed", "quelle que soit la qualité" },
                { "ragnaroll_to", "à" },
                { "ragnaroll_over", "en" },
                { "ragnaroll_sheet_collection", "Collection" },
                { "ragnaroll_sheet_view_strain", "Variété" },
                { "ragnaroll_sheet_crosses", "Carnet de croisement" },
                { "ragnaroll_sheet_cross_line", "avec {0} : {1}" },
                { "ragnaroll_sheet_cross_none", "sans résultat" },
                { "ragnaroll_sheet_crosses_empty", "Aucun croisement tenté." },
                { "ragnaroll_collection_title", "Collection" },
                { "ragnaroll_collection_count", "{0} sur {1}, {2}" },
                { "ragnaroll_collection_seen_none", "aucune variété découverte" },
                { "ragnaroll_collection_seen_one", "1 variété découverte" },
                { "ragnaroll_collection_seen", "{0} variétés découvertes" },
                { "ragnaroll_collection_grown_none", "aucune cultivée" },
                { "ragnaroll_collection_grown_one", "1 cultivée" },
                { "ragnaroll_collection_grown", "{0} cultivées" },
                { "ragnaroll_hover_pollinated", "Pollinisée par" },
                { "ragnaroll_harvest_result", "{0}, qualité {1} : {2}, {3}" },
                { "ragnaroll_harvest_batch", "{0} plantes récoltées : {1}, {2}" },
                { "ragnaroll_harvest_buds_one", "1 tête" },
                { "ragnaroll_harvest_buds", "{0} têtes" },
                { "ragnaroll_harvest_seeds_none", "aucune graine" },
                { "ragnaroll_harvest_seeds_one", "1 graine" },
                { "ragnaroll_harvest_seeds", "{0} graines" },
                { "ragnaroll_harvest_cross", "Croisée avec {0} : {1}" },
                { "ragnaroll_harvest_cross_none", "Croisée avec {0} : sans résultat" },
                { "ragnaroll_harvest_cross_locked", "Croisée avec {0} : cette paire attend la chute de {1}" },
                { "ragnaroll_cross_discovered", "Croisement de {0} et {1}" },
                { "ragnaroll_command_seeds_help", "[nombre] Donne ce nombre de graines (5 par défaut) de chaque variété" },
                { "ragnaroll_command_seeds_done", "Ajouté : {0} de chacune des {1} variétés." },
                { "ragnaroll_command_seeds_invalid", "Un nombre de graines supérieur à 0 est attendu, pas « {0} »." },
                { "ragnaroll_command_clearsaturation_help", "Vide ta saturation, comme une nuit de sommeil (admins seulement)" },
                { "ragnaroll_command_clearsaturation_done", "Saturation vidée." },
                { "ragnaroll_command_admin_only", "Seul l'hôte ou un admin du serveur peut utiliser cette commande." },
                { "ragnaroll_effect_midgardskunk", "Poigne de Midgard" },
                { "ragnaroll_effect_nottmist", "Pas de brume" },
                { "ragnaroll_effect_yggdrahaze", "Sève d'Yggdrasil" },
                { "ragnaroll_effect_draugrkush", "Chair de draugr" },
                { "ragnaroll_effect_skadilights", "Souffle de Skadi" },
                { "ragnaroll_effect_loxryder", "Cognée du lox" },
                { "ragnaroll_effect_galdrdream", "Chant de galdr" },
                { "ragnaroll_effect_meadtonic", "Baume d'Eir" },
                { "ragnaroll_effect_fenrisdawg", "Foulée du loup" },
                { "ragnaroll_effect_mimirhaze", "Sagesse de Mimir" },
                { "ragnaroll_effect_trollglue", "Échine de troll" },
                { "ragnaroll_effect_bifrostexpress", "Pont arc-en-ciel" },
                { "ragnaroll_effect_heimdallog", "Veille de Heimdall" },
                { "ragnaroll_effect_granddaddypyre", "Braise apprivoisée" },
                { "ragnaroll_effect_valhallacake", "Festin du Valhalla" },
                { "ragnaroll_effect_valkyrie99", "Danse de la valkyrie" },
                { "ragnaroll_effect_brokkrryder", "Soufflet de Brokkr" },
                { "ragnaroll_effect_njordryder", "Houle de Njord" },
                { "ragnaroll_effect_kvasirwine", "Hydromel de la poésie" },
                { "ragnaroll_effect_idunnsgift", "Pommes d'Idunn" },
                { "ragnaroll_effect_lokihaze", "Crépuscule des dieux" },
                { "ragnaroll_effect_thorog", "Garde de Thor" },
                { "ragnaroll_effect_freyjaryder", "Cape de faucon" },
                { "ragnaroll_effect_odincure", "Charme d'Odin" },
                { "ragnaroll_stat_experience", "Expérience" },
                { "ragnaroll_stat_heal_over_time", "Soin dans la durée" },
                { "ragnaroll_strain_midgardskunk_lore", "La plante des fermes de Midgard, trapue et franche, qui sent fort jusqu'au bout du champ. On la fume avant d'aller cogner : elle alourdit le bras autant que le pas." },
                { "ragnaroll_strain_nottmist_lore", "Cueillie à la tombée du jour, quand Nott tire son voile sur les prés. On se fond dans la brume sans un bruit, mais les plaies y guérissent mal." },
                { "ragnaroll_strain_yggdrahaze_lore", "Une haze élancée qu'on dit poussée sur une racine de l'Arbre du monde. Sa sève garde le souffle long sur les grands chemins, et laisse la peau plus tendre." },
                { "ragnaroll_strain_draugrkush_lore", "Une kush des tourbières, d'un vert maladif, qui pousse là où les draugrs dorment mal. Elle rend le ventre sourd aux venins du Marais ; les os, eux, craignent davantage les massues." },
                { "ragnaroll_strain_skadilights_lore", "Givrée comme une aurore sur les cimes de Skadi, la chasseresse des neiges. Le froid ne mord plus ; c'est la montée qui coupe le souffle." },
                { "ragnaroll_strain_loxryder_lore", "Une petite rudérale des Plaines, broutée par les lox et toujours repoussée avant eux. Elle donne le bras du bûcheron ; celui du guerrier vacille au premier coup." },
                { "ragnaroll_strain_galdrdream_lore", "Voilée de lavande comme la brume des terres où l'on chante le galdr. Elle nourrit l'eitr de qui sait le boire, et rend l'esquive lourde à qui préfère courir." },
                { "ragnaroll_strain_meadtonic_lore", "L'herbe douce que les guérisseuses d'Eir gardent près du feu. Ni ivresse ni vertige : une bouffée, et la plaie se referme." },
                { "ragnaroll_strain_fenrisdawg_lore", "Née d'une plante de ferme et d'une plante de nuit, avec l'odeur âcre du loup. On court avec la meute et l'on tire juste ; on saigne aussi plus longtemps." },
                { "ragnaroll_strain_mimirhaze_lore", "Mimir n'est plus qu'une tête, mais elle sait tout. Sa haze fait apprendre vite et marcher lentement : on en sort plus sage, et en retard." },
                { "ragnaroll_strain_trollglue_lore", "Une résine si épaisse qu'elle colle aux doigts, et un dos de troll pour qui la fume. On rentre d'expédition chargé comme une mule, et toute la forêt vous entend venir." },
                { "ragnaroll_strain_bifrostexpress_lore", "Magenta et cyan, les couleurs du pont qui mène à Asgard. Elle fait traverser la carte d'une traite et tomber sans se rompre ; mieux vaut ne pas se battre en chemin." },
                { "ragnaroll_strain_heimdallog_lore", "Dense et sombre, aux pistils dorés comme les dents du guetteur de Bifrost. Elle tient la garde et pare au bon moment ; on ne court plus, on attend." },
                { "ragnaroll_strain_granddaddypyre_lore", "Pourpre et braise, elle porte le nom d'un bûcher funéraire. On traverse les Cendres sans brûler ; le givre, lui, retrouve le chemin des os." },
                { "ragnaroll_strain_valhallacake_lore", "Glacée de trichomes comme un gâteau de noces, servie au festin des guerriers tombés. Les blessures du jour se referment seules ; les coups portent un peu moins." },
                { "ragnaroll_strain_valkyrie99_lore", "Argentée comme une cotte de mailles, légère comme celle qui choisit les morts. On frappe et l'on esquive sans s'essouffler ; le bouclier, lui, pèse plus lourd." },
                { "ragnaroll_strain_brokkrryder_lore", "La rudérale des mines, ternie comme un minerai, pour qui pioche et porte. Brokkr battait le soufflet sans répit ; on l'entendait de loin, et vous aussi." },
                { "ragnaroll_strain_njordryder_lore", "Vert d'eau, pistils d'écume : une rudérale pour qui vit sur la mer de Njord. On nage comme un phoque ; sur la terre ferme, on traîne un peu les pieds." },
                { "ragnaroll_strain_kvasirwine_lore", "Rouge cerise pâle, douce comme l'hydromel de la poésie né du sang de Kvasir. Elle ne ferme pas la plaie d'un coup : elle la soigne longtemps." },
                { "ragnaroll_strain_idunnsgift_lore", "Vert pomme, comme les fruits qu'Idunn garde pour que les dieux ne vieillissent pas. Le souffle et le sang reviennent plus vite, sans rien coûter." },
                { "ragnaroll_strain_lokihaze_lore", "Vert-or aux pistils de braise, elle a l'humeur du dieu qui mène les géants au Ragnarok. Tout pour l'attaque, rien pour tenir : on brûle, et la vie ne revient plus." },
                { "ragnaroll_strain_thorog_lore", "Bleu nuit, pistils roux comme la barbe du tueur de géants. Le feu, le givre et le venin glissent sur l'armure ; on avance comme un roc, lentement." },
                { "ragnaroll_strain_freyjaryder_lore", "Vert-or et duveteuse, comme la cape de faucon de Freyja. On saute haut et l'on retombe sans mal ; léger comme une plume, et fragile comme elle." },
                { "ragnaroll_strain_odincure_lore", "Pâle et nacrée, pour le charme par lequel Odin remit sur pied un poulain boiteux. Une bouffée referme la plaie, et le sang revient longtemps après." },
                { "ragnaroll_skill_tolerance", "Tolérance" },
                { "ragnaroll_skill_tolerance_desc", "Réduit les effets négatifs des excès. Surveillez vos paupières." },
                { "ragnaroll_rollingpapers", "Feuilles à rouler" },
                { "ragnaroll_rollingpapers_desc", "Papier fin, fabriqué à partir de bois et de résine. Glissez-déposez une tête sur une feuille pour rouler un joint." },
                { "ragnaroll_roll_one", "1 joint roulé" },
                { "ragnaroll_roll", "{0} joints roulés" },
                { "ragnaroll_pipe", "Churchwarden" },
                { "ragnaroll_pipe_desc", "Longue pipe de bois fin, à fourneau de bronze. Haldor prétend que la sienne est plus longue. Glissez-déposez des têtes sur la pipe pour la remplir." },
                { "ragnaroll_pipe_contents", "Contenu" },
                { "ragnaroll_pipe_contents_empty", "vide" },
                { "ragnaroll_pipe_help", "Maj+clic : vider" },
                { "ragnaroll_pipe_buds_one", "1 tête de {0}, qualité {1}" },
                { "ragnaroll_pipe_buds", "{2} têtes de {0}, qualité {1}" },
                { "ragnaroll_pipe_loaded_one", "1 tête mise dans la pipe" },
                { "ragnaroll_pipe_loaded", "{0} têtes mises dans la pipe" },
                { "ragnaroll_pipe_unloaded_one", "1 tête retirée de la pipe" },
                { "ragnaroll_pipe_unloaded", "{0} têtes retirées de la pipe" },
                { "ragnaroll_pipe_holds", "La pipe contient déjà {0}" },
                { "ragnaroll_pipe_full", "La pipe est pleine : {0}" },
                { "ragnaroll_pipe_nothing", "La pipe est vide" },
                { "ragnaroll_family_indica_desc", "Indica, effet de corps." },
                { "ragnaroll_family_sativa_desc", "Sativa, effet de tête." },
                { "ragnaroll_family_ruderalis_desc", "Rudérale, petite plante rustique." },
                { "ragnaroll_family_cbd_desc", "CBD, effet apaisant." }
            };

            // The French templates put {0} after the noun ("Graines de {0}"), which is why names
            // are built from format strings rather than by joining words. For a strain shown as
            // "Kush", for example, these give "Graines de Kush", "Tête de Kush" and "Joint de
            // Kush".
            AddStrainTokens(tokens,
                "Chaque variété cache son propre dosage idéal. À trouver d'une récolte à l'autre.",
                "Graines de {0}", "À planter au cultivateur, sur terre labourée. Clic droit : fiche de la variété.",
                "Tête de {0}", "Fleur séchée, à rouler dans des feuilles avant de la fumer : son effet dépend de la variété, sa durée de la qualité. Haldor la rachète, et paie davantage une culture bien menée.",
                "Joint de {0}", "Une tête roulée, à fumer : son effet dépend de la variété, sa durée de la qualité.");
            // Returned with the fixed and per-strain French entries, ready for Register to add.
            return tokens;
        }

        /// <summary>
        /// Writes eight entries per strain into the given table: a name, a description, and a name
        /// and description each for the seed, the bud and the joint. It uses indexer assignment, so
        /// a token shared by two strains keeps the later strain's text, and a strain token that
        /// equals a fixed key replaces that fixed text. The table must already hold the family
        /// description for every strain's family, or the read on the description line throws
        /// KeyNotFoundException.
        /// </summary>
        private static void AddStrainTokens(Dictionary<string, string> tokens,
            string strainDescription,
            string seedName, string seedDescription,
            string budName, string budDescription,
            string jointName, string jointDescription)
        {
            // The loop order follows StrainRegistry.All, which only matters when two strains write
            // the same key.
            foreach (var strain in StrainRegistry.All)
            {
                // The strain name is the registry's DisplayName unchanged, so a strain has the
                // same name in both languages.
                tokens[Key(strain.NameToken)] = strain.DisplayName;
                // The family text is looked up in this same table, stripped of its "$" by Key, and
                // joined to the shared sentence by one space. For a strain whose family token is
                // ragnaroll_family_indica_desc, the English text reads "Indica, a body effect.
                // Every strain hides its own fertilizer sweet spot. Find it across harvests."
                tokens[Key(strain.DescriptionToken)] = tokens[Key(Families.DescriptionToken(strain.Family))] + " " + strainDescription;
                // DisplayName goes in as a format argument, not as part of the template, so braces
                // in a name are not parsed. A template with an index above {0} would throw
                // FormatException here.
                tokens[Key(strain.SeedNameToken)] = string.Format(seedName, strain.DisplayName);
                // Every strain's seed shares this one description; only the seed name differs from
                // strain to strain.
                tokens[Key(strain.SeedDescriptionToken)] = seedDescription;
                // Same pattern as the seed name, using the bud template.
                tokens[Key(strain.BudNameToken)] = string.Format(budName, strain.DisplayName);
                // Every strain's bud shares this one description.
                tokens[Key(strain.BudDescriptionToken)] = budDescription;
                // Same pattern as the seed name, using the joint template.
                tokens[Key(strain.JointNameToken)] = string.Format(jointName, strain.DisplayName);
                // Every strain's joint shares this one description.
                tokens[Key(strain.JointDescriptionToken)] = jointDescription;
            }
        }

        // Jotunn's dictionary keys are stored without their leading "$".
        private static string Key(string token) => token.TrimStart('$');

        // Looks a token up at the time of the call, so it follows the language in use then.
        internal static string Get(string token) => Localization.instance.Localize(token);

        /// <summary>
        /// Adds an explicit "none" form ahead of the singular and plural forms. Any value at or
        /// below zero gives the none text, 1 gives the singular text, and anything else formats the
        /// plural text with the number. With the harvest seed tokens, for example, 0 gives "no
        /// seed", 1 gives "1 seed" and 7 gives "7 seeds".
        /// </summary>
        internal static string Count(int value, string noneToken, string oneToken, string manyToken)
        {
            // Negative values are treated like zero, so they never reach the plural text as a
            // negative number.
            return value <= 0 ? Get(noneToken) : Count(value, oneToken, manyToken);
        }

        /// <summary>
        /// Has no separate none form, so 0 and negative values fall through to the plural text.
        /// With the roll tokens, for example, 1 gives "1 joint rolled" and 3 gives "3 joints
        /// rolled", but 0 gives "0 joints rolled". The plural text must use only {0}, since just
        /// one argument is passed.
        /// </summary>
        internal static string Count(int value, string oneToken, string manyToken)
        {
            // Both texts are looked up through Get at the time of the call, so the result follows
            // the language active then. Only the plural text goes through string.Format; the
            // singular text is returned as it stands.
            return value == 1 ? Get(oneToken) : string.Format(Get(manyToken), value);
        }
    }
}
