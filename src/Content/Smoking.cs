using Ragnaroll.Core;
using Ragnaroll.Cultivation;
using UnityEngine;

namespace Ragnaroll.Content
{
    /// <summary>
    /// Fumer un joint, du côté du joueur : le démarrage de l'effet à la force de son
    /// palier, puis le compte de la prise — tolérance, saturation, ou overdose.
    /// </summary>
    internal static class Smoking
    {
        /// <summary>
        /// Une prise en cours, entre son démarrage et sa fin : l'effet, sa durée et sa
        /// force, et ce que la prise comptera.
        /// </summary>
        internal struct Intake
        {
            internal int EffectHash;
            internal float Seconds;
            internal float Power;
            /// <summary>La tolérance monte et le compteur de prises avec.</summary>
            internal bool Counts;
            /// <summary>La prise ajoute un bourgeon à la saturation.</summary>
            internal bool Saturates;
            /// <summary>La saturation était déjà dépassée : la fin tourne à l'overdose.</summary>
            internal bool Vomits;

            /// <summary>
            /// A default Intake has hash 0, so Complete ignores it.
            /// </summary>
            internal bool Active => EffectHash != 0;
        }

        /// <summary>
        /// L'effet de la prise va commencer : sa durée et sa force sont celles du palier,
        /// et la force est posée pour le démarrage de l'effet.
        /// </summary>
        internal static Intake Begin(Player player, Strain strain, Tier tier, StatusEffect effect)
        {
            var intake = new Intake
            {
                EffectHash = effect.NameHash(),

                // Durée et force du palier ; le CBD ne compte pas.
                Seconds = strain.EffectSeconds(tier),
                Power = strain.PowerFor(tier),

                Counts = !strain.IsCbd,
            };

            // CBD never saturates and so never overdoses; once tolerance is mastered, the intake
            // only raises tolerance.
            intake.Saturates = intake.Counts && !Tolerance.IsMastered(player);
            // Saturation is read before this intake adds its bud, so only saturation that is
            // already over turns into an overdose.
            intake.Vomits = intake.Saturates && SaturationEffect.IsOver(player);

            // Must come before AddStatusEffect, since Setup reads the power when the effect
            // starts.
            StrainEffect.BeginIntake(intake.EffectHash, intake.Power);
            Log.Debug($"Prise de « {strain.Id} », {tier} : "
                + $"saturation {SaturationEffect.MinutesOf(player):0.#} / "
                + $"{Tolerance.CapacityMinutes(player):0.#} min"
                + (intake.Counts ? "" : ", CBD")
                + (intake.Vomits ? ", de trop" : "")
                // Le seul cas qui marque : la tolérance monterait et n'y prendrait rien.
                + ((intake.Counts && !intake.Saturates) ? ", tolérance au niveau 100" : ""));
            return intake;
        }

        /// <summary>
        /// La prise est faite : la fumée sort, puis soit l'overdose
        /// (<see cref="SaturationEffect.Overdose"/>), soit l'effet remis à sa durée juste
        /// et la prise comptée — saturation et tolérance.
        /// </summary>
        internal static void Complete(Player player, Intake intake)
        {
            if (!intake.Active)
                return;

            // The smoke comes out even when the intake ends in an overdose.
            SmokeEffects.Exhale(player);

            if (intake.Vomits)
            {
                // Returns before the duration reset, bud and tolerance, so an overdose counts
                // toward neither.
                SaturationEffect.Overdose(player);
                return;
            }

            var sem = player.GetSEMan();
            var effect = sem.GetStatusEffect(intake.EffectHash);
            // Created with the common-tier duration, the effect is set here to this tier's length
            // after it has started.
            if (effect != null)
                effect.m_ttl = intake.Seconds;

            if (intake.Saturates)
                SaturationEffect.AddBud(player);
            if (intake.Counts)
                Tolerance.Raise(player);
        }

        /// <summary>La prise finie, la force revient à l'unité.</summary>
        internal static void End()
        {
            StrainEffect.EndIntake();
        }

        /// <summary>
        /// L'effet de l'espèce — celui que donne la consommation de son bourgeon.
        /// </summary>
        internal static StatusEffect EffectOf(Strain strain)
        {
            // Null until ObjectDB is loaded, and for a bud with no consume effect.
            var prefab = ObjectDB.instance == null
                ? null
                : ObjectDB.instance.GetItemPrefab(strain.BudItemName);
            var drop = prefab == null ? null : prefab.GetComponent<ItemDrop>();
            return drop == null ? null : drop.m_itemData.m_shared.m_consumeStatusEffect;
        }

        /// <summary>
        /// Fumer une espèce à un palier, de bout en bout : <see cref="Begin"/>, l'effet
        /// ajouté, <see cref="Complete"/> et <see cref="End"/>. Faux si l'effet manque ou
        /// si sa catégorie est déjà active.
        /// </summary>
        internal static bool Smoke(Player player, Strain strain, Tier tier)
        {
            var effect = EffectOf(strain);
            if (effect == null)
            {
                Log.Warning($"Effet de « {strain.Id} » introuvable : la pipe ne peut pas le fumer.");
                return false;
            }

            var sem = player.GetSEMan();
            // A CBD effect carries the healing category, so it is refused while a healing potion
            // is active. This returns before Begin, so no power is left set.
            if (!string.IsNullOrEmpty(effect.m_category) && sem.HaveStatusEffectCategory(effect.m_category))
            {
                player.Message(MessageHud.MessageType.Center, "$msg_cantconsume");
                return false;
            }

            var intake = Begin(player, strain, tier, effect);
            // The finally resets the power even if starting the effect throws; otherwise a later
            // start of the same effect would take a stale power.
            try
            {
                // L'effet démarre à la force du palier, puis la prise est comptée.
                sem.AddStatusEffect(effect, true, 0, 0f);
                Complete(player, intake);
            }
            finally
            {
                End();
            }

            return true;
        }
    }
}
