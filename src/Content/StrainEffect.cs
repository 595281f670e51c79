using System.Text;
using UnityEngine;

namespace Ragnaroll.Content
{
    /// <summary>
    /// L'effet de statut d'une espèce : sa durée et ses leviers posés sur un
    /// <see cref="SE_Stats"/>, la force du palier à la prise, la fumée pendant qu'on
    /// fume et une infobulle recalculée au palier de l'objet.
    /// </summary>
    internal sealed class StrainEffect : SE_Stats
    {
        /// <summary>La catégorie des potions de soin : le CBD ne se cumule pas avec elles.</summary>
        private const string HealingCategory = "healthpotion";

        private Strain _strain;
        private int _level;

        private float _nextPuff;
        private GameObject _trail;
        /// <summary>
        /// Set even when StartTrail returns null, so a missing trail is not retried every frame.
        /// </summary>
        private bool _trailStarted;

        internal Strain Strain => _strain;

        #region Du côté du joueur
        /// <summary>
        /// La force du palier, posée pour la seule durée de la prise :
        /// <see cref="Smoking"/> la pose au démarrage (<see cref="BeginIntake"/>) et la
        /// remet à l'unité à la fin (<see cref="EndIntake"/>). L'effet qui démarre entre
        /// les deux et porte ce nom la prend (<see cref="Setup"/>).
        /// </summary>
        private static int s_intakeHash;
        /// <summary>
        /// A hash of 0 means no intake is pending.
        /// </summary>
        private static float s_intakePower = 1f;

        internal static void BeginIntake(int effectHash, float power)
        {
            s_intakeHash = effectHash;
            s_intakePower = power;
        }

        internal static void EndIntake()
        {
            s_intakeHash = 0;
            s_intakePower = 1f;
        }

        private float _power = 1f;

        private void SetIntakePower(float power)
        {
            // Kept so the tooltip of an active effect shows the power it started with.
            _power = power;
            if (_strain == null)
                return;

            var levers = _strain.Levers;
            for (int i = 0; i < levers.Count; i++)
                levers[i].Scale(this, power);
        }
        #endregion

        #region Appliance aux contacts du joueur
        /// <summary>
        /// Au démarrage : la force de la prise en cours si elle est la sienne, puis le
        /// délai de la première bouffée.
        /// </summary>
        public override void Setup(Character character)
        {
            // La force posée avant que le jeu ne démarre l'effet.
            if (s_intakeHash != 0 && s_intakeHash == NameHash())
                SetIntakePower(s_intakePower);
            // m_time counts from the effect's start, so the first puff comes 8 to 12 s in.
            _nextPuff = SmokeEffects.NextPuffDelay();
            base.Setup(character);
        }

        /// <summary>
        /// Pendant les premières secondes, le temps de fumer : le panache suit le joueur
        /// et des bouffées sortent à intervalles.
        /// </summary>
        public override void UpdateStatusEffect(float dt)
        {
            base.UpdateStatusEffect(dt);
            // Puffs and trail only run for a Player, and only during the first 15 s.
            if (m_time > SmokeEffects.SmokingSeconds || !(m_character is Player player))
                return;

            if (!_trailStarted)
            {
                _trailStarted = true;
                _trail = SmokeEffects.StartTrail(player);
            }

            if (m_time < _nextPuff)
                return;

            // Measured from now, so a late frame does not bunch the next puff.
            _nextPuff = m_time + SmokeEffects.NextPuffDelay();
            SmokeEffects.Puff(player);
        }

        /// <summary>L'effet s'arrête, son panache avec lui.</summary>
        public override void Stop()
        {
            // Removed when the effect stops, even inside the smoking window.
            SmokeEffects.StopTrail(_trail);
            _trail = null;
            base.Stop();
        }
        #endregion

        #region Création et leviers spéciaux
        /// <summary>
        /// Crée l'instance d'effet pour une variété : durée du palier commun, puis les
        /// leviers de l'espèce posés sur elle. Le CBD prend la catégorie de soin.
        /// </summary>
        internal static StrainEffect Create(Strain strain, Sprite icon)
        {
            var effect = ScriptableObject.CreateInstance<StrainEffect>();
            effect.name = strain.EffectName;
            effect.m_name = strain.EffectNameToken;
            effect.m_icon = icon;
            // Common-tier duration by default; Smoking.Complete resets it to the smoked tier.
            effect.m_ttl = strain.EffectSeconds(Tier.Common);
            effect._strain = strain;
            if (strain.IsCbd)
                effect.m_category = HealingCategory;

            foreach (var lever in strain.Levers)
                lever.Apply(effect);

            return effect;
        }

        /// <summary>Le niveau de l'objet retenu pour l'infobulle.</summary>
        public override void SetLevel(int itemLevel, float skillLevel)
        {
            _level = itemLevel;
            base.SetLevel(itemLevel, skillLevel);
        }

        /// <summary>
        /// L'infobulle des leviers et de la durée, à la force et à la durée du palier de
        /// l'objet, sinon à celles de l'effet.
        /// </summary>
        public override string GetTooltipString()
        {
            if (_strain == null)
                return base.GetTooltipString();

            var text = new StringBuilder(128);
            // An item tooltip (level above 0) shows its own tier's power; an active effect shows
            // the power it started with.
            float power = _level > 0 ? _strain.PowerFor(Tiers.Of(_level)) : _power;
            var levers = _strain.Levers;
            for (int i = 0; i < levers.Count; i++)
                levers[i].AppendTooltip(text, power);

            // La durée du palier de l'objet, sinon celle de l'effet.
            float seconds = _level > 0 ? _strain.EffectSeconds(Tiers.Of(_level)) : m_ttl;
            text.Append("$se_ttl: <color=orange>")
                .Append(ItemDrop.ItemData.GetDurationString(seconds).TrimEnd()).Append("</color>\n");
            return text.ToString();
        }
        #endregion
    }
}
