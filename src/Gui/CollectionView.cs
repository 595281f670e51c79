/*
 * Builds the collection grid under a root transform: a title, a count line, then one slot per
 * catalogue place. Build first classifies every registered strain with Collection.Of against the
 * set of grown strains from GrowerJournal, counting the seen and grown ones. It then lays out the
 * slots in rows of five. Only places that hold a seen strain go through Fill, which adds a tinted
 * icon, a click that passes the strain to select, and a name label under the slot.
 */
using System.Collections.Generic;
using Jotunn.Managers;
using Ragnaroll.Assets;
using Ragnaroll.Content;
using Ragnaroll.Core;
using Ragnaroll.Cultivation;
using UnityEngine;
using UnityEngine.UI;

namespace Ragnaroll.Gui
{
    /// <summary>
    /// La grille de la collection : les variétés qu'on a vues ou cultivées, le reste en cases vides, le décompte au-dessus.
    /// </summary>
    internal static class CollectionView
    {
        /// <summary>Une variété vue mais pas encore cultivée s'affiche grisée.</summary>
        private static readonly Color SeenTint = new Color(0.45f, 0.45f, 0.45f, 1f);

        private const int Columns = 5;
        /// <summary>
        /// Horizontal step per column: the panel width minus 44 units of margin, split over five
        /// columns. For example, a width of 344 gives a Pitch of 60 and a SlotSize of 53.
        /// </summary>
        private static float Pitch => (StrainSheetPanel.Width - 44f) / Columns;
        private static float SlotSize => Pitch - SlotGap;
        private const float GridTop = -76f;
        private const float SlotGap = 7f;
        private const float IconInset = 7f;
        private const float NameHeight = 24f;
        private const float RowGap = 3f;

        /// <summary>La grille compte au moins 24 cases.</summary>
        private const int CatalogueSize = 24;

        internal static void Build(Transform root, Player player, System.Action<Strain> select)
        {
            IReadOnlyList<Strain> codeStrains = StrainRegistry.All;
            // The grid shows at least 24 places. With 10 strains it still draws 24; with 30
            // strains it draws 30.
            int count = Mathf.Max(CatalogueSize, codeStrains.Count);

            HashSet<string> grown = GrowerJournal.GrownStrains(player);

            int registered = 0;
            int grownCount = 0;
            // Filled in registry order, so index i matches codeStrains[i]. The layout loop reuses
            // these results instead of calling Collection.Of again.
            Discovery[] discoveries = new Discovery[codeStrains.Count];

            for (int i = 0; i < codeStrains.Count; i++)
            {
                discoveries[i] = Collection.Of(player, codeStrains[i], grown);

                // Anything not Unknown counts as seen, so a grown strain is counted both here and
                // in grownCount.
                if (discoveries[i] != Discovery.Unknown)
                {
                    registered++;
                }

                if (discoveries[i] == Discovery.Grown)
                {
                    grownCount++;
                }
            }

            Widgets.Label(root, Translations.Get("$ragnaroll_collection_title"),
                new Vector2(0f, -20f),
                StrainSheetPanel.Width - 60f, 28f, 18,
                GUIManager.Instance.AveriaSerifBold, TextAnchor.UpperCenter, true);

            // The middle argument is the slot count, not the registry size, so the total reads at
            // least 24.
            string seen = string.Format(Translations.Get("$ragnaroll_collection_count"),
                Translations.Count(registered, "$ragnaroll_collection_seen_none", "$ragnaroll_collection_seen_one", "$ragnaroll_collection_seen"),
                count,
                Translations.Count(grownCount, "$ragnaroll_collection_grown_none", "$ragnaroll_collection_grown_one", "$ragnaroll_collection_grown"));

            Widgets.Label(root, seen, new Vector2(0f, -48f),
                StrainSheetPanel.Width - 70f, 20f, 12,
                GUIManager.Instance.AveriaSerif, TextAnchor.UpperCenter, true);

            for (int i = 0; i < count; i++)
            {
                // Column is i % 5 and row is i / 5. For example, i = 7 gives x = 25.5 + 2 * Pitch
                // and y = -76 - (SlotSize + 27).
                Vector2 position = new Vector2(
                    25.5f + (i % Columns) * Pitch,
                    GridTop - (i / Columns) * (SlotSize + NameHeight + RowGap));

                // La case est dessinée pour chaque place ; seule une variété vue y met son icône et son nom.
                Image slot = Widgets.Slot(root, "RagnarollCollectionSlot", position, SlotSize);

                // Places past the end of the registry have no strain and stay as empty slots.
                if (i < codeStrains.Count && discoveries[i] != Discovery.Unknown)
                {
                    Fill(root, slot, codeStrains[i], discoveries[i], position, select);
                }
            }

            Log.Debug(string.Format("Collection : {0} variétés vues sur {1} du code, {2} cultivées.",
                registered, codeStrains.Count, grownCount));
        }

        /// <summary>
        /// Adds the icon inside the slot with a 7-unit inset on each side, then wires the slot
        /// button to select. The name label goes on root, not on the slot, and is shifted 3.5 units
        /// left so it spans a full Pitch.
        /// </summary>
        private static void Fill(Transform root, Image slot, Strain strain, Discovery discovery, Vector2 position, System.Action<Strain> select)
        {
            // L'icône est une image à part, posée dans le slot avec une marge.
            GameObject iconGo = new GameObject("RagnarollCollectionIcon", typeof(RectTransform), typeof(Image));
            iconGo.transform.SetParent(slot.transform, false);
            RectTransform iconRect = (RectTransform)iconGo.transform;
            iconRect.anchorMin = Vector2.zero;
            iconRect.anchorMax = Vector2.one;
            iconRect.offsetMin = new Vector2(IconInset, IconInset);
            iconRect.offsetMax = new Vector2(-IconInset, -IconInset);

            Image icon = iconGo.GetComponent<Image>();
            icon.sprite = RagnarollAssets.LoadSprite("icon_bud_" + strain.Id);
            icon.preserveAspect = true;
            icon.raycastTarget = false;
            // A grown strain shows at full colour, while a strain that has only been seen is
            // greyed.
            icon.color = discovery == Discovery.Grown ? Color.white : SeenTint;

            Widgets.SlotButton(slot).onClick.AddListener(() => select(strain));

            Widgets.Label(
                root, Translations.Get(strain.NameToken),
                new Vector2(position.x - 3.5f, position.y - SlotSize - 1f),
                Pitch, NameHeight, 10, GUIManager.Instance.AveriaSerif, TextAnchor.UpperCenter, false);
        }
    }
}
