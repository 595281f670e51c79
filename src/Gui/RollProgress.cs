using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Ragnaroll.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Ragnaroll.Gui
{
    /// <summary>
    /// Un filet d'orange sur la case qu'on roule : le temps de rouler se lit sur l'article, pas à côté.
    ///
    /// Le filet est posé sur l'icône de la case des feuilles et rempli selon l'avancement du roulage.
    /// </summary>
    internal static class RollProgress
    {
        /// <summary>Un peu de transparence, pour garder l'icône lisible sous le filet.</summary>
        private const float Alpha = 0.85f;

        /// <summary>La liste des cases est privée : on y accède par réflexion, une seule fois.</summary>
        private static AccessTools.FieldRef<InventoryGrid, List<InventoryElement>> s_elements;
        private static bool s_resolved;

        private static Image s_fill;
        private static InventoryElement s_element;

        internal static void Resolve()
        {
            // Resolution is attempted only once; a failure is not retried and leaves the feature
            // off.
            if (s_resolved)
            {
                return;
            }

            s_resolved = true;

            try
            {
                FieldInfo field = AccessTools.Field(typeof(InventoryGrid), "m_elements");
                // The field type is checked so that the typed field reference matches.
                if (field != null && field.FieldType == typeof(List<InventoryElement>))
                {
                    s_elements = AccessTools.FieldRefAccess<InventoryGrid, List<InventoryElement>>(field);
                }
            }
            catch (Exception e)
            {
                Log.Error(string.Format("InventoryGrid : accès aux cases impossible : {0}", e));
                s_elements = null;
            }

            if (s_elements == null)
            {
                Log.Error("InventoryGrid a changé : un roulage en cours ne se verra pas sur la case des feuilles.");
            }
        }

        /// <param name="progress">Avancement du roulage, de 0 à 1.</param>
        internal static void Show(InventoryGui gui, Inventory inventory, ItemDrop.ItemData papers, float progress)
        {
            // The slot is found from the papers' grid position. If no slot or icon is found, the
            // overlay is removed.
            InventoryElement element = ElementAt(gui.m_playerGrid, inventory, papers.m_gridPos);
            if (element == null || element.m_icon == null)
            {
                Hide();
                return;
            }

            // A new overlay is built when none exists or when the papers are now in a different
            // slot.
            if (s_fill == null || s_element != element)
            {
                Create(gui, element);
            }

            // The sprite is copied on every call so the fill follows any change to the icon.
            s_fill.sprite = element.m_icon.sprite;
            // Out-of-range progress is clamped. For example, 1.3 shows a full fill and -0.2 an
            // empty one.
            s_fill.fillAmount = Mathf.Clamp01(progress);
        }

        internal static void Hide()
        {
            if (s_fill != null)
            {
                // Destroy takes effect at the end of the frame, but the references are cleared now
                // so the next Show builds a fresh overlay.
                UnityEngine.Object.Destroy(s_fill.gameObject);
            }

            s_fill = null;
            s_element = null;
        }

        private static InventoryElement ElementAt(InventoryGrid grid, Inventory inventory, Vector2i pos)
        {
            if (s_elements == null || grid == null)
            {
                return null;
            }

            List<InventoryElement> all = s_elements(grid);
            int width = inventory.GetWidth();

            if (all == null || pos.x < 0 || pos.y < 0 || pos.x >= width)
            {
                return null;
            }

            // Row-major index: for example, width 8 and position (3, 2) give index 19.
            int index = pos.y * width + pos.x;

            return index < all.Count ? all[index] : null;
        }

        private static void Create(InventoryGui gui, InventoryElement element)
        {
            // Any earlier overlay is removed first, so at most one exists at a time.
            Hide();

            // Le filet reprend la découpe de l'icône et monte du bas de la case.
            Image icon = element.m_icon;
            GameObject holder = new GameObject("RagnarollRollProgress", typeof(RectTransform), typeof(Image))
            {
                layer = icon.gameObject.layer
            };

            RectTransform rect = (RectTransform)holder.transform;
            // The overlay is parented without keeping world position. With stretched anchors and
            // zero offsets it covers the icon exactly.
            rect.SetParent(icon.rectTransform, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;

            Image fill = holder.GetComponent<Image>();
            fill.raycastTarget = false;
            fill.preserveAspect = icon.preserveAspect;
            // A vertical fill from the bottom grows upward as fillAmount goes from 0 to 1.
            fill.type = Image.Type.Filled;
            fill.fillMethod = Image.FillMethod.Vertical;
            fill.fillOrigin = (int)Image.OriginVertical.Bottom;
            fill.fillAmount = 0f;
            // The tint is read once, when the overlay is created.
            fill.color = Tint(gui);

            s_fill = fill;
            s_element = element;
        }

        /// <summary>La couleur de la barre de fabrication de l'inventaire, avec la transparence du filet.</summary>
        private static Color Tint(InventoryGui gui)
        {
            GuiBar bar = gui.m_craftProgressBar;
            Image orange = bar != null && bar.m_bar != null ? bar.m_bar.GetComponent<Image>() : null;

            // The fallback orange is used when the craft bar or its Image is missing; either way
            // the filet's alpha is applied.
            Color color = orange != null ? orange.color : BarOrange;
            color.a = Alpha;

            return color;
        }

        /// <summary>L'orange de repli, si la barre de fabrication est introuvable.</summary>
        private static readonly Color BarOrange = new Color(1f, 0.71f, 0.36f);
    }
}
