/*
 * A postfix on Trader.GetAvailableItems appends seed offers to the returned list, but only for the
 * trader whose network prefab hash matches Haldor and only when the config option is on. Each
 * non-hybrid, unlocked strain whose seed prefab exists and is not already listed gets a cached
 * TradeItem, and its price is refreshed before it is added.
 */
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Managers;
using Ragnaroll.Content;
using Ragnaroll.Core;
using UnityEngine;

namespace Ragnaroll.Patches
{
    /// <summary>
    /// Si la configuration le permet, Haldor vend les graines de chaque variété débloquée, hybrides exclus,
    /// quand il ne les a pas déjà en rayon. L'offre de chaque variété est gardée et resservie.
    /// </summary>
    [HarmonyPatch(typeof(Trader), nameof(Trader.GetAvailableItems))]
    internal static class TraderPatch
    {
        /// <summary>
        /// Keyed by strain Id and kept across calls. An entry is replaced only when the seed prefab
        /// it points to changes.
        /// </summary>
        private static readonly Dictionary<string, Trader.TradeItem> Offers = new Dictionary<string, Trader.TradeItem>();
        /// <summary>
        /// Computed once and compared with the prefab hash stored in the trader's ZDO.
        /// </summary>
        private static readonly int HaldorHash = StringExtensionMethods.GetStableHashCode("Haldor");

        private static void Postfix(Trader __instance, List<Trader.TradeItem> __result)
        {
            if (__result == null)
            {
                return;
            }

            if (!ModConfig.SeedsSoldByTrader.Value)
            {
                return;
            }

            if (!IsHaldor(__instance))
            {
                return;
            }

            foreach (Strain strain in StrainRegistry.All)
            {
                if (strain.IsHybrid || !strain.IsUnlocked())
                {
                    continue;
                }

                GameObject prefab = PrefabManager.Instance.GetPrefab(strain.SeedItemName);
                if (prefab == null)
                {
                    continue;
                }

                ItemDrop itemDrop = prefab.GetComponent<ItemDrop>();
                // Skips seeds that the trader's list already holds, so no second offer is added.
                if (itemDrop == null || Stocks(__result, itemDrop))
                {
                    continue;
                }

                Trader.TradeItem offer = OfferFor(strain, itemDrop);
                // The price is set again on every call because a reused offer keeps whatever price
                // it was given before.
                offer.m_price = strain.SeedPrice();
                __result.Add(offer);
            }
        }

        private static bool IsHaldor(Trader trader)
        {
            ZNetView view = trader.GetComponent<ZNetView>();
            // IsValid is checked before GetZDO is read.
            return view != null && view.IsValid() && view.GetZDO().GetPrefab() == HaldorHash;
        }

        private static Trader.TradeItem OfferFor(Strain strain, ItemDrop itemDrop)
        {
            // L'offre d'une variété est resservie tant qu'elle vise le même prefab.
            if (Offers.TryGetValue(strain.Id, out Trader.TradeItem existing) && existing.m_prefab == itemDrop)
            {
                return existing;
            }

            // Each purchase gives a fixed stack of 5 seeds under the strain's name token. The key
            // and tooltip strings are empty, and each offer gets its own EffectList.
            Trader.TradeItem offer = new Trader.TradeItem
            {
                m_prefab = itemDrop,
                m_stack = 5,
                m_price = strain.SeedPrice(),
                m_name = strain.NameToken,
                m_tooltip = string.Empty,
                m_requiredGlobalKey = string.Empty,
                m_buyKey = string.Empty,
                m_incrementKey = string.Empty,
                m_incrementAmount = 0,
                m_levelUpEffect = false,
                m_buyPlayerEffects = new EffectList()
            };

            Offers[strain.Id] = offer;
            return offer;
        }

        private static bool Stocks(List<Trader.TradeItem> items, ItemDrop itemDrop)
        {
            // A linear scan that compares ItemDrop references.
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].m_prefab == itemDrop)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
