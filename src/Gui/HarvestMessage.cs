using Ragnaroll.Cultivation;
using Ragnaroll.Content;
using Ragnaroll.Core;
using UnityEngine;

namespace Ragnaroll.Gui
{
    /// <summary>
    /// Le bilan d'une récolte, affiché au centre de l'écran.
    /// </summary>
    internal static class HarvestMessage
    {
        private static int _frame;
        private static int _plants;
        private static int _buds;
        private static int _seeds;
        private static Strain _strain;
        private static Tier _tier;

        /// <summary>
        /// Les récoltes d'une même frame s'additionnent : une rafale de récoltes ne fait qu'un message.
        /// </summary>
        internal static void Add(Strain strain, Tier tier, int buds, int seeds)
        {
            // Tick runs first so that a batch left over from an earlier frame is shown before this
            // harvest starts a new one.
            Tick();

            // Strain and tier come from the first harvest of a batch. A batch of several plants
            // shows only the counts.
            if (_plants == 0)
            {
                _frame = Time.frameCount;
                _strain = strain;
                _tier = tier;
            }

            _plants++;
            _buds += buds;
            _seeds += seeds;
        }

        /// <summary>
        /// Affiche le bilan dès que la frame des récoltes est passée, puis remet les compteurs à zéro.
        /// </summary>
        internal static void Tick()
        {
            // Nothing is shown while no harvest is pending or the batch's frame is still running.
            if (_plants == 0 || _frame == Time.frameCount)
            {
                return;
            }

            // If there is no local player, Show returns without a message, but the counters are
            // still reset, so that batch is dropped.
            Show();
            _plants = _buds = _seeds = 0;
        }

        private static void Show()
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }

            // Buds use two keys, with no zero form; seeds use three.
            string buds = Translations.Count(_buds, "$ragnaroll_harvest_buds_one", "$ragnaroll_harvest_buds");
            string seeds = Translations.Count(_seeds, "$ragnaroll_harvest_seeds_none", "$ragnaroll_harvest_seeds_one", "$ragnaroll_harvest_seeds");

            string text = _plants == 1
                ? string.Format(Translations.Get("$ragnaroll_harvest_result"),
                    Translations.Get(_strain.NameToken),
                    Translations.Get(Tiers.NameToken(_tier)),
                    buds,
                    seeds)
                : string.Format(Translations.Get("$ragnaroll_harvest_batch"),
                    _plants,
                    buds,
                    seeds);

            player.Message(MessageHud.MessageType.Center, text);
        }
    }
}
