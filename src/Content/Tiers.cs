using Ragnaroll.Cultivation;

namespace Ragnaroll.Content
{
    /// <summary>
    /// Échelle de qualité portée par la mécanique <c>ItemData.m_quality</c> (1-4).
    /// </summary>
    internal static class Tiers
    {
        /// <summary>Tier correspondant à une qualité ∈ [0,1].</summary>
        internal static Tier ForQuality(float quality)
        {
            // Boundaries belong to the higher tier: 0.5 is Common, 0.8 Superior, 0.95 Legendary.
            // Values above 1 are Legendary and values below 0 are Poor. NaN fails every comparison
            // and also lands on Legendary.
            if (quality < 0.5f) return Tier.Poor;
            if (quality < 0.8f) return Tier.Common;
            if (quality < 0.95f) return Tier.Superior;
            return Tier.Legendary;
        }

        /// <summary>Tier d'un item, d'après sa qualité.</summary>
        internal static Tier Of(ItemDrop.ItemData item) { return Of(item.m_quality); }

        /// <summary>Tier d'une qualité brute ; une valeur hors échelle est ramenée à l'extrême, jamais rejetée.</summary>
        internal static Tier Of(int quality) { return (Tier)UnityEngine.Mathf.Clamp(quality, 1, 4); }

        /// <summary>
        /// Capacité d'empilement encore disponible dans <paramref name="inventory"/> pour des items de cette
        /// variété, en tenant compte des tiers déjà présents : un cramé et un légendaire ne s'empilent jamais
        /// ensemble. Évaluation conservatrice (jusqu'à <paramref name="maxStack"/> par emplacement libre).
        /// </summary>
        internal static int RoomIn(Inventory inventory, string name, int quality, int worldLevel, int maxStack)
        {
            // Each empty slot counts as a full stack. For example, 2 empty slots with maxStack 50
            // plus one matching stack of 30 gives 100 + 20 = 120.
            int room = inventory.GetEmptySlots() * maxStack;
            System.Collections.Generic.List<ItemDrop.ItemData> all = inventory.GetAllItems();
            for (int i = 0; i < all.Count; i++)
            {
                ItemDrop.ItemData item = all[i];
                // Only stacks matching name, quality and world level can absorb items. Stacks
                // already at or over maxStack are skipped, so they never reduce the total.
                if (item.m_quality != quality || item.m_worldLevel != worldLevel || item.m_shared.m_name != name || item.m_stack >= maxStack)
                    continue;
                room += maxStack - item.m_stack;
            }
            return room;
        }

        /// <summary>Multiplicateur du prix d'achat ; neutre à la qualité standard.</summary>
        internal static float PriceMultiplier(Tier tier)
        {
            switch (tier)
            {
                // Common and any unlisted value fall to the neutral default.
                case Tier.Poor:      return 0.5f;
                case Tier.Superior:  return 1.5f;
                case Tier.Legendary: return 2.5f;
                default:             return 1f;
            }
        }

        /// <summary>Multiplicateur de durée d'effet : 0.5×–4×.</summary>
        internal static float DurationMultiplier(Tier tier)
        {
            switch (tier)
            {
                // Common and any unlisted value keep the base duration.
                case Tier.Poor:      return 0.5f;
                case Tier.Superior:  return 2f;
                case Tier.Legendary: return 4f;
                default:             return 1f;
            }
        }

        /// <summary>Graines rendues à la récolte selon la qualité de la plante : aucune si médiocre, deux si légendaire, une sinon.</summary>
        internal static int SeedsReturned(Tier tier)
        {
            switch (tier)
            {
                // Only Poor yields zero seeds. Every tier other than Legendary yields one.
                case Tier.Poor:      return 0;
                case Tier.Legendary: return 2;
                default:             return 1;
            }
        }

        /// <summary>Identifiant de localisation du tier, pour les panneaux du jeu.</summary>
        internal static string NameToken(Tier tier)
        {
            switch (tier)
            {
                case Tier.Poor:      return "$ragnaroll_tier_poor";
                case Tier.Superior:  return "$ragnaroll_tier_superior";
                case Tier.Legendary: return "$ragnaroll_tier_legendary";
                default:             return "$ragnaroll_tier_common";
            }
        }
    }
}
