using System.Collections;
using System.Collections.Generic;
using Jotunn.Entities;
using Jotunn.Managers;
using Ragnaroll.Core;
using UnityEngine;

namespace Ragnaroll.Cultivation
{
    /// <summary>
    /// Saturation du joueur, en minutes : chaque bourgeon consommé la fait monter, et elle s’estompe
    /// avec le temps. Elle est sauvegardée dans les données du joueur et rétablie à sa connexion.
    /// </summary>
    internal sealed class SaturationEffect : StatusEffect
    {
        private const string EffectName = "SE_Ragnaroll_Saturation";
        private const string CustomDataKey = "ragnaroll.saturation";
        private const float SaveIntervalSeconds = 10f;

        /// <summary>Saturation d’un bourgeon.</summary>
        internal const float BudMinutes = 2f;

        /// <summary>
        /// _nameHash stays 0 until CreateTemplate runs, and Active returns null before then.
        /// </summary>
        private static SaturationEffect _template;
        private static int _nameHash;
        private static StatusEffect _puke;

        internal const float EyelidCloseSeconds = 3f;

        /// <summary>Durée du compte à rebours de l’overdose, en secondes.</summary>
        internal const float OverdoseSeconds = 4f;

        internal float Minutes;

        private float _sinceSave;
        private float _overdoseElapsed = -1f;
        private Coroutine _overdose;

        /// <summary>Effet vanilla <c>SE_Puke</c>, cherché dans la base d’objets et mis en cache.</summary>
        private static StatusEffect Puke
        {
            get
            {
                // Nothing is cached while ObjectDB is missing, so a later access searches again.
                if (_puke != null || ObjectDB.instance == null) return _puke;

                _puke = ObjectDB.instance.m_StatusEffects.Find(effect => effect is SE_Puke);
                if (_puke == null)
                    Log.Warning("Aucun effet SE_Puke dans la base d'objets : le joint de trop ne fera pas vomir.");
                return _puke;
            }
        }

        internal static void CreateTemplate()
        {
            var effect = ScriptableObject.CreateInstance<SaturationEffect>();
            effect.name = EffectName;
            effect.m_name = "$ragnaroll_skill_tolerance";
            // With no time-to-live, the effect ends through IsDone once Minutes reach zero.
            effect.m_ttl = 0f;
            effect.m_hidden = true;
            _template = effect;
            _nameHash = effect.NameHash();
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(effect, false));
        }

        /// <summary>Effet de saturation du joueur, ou <c>null</c>.</summary>
        internal static SaturationEffect Active(Player player)
        {
            if (player == null || _nameHash == 0) return null;
            return player.GetSEMan()?.GetStatusEffect(_nameHash) as SaturationEffect;
        }

        /// <summary>Saturation du joueur, en minutes ; <c>0</c> s’il n’y en a pas.</summary>
        internal static float MinutesOf(Player player)
        {
            return Active(player)?.Minutes ?? 0f;
        }

        /// <summary>
        /// Part de la capacité de tolérance du joueur occupée par la saturation, entre <c>0</c> et <c>1</c> et au-delà.
        /// </summary>
        internal static float RatioOf(Player player)
        {
            float minutes = MinutesOf(player);
            if (minutes <= 0f) return 0f;

            float capacity = Tolerance.CapacityMinutes(player);
            // A capacity of 0 or less gives infinity, so any saturation counts as over.
            return capacity > 0f ? minutes / capacity : float.PositiveInfinity;
        }

        /// <summary>
        /// La saturation atteint la capacité du joueur.
        /// </summary>
        internal static bool IsOver(Player player)
        {
            return RatioOf(player) >= 1f;
        }

        /// <summary>Ajoute la saturation d’un bourgeon.</summary>
        internal static void AddBud(Player player)
        {
            Add(player, BudMinutes);
        }

        /// <summary>
        /// Le coup de trop : la saturation est remise à zéro et le joueur reçoit l’effet vanilla
        /// <c>SE_Puke</c>, s’il existe.
        /// </summary>
        internal static void Vomit(Player player)
        {
            if (player == null) return;

            // Clearing first also cancels a running overdose countdown.
            Clear(player);
            StatusEffect puke = Puke;
            if (puke != null) player.GetSEMan().AddStatusEffect(puke, true);
        }

        /// <summary>
        /// Lance le compte à rebours de l’overdose : après <see cref="OverdoseSeconds"/>, le joueur
        /// vomit. Sans effet de saturation actif, il vomit sur-le-champ ; un compte à rebours déjà
        /// en cours n’est pas relancé.
        /// </summary>
        internal static void Overdose(Player player)
        {
            if (player == null) return;

            SaturationEffect existing = Active(player);
            if (existing == null)
            {
                Vomit(player);
                return;
            }

            // A countdown already in progress is kept, not restarted.
            if (existing._overdose != null) return;
            existing._overdose = player.StartCoroutine(existing.OverdoseRoutine(player));
        }

        /// <summary>Secondes écoulées dans le compte à rebours de l’overdose ; <c>-1</c> hors overdose.</summary>
        internal static float OverdoseElapsedOf(Player player)
        {
            return Active(player)?._overdoseElapsed ?? -1f;
        }

        private IEnumerator OverdoseRoutine(Player player)
        {
            _overdoseElapsed = 0f;
            while (_overdoseElapsed < OverdoseSeconds)
            {
                yield return null;
                _overdoseElapsed += Time.deltaTime;
            }

            // The handle is dropped before Vomit, so that Clear's CancelOverdose does not stop
            // this routine while it is still running.
            _overdose = null;
            Vomit(player);
        }

        private void CancelOverdose(Player player)
        {
            if (_overdose != null) player.StopCoroutine(_overdose);
            _overdose = null;
            _overdoseElapsed = -1f;
        }

        private static void Add(Player player, float minutes)
        {
            if (player == null || _template == null || minutes <= 0f) return;

            SaturationEffect existing = Active(player);
            // An active instance is reused so minutes accumulate. Otherwise a new one is added
            // from the template.
            var effect = existing ?? player.GetSEMan().AddStatusEffect(_template) as SaturationEffect;
            if (effect == null) return;

            // Saved at once so that a bud taken just before disconnecting survives.
            effect.Minutes += minutes;
            effect.Persist();
        }

        /// <summary>Remet la saturation du joueur à zéro.</summary>
        internal static void Clear(Player player)
        {
            if (player == null) return;

            // D’abord le custom data : si le joueur quittait entre les deux, écrire l’effet d’abord
            // ressusciterait son attention à sa reconnexion.
            if (player.m_customData != null) player.m_customData[CustomDataKey] = "0";

            SaturationEffect existing = Active(player);
            if (existing == null) return;

            // The countdown is stopped before removal so that it cannot fire Vomit later.
            existing.CancelOverdose(player);
            existing.Minutes = 0f;
            player.GetSEMan().RemoveStatusEffect(_nameHash, true);
        }

        /// <summary>Rétablit l’attention depuis la sauvegarde du joueur.</summary>
        internal static void Restore(Player player)
        {
            if (player?.m_customData == null) return;
            if (!player.m_customData.TryGetValue(CustomDataKey, out string raw)) return;
            // Invariant culture matches the format written by Persist.
            if (!float.TryParse(raw, System.Globalization.NumberStyles.Float,
                                System.Globalization.CultureInfo.InvariantCulture, out float minutes)) return;

            // Skipped when an effect is already active, so a repeated restore does not double the
            // saturation.
            if (minutes > 0f && Active(player) == null) Add(player, minutes);
        }

        private void Persist()
        {
            Player player = m_character as Player;
            if (player?.m_customData == null) return;

            player.m_customData[CustomDataKey] =
                Mathf.Max(0f, Minutes).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
            _sinceSave = 0f;
        }

        public override void UpdateStatusEffect(float dt)
        {
            base.UpdateStatusEffect(dt);
            // dt is in seconds. At wear-off rate 1 the saturation drops one minute per real
            // minute, at rate 3 three minutes.
            Minutes -= dt / 60f * Tolerance.WearOffRate(m_character as Player);

            _sinceSave += dt;
            // Saved every 10 s rather than every frame.
            if (_sinceSave >= SaveIntervalSeconds) Persist();
        }

        public override bool IsDone()
        {
            return Minutes <= 0f;
        }

        public override void Stop()
        {
            base.Stop();
            // Storing 0 on a natural end keeps a reconnect from restoring the last saved value.
            if (Minutes <= 0f) Persist();
        }
    }
}
