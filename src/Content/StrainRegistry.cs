using System.Collections.Generic;
using Ragnaroll.Cultivation;
using Ragnaroll.Core;

namespace Ragnaroll.Content
{
    /// <summary>
    /// <para>Table des variétés : 8 souches pures + 16 hybrides issus du croisement de deux parents.</para>
    /// <para>Construit depuis <see cref="Initialize"/> ; ensuite uniquement en lecture.</para>
    /// </summary>
    internal static class StrainRegistry
    {
        // ==================== etat – table des variétés ====================

        private static readonly List<Strain> StrainList = new List<Strain>();

        /// <summary>Toutes les variétés indexées par identifiant stable.</summary>
        private static readonly Dictionary<string, Strain> Strains = new Dictionary<string, Strain>();

        /// <summary>Combinaisons de deux variétés parentes, indexées par <see cref="PairKey"/>.</summary>
        private static readonly Dictionary<string, Strain> ByParents = new Dictionary<string, Strain>();

        /// <summary>Variétés indexées par clé de déblocage (insensible à la casse).</summary>
        private static readonly Dictionary<string, Strain> ByUnlockKey =
            new Dictionary<string, Strain>(System.StringComparer.OrdinalIgnoreCase);

        /// <summary>Préfabriqués placés au monde, indexés par hash du nom ZDO.</summary>
        private static readonly Dictionary<int, Strain> ByPrefabHash = new Dictionary<int, Strain>();

        /// <summary>Identifiants des graines, indexés par <c>m_name</c>.</summary>
        private static readonly Dictionary<string, Strain> BySeedName = new Dictionary<string, Strain>();

        /// <summary>Identifiants des têtes, indexés par <c>m_name</c>.</summary>
        private static readonly Dictionary<string, Strain> ByBudName = new Dictionary<string, Strain>();

        /// <summary>Identifiants des joints, indexés par <c>m_name</c>.</summary>
        private static readonly Dictionary<string, Strain> ByJointName = new Dictionary<string, Strain>();

        /// <summary>Hash des effets de statut cultivables.</summary>
        private static readonly List<int> EffectHashList = new List<int>();

        /// <summary>Hash des effets de statut qu'une nouvelle application remplace (tout sauf le CBD).</summary>
        private static readonly List<int> ReplaceableHashList = new List<int>();

        /// <summary>Toutes les variétés, pures puis hybrides.</summary>
        internal static IReadOnlyList<Strain> All { get { return StrainList; } }

        /// <summary>Hash des effets de statut remplaçables (tout sauf le CBD).</summary>
        internal static IReadOnlyList<int> ReplaceableEffectHashes { get { return ReplaceableHashList; } }

        /// <summary>Construit (ou reconstruit) la table depuis le catalogue.</summary>
        internal static void Initialize()
        {
            // Reconstruction complète : pas d'entrées obsolètes dans un objet si le rechargement est à chaud.
            StrainList.Clear();
            // Every index is cleared together. A stale entry left in any one of them would resolve
            // a strain that is no longer in All.
            Strains.Clear();
            ByParents.Clear();
            ByUnlockKey.Clear();
            ByPrefabHash.Clear();
            BySeedName.Clear();
            ByBudName.Clear();
            ByJointName.Clear();
            EffectHashList.Clear();
            ReplaceableHashList.Clear();

            // ---- les 8 souches pures ----
            Register(new Strain("MidgardSkunk", Family.Indica, new NpkRatio(6, 4, 5), 40f, 4, 1, 2, 1f, null, 3f,
                new[] { Lever.Damage(0.10f), Lever.Speed(-0.1f) }, "Midgard Skunk", null, null));
            // Registration order is the order All exposes. The first registration of a given id
            // wins.
            Register(new Strain("NottMist", Family.Sativa, new NpkRatio(3, 8, 6), 70f, 11, 1, 3, 2f, null, 4f,
                new[] { Lever.Stealth(0.30f), Lever.Noise(-0.30f), Lever.HealthRegen(-0.3f) }, "Nott Mist", null, null));
            Register(new Strain("Yggdrahaze", Family.Sativa, new NpkRatio(8, 4, 7), 75f, 12, 1, 3, 2.5f, "defeated_eikthyr", 5f,
                new[] { Lever.StaminaRegen(0.3f), Lever.RunStamina(-0.20f), Lever.Armor(-0.15f) }, null, null, null));
            Register(new Strain("DraugrKush", Family.Indica, new NpkRatio(2, 6, 8), 80f, 13, 1, 3, 3f, "defeated_gdking", 4f,
                new[] { Lever.Resistance(HitData.DamageType.Poison, HitData.DamageModifier.SlightlyResistant),
                Lever.Resistance(HitData.DamageType.Blunt, HitData.DamageModifier.SlightlyWeak) }, "Draugr Kush", null, null));
            Register(new Strain("SkadiLights", Family.Indica, new NpkRatio(8, 7, 1), 100f, 20, 1, 3, 4.5f, "defeated_bonemass", 5f,
                new[] { Lever.Resistance(HitData.DamageType.Frost, HitData.DamageModifier.SlightlyResistant), Lever.RunStamina(0.25f) }, "Skadi Lights", null, null));
            Register(new Strain("LoxRyder", Family.Ruderalis, new NpkRatio(2, 1, 2), 30f, 8, 1, 2, 3.5f, "defeated_dragon", 3f,
                new[] { Lever.Chop(0.30f), Lever.Stagger(0.25f) }, "Lox Ryder", null, null));
            Register(new Strain("GaldrDream", Family.Sativa, new NpkRatio(6, 10, 9), 120f, 33, 1, 4, 7f, "defeated_goblinking", 5f,
                new[] { Lever.EitrRegen(0.40f), Lever.DodgeStamina(0.25f) }, "Galdr Dream", null, null));
            Register(new Strain("Meadtonic", Family.Cbd, new NpkRatio(4, 10, 0), 90f, 23, 1, 3, 5f, "defeated_queen", 2f,
                new[] { Lever.InstantHeal(60f) }, null, null, null));

            // ---- les 16 hybrides ----
            //
            // Fenrisdawg : Midgard Skunk + Nott Mist, furtif et agile.
            Register(new Strain("Fenrisdawg", Family.Sativa, new NpkRatio(4, 7, 5), 60f, 10, 1, 2, 0f, null, 6f,
                new[] { Lever.Speed(0.15f), Lever.Stealth(0.20f), Lever.Pierce(0.15f),
                Lever.HealthRegen(-0.2f) },
                null, new[] { "MidgardSkunk", "NottMist" }, null));

            // MimirHaze : Nott Mist + Yggdrahaze.
            Register(new Strain("MimirHaze", Family.Sativa, new NpkRatio(6, 5, 8), 90f, 18, 1, 3, 0f, null, 8f,
                new[] { Lever.Experience(0.5f), Lever.Speed(-0.2f) },
                "Mimir Haze", new[] { "NottMist", "Yggdrahaze" }, null));

            // TrollGlue : Midgard Skunk + Draugr Kush.
            Register(new Strain("TrollGlue", Family.Indica, new NpkRatio(4, 4, 8), 90f, 17, 1, 3, 0f, null, 8f,
                new[] { Lever.CarryWeight(150f), Lever.Speed(-0.1f), Lever.Noise(0.50f) },
                "Troll Glue", new[] { "MidgardSkunk", "DraugrKush" }, null));

            // BifrostExpress : Yggdrahaze + Skadi Lights.
            Register(new Strain("BifrostExpress", Family.Sativa, new NpkRatio(9, 5, 3), 120f, 30, 1, 3, 0f, null, 10f,
                new[] { Lever.Speed(0.50f), Lever.FallDamage(-0.50f), Lever.Damage(-0.25f) },
                "Bifrost Express", new[] { "Yggdrahaze", "SkadiLights" }, null));

            // HeimdallOG : Draugr Kush + Skadi Lights.
            Register(new Strain("HeimdallOG", Family.Indica, new NpkRatio(5, 6, 3), 100f, 23, 1, 3, 0f, null, 8f,
                new[] { Lever.Armor(0.20f), Lever.Parry(0.50f), Lever.Speed(-0.1f) },
                "Heimdall OG", new[] { "DraugrKush", "SkadiLights" }, null));

            // GranddaddyPyre : Heimdall OG (Draugr + Skadi) + Meadtonic.
            Register(new Strain("GranddaddyPyre", Family.Indica, new NpkRatio(3, 9, 2), 130f, 33, 1, 3, 0f, null, 10f,
                new[] { Lever.Resistance(HitData.DamageType.Fire, HitData.DamageModifier.Resistant), Lever.Armor(0.10f),
                Lever.Resistance(HitData.DamageType.Frost, HitData.DamageModifier.SlightlyWeak) },
                "Granddaddy Pyre", new[] { "HeimdallOG", "Meadtonic" }, null));

            // ValhallaCake : Troll Glue (Midgard + Draugr) + Galdr Dream.
            Register(new Strain("ValhallaCake", Family.Indica, new NpkRatio(4, 8, 10), 110f, 27, 1, 3, 0f, null, 8f,
                new[] { Lever.HealthRegen(0.50f), Lever.Damage(-0.1f) },
                "Valhalla Cake", new[] { "TrollGlue", "GaldrDream" }, null));

            // Valkyrie99 : Galdr Dream + Yggdrahaze, économiseur d'endurance.
            Register(new Strain("Valkyrie99", Family.Sativa, new NpkRatio(8, 6, 9), 110f, 27, 1, 3, 0f, null, 8f,
                new[] { Lever.AttackStamina(-0.3f), Lever.DodgeStamina(-0.3f),
                Lever.BlockStamina(0.25f) },
                "Valkyrie 99", new[] { "GaldrDream", "Yggdrahaze" }, null));

            // BrokkrRyder : Lox Ryder + Skadi Lights.
            Register(new Strain("BrokkrRyder", Family.Ruderalis, new NpkRatio(4, 4, 0), 40f, 12, 1, 2, 0f, null, 4f,
                new[] { Lever.Pickaxe(0.30f), Lever.CarryWeight(50f), Lever.Noise(0.25f) },
                "Brokkr Ryder", new[] { "LoxRyder", "SkadiLights" }, null));

            // NjordRyder : Bifrost Express + Lox Ryder.
            Register(new Strain("NjordRyder", Family.Ruderalis, new NpkRatio(6, 2, 3), 40f, 12, 1, 2, 0f, null, 4f,
                new[] { Lever.SwimSpeed(0.30f), Lever.SwimStamina(-0.4f), Lever.Speed(-0.1f) },
                "Njord Ryder", new[] { "BifrostExpress", "LoxRyder" }, null));

            // KvasirWine : Mimir Haze + Meadtonic, le vin du savoir soigne.
            Register(new Strain("KvasirWine", Family.Cbd, new NpkRatio(6, 9, 4), 120f, 30, 1, 3, 0f, null, 2f,
                new[] { Lever.HealOverTime(100f, 20f) },
                "Kvasir Wine", new[] { "MimirHaze", "Meadtonic" }, null));

            // IdunnsGift : Meadtonic + Midgard Skunk.
            Register(new Strain("IdunnsGift", Family.Cbd, new NpkRatio(4, 7, 1), 110f, 28, 1, 3, 0f, null, 5f,
                new[] { Lever.HealthRegen(0.25f), Lever.StaminaRegen(0.25f) },
                "Idunn's Gift", new[] { "Meadtonic", "MidgardSkunk" }, null));

            // LokiHaze : Fenrisdawg + Bifrost Express ; lié au Fader.
            Register(new Strain("LokiHaze", Family.Sativa, new NpkRatio(7, 3, 1), 150f, 50, 1, 4, 0f, "defeated_fader", 10f,
                new[] { Lever.Damage(0.15f), Lever.StaminaRegen(0.3f), Lever.StaminaUpFront(30f),
                Lever.HealthRegen(-0.5f) },
                "Loki Haze", new[] { "Fenrisdawg", "BifrostExpress" }, "$enemy_fader"));

            // ThorOG : Heimdall OG + Granddaddy Pyre ; lié au roi gelé.
            Register(new Strain("ThorOG", Family.Indica, new NpkRatio(6, 8, 7), 160f, 57, 1, 4, 0f, "defeated_frozenking_p3", 12f,
                new[] { Lever.Armor(0.3f), Lever.Resistance(HitData.DamageType.Fire, HitData.DamageModifier.SlightlyResistant),
                Lever.Resistance(HitData.DamageType.Frost, HitData.DamageModifier.SlightlyResistant),
                Lever.Resistance(HitData.DamageType.Poison, HitData.DamageModifier.SlightlyResistant),
                Lever.Speed(-0.25f) },
                "Thor OG", new[] { "HeimdallOG", "GranddaddyPyre" }, "$enemy_frozenking"));

            // FreyjaRyder : Brokkr Ryder + Njord Ryder.
            Register(new Strain("FreyjaRyder", Family.Ruderalis, new NpkRatio(5, 8, 2), 60f, 27, 1, 3, 0f, null, 6f,
                new[] { Lever.Jump(0.30f), Lever.JumpStamina(-0.4f), Lever.FallDamage(-1f),
                Lever.Armor(-0.2f) },
                "Freyja Ryder", new[] { "BrokkrRyder", "NjordRyder" }, null));

            // OdinCure : Kvasir Wine + Idunn's Gift.
            Register(new Strain("OdinCure", Family.Cbd, new NpkRatio(1, 8, 4), 150f, 60, 1, 4, 0f, null, 5f,
                new[] { Lever.InstantHeal(150f), Lever.HealthRegen(0.50f) },
                "Odin Cure", new[] { "KvasirWine", "IdunnsGift" }, null));

            // This runs last, so each parent name is checked against the complete id table.
            CheckCatalog();
        }

        // ==================== construction ====================

        /// <summary>Inscrit une variété dans toutes les tables d'index ; un identifiant déjà connu est ignoré.</summary>
        private static void Register(Strain strain)
        {
            // A duplicate id is rejected before any index is touched. Its prefab, seed and effect
            // names never overwrite the first entry's.
            if (Strains.ContainsKey(strain.Id))
            {
                Log.Error("Variété « " + strain.Id + " » déclarée deux fois : la seconde est ignorée.");
                return;
            }
            StrainList.Add(strain);
            Strains[strain.Id] = strain;

            if (strain.IsHybrid)
            {
                // Only the first two parents form the pair key. Because PairKey sorts them, a
                // hybrid listed as (B, A) collides with one listed as (A, B).
                string key = PairKey(strain.Parents[0], strain.Parents[1]);
                // For a shared pair, the earlier registration keeps the slot and the later hybrid
                // cannot be crossed.
                if (ByParents.TryGetValue(key, out Strain existing))
                    Log.Error("« " + strain.Id + " » naît de la même paire que « " + existing.Id + " » : seule « "
                        + existing.Id + " » s'obtiendra.");
                else
                    ByParents[key] = strain;
            }

            // Unlike the pair index, a repeated unlock key (compared case-insensitively) silently
            // replaces the earlier strain.
            if (strain.UnlockKey != null)
                ByUnlockKey[strain.UnlockKey] = strain;

            // Le plant et la plante mûre résolvent la même variété.
            ByPrefabHash[StringExtensionMethods.GetStableHashCode(strain.SaplingPieceName)] = strain;
            // Prefab hashes, seed, bud and joint names are overwritten without a warning if two
            // strains share one. The last registered wins.
            ByPrefabHash[StringExtensionMethods.GetStableHashCode(strain.GrownPickableName)] = strain;
            BySeedName[strain.SeedNameToken] = strain;
            ByBudName[strain.BudNameToken] = strain;
            ByJointName[strain.JointNameToken] = strain;

            // Each registration adds one hash, so two strains with the same effect name add it
            // twice.
            int effectHash = StringExtensionMethods.GetStableHashCode(strain.EffectName);
            EffectHashList.Add(effectHash);
            // CBD effects stay out of the replaceable list. Applying another effect therefore
            // never displaces them.
            if (!strain.IsCbd)
                ReplaceableHashList.Add(effectHash);
        }

        /// <summary>Bornes et parents : une incohérence dans le catalogue est annoncée au journal.</summary>
        private static void CheckCatalog()
        {
            foreach (Strain strain in StrainList)
            {
                // An inconsistent catalog entry is only logged. The strain stays registered and
                // usable.
                if (strain.MinYield > strain.MaxYield)
                    Log.Error($"Variété « {strain.Id} » : rendement minimal ({strain.MinYield}) au-dessus du maximal ({strain.MaxYield}).");

                // An unknown parent still leaves the pair key in the parent index. Only a caller
                // passing that exact unknown id could reach it.
                if (strain.IsHybrid)
                    foreach (string parent in strain.Parents)
                        if (!Strains.ContainsKey(parent))
                            Log.Error("Hybride « " + strain.Id + " » : parent « " + parent + " » inconnu, l'hybride ne s'obtiendra jamais.");
            }
        }

        /// <summary>Clé canonique d'une paire de variétés, insensible à l'ordre des parents.</summary>
        internal static string PairKey(string a, string b)
        {
            // Ordinal order makes the key independent of argument order. For example, ("NottMist",
            // "MidgardSkunk") and ("MidgardSkunk", "NottMist") both give "MidgardSkunk+NottMist".
            return string.CompareOrdinal(a, b) <= 0 ? a + "+" + b : b + "+" + a;
        }

        /// <summary>Variété d'identifiant donné, <c>null</c> s'il est inconnu.</summary>
        internal static Strain ById(string id)
        {
            // The empty check comes first because Dictionary.TryGetValue throws on a null key.
            return !string.IsNullOrEmpty(id) && Strains.TryGetValue(id, out Strain strain) ? strain : null;
        }

        /// <summary>Variété débloquée par la clé <paramref name="key"/>, <c>null</c> si aucune.</summary>
        internal static Strain FromUnlockKey(string key)
        {
            return !string.IsNullOrEmpty(key) && ByUnlockKey.TryGetValue(key, out Strain strain) ? strain : null;
        }

        /// <summary>Variété issue de la combinaison de deux parents, <c>null</c> si la combinaison est sans effet.</summary>
        internal static Strain CrossOf(string a, string b)
        {
            // Both ids are checked for null or empty before building the key. This keeps the
            // lookup from throwing on a null id.
            return !string.IsNullOrEmpty(a) && !string.IsNullOrEmpty(b)
                && ByParents.TryGetValue(PairKey(a, b), out Strain strain) ? strain : null;
        }

        /// <summary>Le hash <paramref name="nameHash"/> identifie-t-il un effet cultivable ?</summary>
        internal static bool IsEffectHash(int nameHash)
        {
            // This is a linear scan of one hash per registered strain.
            return EffectHashList.Contains(nameHash);
        }

        // ==================== résolution ====================

        /// <summary>Variété d'un préfabriqué placé au monde d'après son nom ZDO, <c>null</c> pour tout autre contenu.</summary>
        internal static Strain FromZdo(ZDO zdo)
        {
            // GetPrefab gives the prefab's stable name hash, the same hash registered for both the
            // sapling and the grown prefab.
            return zdo != null && ByPrefabHash.TryGetValue(zdo.GetPrefab(), out Strain strain) ? strain : null;
        }

        /// <summary>Variété de la plante enracinée d'<paramref name="nview"/>, <c>null</c> pour un composant non valide.</summary>
        internal static Strain FromZNetView(ZNetView nview)
        {
            // The ZDO is read only from a valid view. Any other view yields null rather than a
            // lookup.
            return nview != null && nview.IsValid() ? FromZdo(nview.GetZDO()) : null;
        }

        /// <summary>Variété d'une graine, d'après son identifiant d'item.</summary>
        internal static Strain FromSeed(ItemDrop.ItemData item) { return Lookup(BySeedName, item); }

        /// <summary>Variété d'une tête, d'après son identifiant d'item.</summary>
        internal static Strain FromBud(ItemDrop.ItemData item) { return Lookup(ByBudName, item); }

        /// <summary>Variété d'un joint, d'après son identifiant d'item.</summary>
        internal static Strain FromJoint(ItemDrop.ItemData item) { return Lookup(ByJointName, item); }

        /// <summary>Variété d'une tête ou d'un joint, sans distinction.</summary>
        internal static Strain FromTiered(ItemDrop.ItemData item) { return FromBud(item) ?? FromJoint(item); }

        private static Strain Lookup(Dictionary<string, Strain> index, ItemDrop.ItemData item)
        {
            // A null item or shared data gives a null name, and therefore null rather than an
            // exception.
            string name = item?.m_shared?.m_name;
            return !string.IsNullOrEmpty(name) && index.TryGetValue(name, out Strain strain) ? strain : null;
        }
    }
}
