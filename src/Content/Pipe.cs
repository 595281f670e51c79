using System.Collections.Generic;
using System.Globalization;
using Ragnaroll.Core;

namespace Ragnaroll.Content
{
    /// <summary>
    /// The pipe: a craftable item holding up to ten doses of one strain at one tier. The strain,
    /// tier and dose count are kept in the item's custom data.
    /// </summary>
    internal static class Pipe
    {
        internal const string ItemName = "RagnarollPipe";
        internal const string NameToken = "$ragnaroll_pipe";
        internal const string DescriptionToken = "$ragnaroll_pipe_desc";

        /// <summary>
        /// Doses per pipe. This also sizes the count caches and is the second figure in the count
        /// text.
        /// </summary>
        internal const int Capacity = 10;
        internal const int FineWoodPerCraft = 5;
        internal const int BronzePerCraft = 1;

        /// <summary>Bronze takes a workbench.</summary>
        internal const int WorkbenchLevel = 2;

        /// <summary>
        /// Custom-data keys. All three must be present for a pipe to read as loaded, and Clear
        /// removes all three.
        /// </summary>
        private const string StrainKey = "ragnaroll_pipe_strain";
        private const string TierKey = "ragnaroll_pipe_tier";
        private const string CountKey = "ragnaroll_pipe_count";

        /// <summary>The pipe's crafting recipe.</summary>
        internal static Recipe Recipe { get; set; }

        /// <summary>
        /// Matches on the shared name token, not on ItemName. A null item or null shared data is
        /// never a pipe.
        /// </summary>
        internal static bool Is(ItemDrop.ItemData item)
        {
            return item?.m_shared != null && item.m_shared.m_name == NameToken;
        }

        /// <summary>
        /// Whether a recipe belongs to the pipe: the pipe's own recipe, or any recipe whose item
        /// is a pipe.
        /// </summary>
        internal static bool IsRecipe(Recipe recipe)
        {
            // Casting to object compares references and skips Unity's own null check, so a
            // destroyed recipe is not treated as null here.
            if ((object)recipe == null) return false;
            if ((object)recipe == (object)Recipe) return true;
            ItemDrop item = recipe.m_item;
            return item != null && Is(item.m_itemData);
        }

        /// <summary>
        /// The outputs are reset first, so on false they hold null, Common and zero. A missing key,
        /// an unknown strain id, an unparsable number or a count of zero or less all give false.
        /// The count is not checked against Capacity. The pipe must not be null.
        /// </summary>
        internal static bool TryRead(ItemDrop.ItemData pipe, out Strain strain, out Tier tier, out int count)
        {
            strain = null;
            tier = Tier.Common;
            count = 0;

            Dictionary<string, string> data = pipe.m_customData;
            if (data == null || data.Count == 0) return false;
            if (!data.TryGetValue(StrainKey, out string id)
                || !data.TryGetValue(TierKey, out string tierText)
                || !data.TryGetValue(CountKey, out string countText))
            {
                return false;
            }

            Strain first = StrainRegistry.ById(id);
            if (first == null
                || !int.TryParse(tierText, NumberStyles.Integer, CultureInfo.InvariantCulture, out int tierValue)
                || !int.TryParse(countText, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number)
                || number <= 0)
            {
                return false;
            }

            strain = first;
            tier = Tiers.Of(tierValue);
            count = number;
            return true;
        }

        /// <summary>The doses loaded in a pipe, or zero.</summary>
        internal static int LoadedCount(ItemDrop.ItemData item)
        {
            Dictionary<string, string> data = item.m_customData;
            // Items that are not pipes read as zero even when their custom data holds the same
            // keys.
            if (data == null || data.Count == 0 || !Is(item)) return 0;
            return TryRead(item, out _, out _, out int number) ? number : 0;
        }

        /// <summary>
        /// The dose count as shown in the inventory grid and on the hotbar, cached per count.
        /// </summary>
        internal static string GridCount(int count) { return CountText(GridCounts, "{0}/{1}", count); }
        internal static string HotbarCount(int count) { return CountText(HotbarCounts, "{0} / {1}", count); }

        private static readonly string[] GridCounts = new string[Capacity + 1];
        private static readonly string[] HotbarCounts = new string[Capacity + 1];

        /// <summary>
        /// Counts up to Capacity are formatted once and cached; larger ones are formatted on each
        /// call. A negative count indexes outside the cache and throws. GridCount(3) gives "3/10"
        /// and HotbarCount(3) gives "3 / 10".
        /// </summary>
        private static string CountText(string[] cache, string format, int count)
        {
            if (count >= cache.Length)
            {
                return string.Format(CultureInfo.InvariantCulture, format, count, Capacity);
            }
            return cache[count] ?? (cache[count] = string.Format(CultureInfo.InvariantCulture, format, count, Capacity));
        }

        internal static void Write(ItemDrop.ItemData pipe, Strain strain, Tier tier, int count)
        {
            // A count of zero or less empties the pipe instead of being stored, so a count written
            // here never reads back as nonpositive.
            if (count <= 0)
            {
                Clear(pipe);
                return;
            }
            // The strain must not be null here. The count is stored as given, with no cap at
            // Capacity.
            pipe.m_customData[StrainKey] = strain.Id;
            pipe.m_customData[TierKey] = ((int)tier).ToString(CultureInfo.InvariantCulture);
            pipe.m_customData[CountKey] = count.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Empty the pipe.</summary>
        internal static void Clear(ItemDrop.ItemData pipe)
        {
            // Removing an absent key does nothing, so clearing an empty pipe changes nothing.
            pipe.m_customData.Remove(StrainKey);
            pipe.m_customData.Remove(TierKey);
            pipe.m_customData.Remove(CountKey);
        }

        /// <summary>
        /// What a loaded pipe says of itself: its strain, quality and dose count, in the player's
        /// language.
        /// </summary>
        internal static string Describe(Strain strain, Tier tier, int count)
        {
            // The singular token is used only for exactly one dose. The format receives the strain
            // name, the tier name and the count, in that order.
            return string.Format(Translations.Get(count == 1 ? "$ragnaroll_pipe_buds_one" : "$ragnaroll_pipe_buds"),
                Translations.Get(strain.NameToken),
                Translations.Get(Tiers.NameToken(tier)),
                count);
        }
    }
}
