/*
 * Keeps the strain ids the player has sold as one ';'-joined string in the player's custom data.
 * HasSold splits the string and looks for an exact match, and Record appends an id only after
 * HasSold says no, so each id appears once.
 */
using Ragnaroll.Content;
using Ragnaroll.Core;

namespace Ragnaroll.Cultivation
{
    /// <summary>
    /// The strains this player has ever sold, kept in the player's custom data.
    /// </summary>
    internal static class MarketJournal
    {
        const string CustomDataKey = "ragnaroll.sold";
        const char Separator = ';';

        /// <summary>Whether the player has ever sold this strain.</summary>
        internal static bool HasSold(Player player, string strainId)
        {
            if (player?.m_customData == null || string.IsNullOrEmpty(strainId))
            {
                return false;
            }
            // The test matches whole elements, so an id that is merely a prefix of a stored id
            // does not count as sold.
            return player.m_customData.TryGetValue(CustomDataKey, out var packed)
                && !string.IsNullOrEmpty(packed)
                && System.Array.IndexOf(packed.Split(Separator), strainId) >= 0;
        }

        /// <summary>Record that the player has sold this strain.</summary>
        internal static void Record(Player player, string strainId)
        {
            if (player?.m_customData == null || string.IsNullOrEmpty(strainId))
            {
                return;
            }
            if (HasSold(player, strainId))
            {
                return;
            }
            player.m_customData.TryGetValue(CustomDataKey, out var packed);
            player.m_customData[CustomDataKey] = string.IsNullOrEmpty(packed) ? strainId : packed + Separator + strainId;
            Log.Debug($"Première vente de « {strainId} » : sa valeur paraît dans la fiche.");
        }
    }
}
