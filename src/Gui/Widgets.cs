/*
 * Builds GUI widgets that copy their look from live game UI. Tabs clone the inventory page's
 * crafting tab, slots borrow the player grid cell's sprite and colours, and buttons take the
 * crafting tab's click sound. Each borrower reads InventoryGui.instance at call time and falls
 * back when it is absent: to a Jotunn GUIManager button, a cached sprite, or no sound. Two Harmony
 * field references reach ButtonTextColor's non-public rest colours so that a clone can copy them.
 * TopLeft gives bands and slots one positioning rule.
 */
using HarmonyLib;
using Jotunn.Managers;
using Jotunn.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Ragnaroll.Gui
{
    /*
     * Widgets that draw themselves like the game draws.
     *
     * Tabs are cloned from the crafting page's own tab and slots borrow the
     * player grid's cell, so the sprites and the colours come out right,
     * and what our code then owns is positions.
     */
    internal static class Widgets
    {
        internal const float ReferencePixelsPerUnit = 50.0f;

        static readonly Color BandColor = new Color(0f, 0f, 0f, 0.32f);
        private const string SlotSprite = "item_background";

        // The two rest colours ButtonTextColor keeps for its text and mesh
        // renderers.
        static readonly AccessTools.FieldRef<ButtonTextColor, Color> RestColor
            = AccessTools.FieldRefAccess<ButtonTextColor, Color>("m_defaultColor");
        static readonly AccessTools.FieldRef<ButtonTextColor, Color> RestMeshColor
            = AccessTools.FieldRefAccess<ButtonTextColor, Color>("m_defaultMeshColor");

        // ------------------------------------------------------------------
        // Text.
        // ------------------------------------------------------------------
        internal static GameObject Label(Transform parent, string text, Vector2 position, float width, float height, int fontSize, Font font, TextAnchor alignment, bool centered = false)
        {
            // The anchors and the pivot sit on the top edge, at the left or the centre. Position
            // is therefore measured from the parent's top, and for a centred label its x is the
            // label's centre.
            var pivot = centered ? new Vector2(0.5f, 1f) : new Vector2(0f, 1f);
            var label = GUIManager.Instance.CreateText(
                text, parent, pivot, pivot, position,
                font, fontSize, Color.white, true, Color.black,
                width, height, false);
            ((RectTransform)label.transform).pivot = pivot;
            // The alignment is set afterwards because CreateText is not given one.
            label.GetComponent<Text>().alignment = alignment;
            return label;
        }

        // ------------------------------------------------------------------
        // Tabs: clones of the crafting page's own tab.
        // ------------------------------------------------------------------
        internal static Button Tab(Transform parent, string text,
            Vector2 anchor, Vector2 center, float width, float height,
            bool selected, float rotation = 0f)
        {
            var template = InventoryGui.instance != null ? InventoryGui.instance.m_tabCraft : null;
            Button button;

            if (template == null)
            {
                // Only before the page has one to give - the title screen.
                button = GameButton(text, parent, anchor, center, width, height);
            }
            else
            {
                // The clone is made in the parent's space, and every rect value is then reset,
                // because the template's own layout does not apply here.
                var go = Object.Instantiate(template.gameObject, parent, false);
                go.name = "RagnarollTab";
                // Strips the cloned UIGamePad and its hint, so the clone carries none of the
                // crafting tab's gamepad shortcut.
                RemoveGamepadShortcut(go);
                go.SetActive(true);

                var rect = (RectTransform)go.transform;
                rect.anchorMin = rect.anchorMax = anchor;
                rect.pivot = new Vector2(0.5f, 0.5f);
                rect.sizeDelta = new Vector2(width, height);
                rect.anchoredPosition = center;
                rect.localScale = Vector3.one;

                button = go.GetComponent<Button>();
                // A fresh event replaces the copied one, so clicks on the clone run only the
                // listeners that callers add.
                button.onClick = new Button.ButtonClickedEvent();

                // The caption is a mesh child of someone else's authoring.
                var caption = go.GetComponentInChildren<TMP_Text>(true);
                if (caption != null)
                {
                    caption.text = text;
                }

                // Take the original tab's recorded rest colours rather than
                // whatever the clone's renderers held when it woke.
                var templateColor = template.GetComponent<ButtonTextColor>();
                var ours = go.GetComponent<ButtonTextColor>();
                if (templateColor != null && ours != null)
                {
                    RestColor(ours) = RestColor(templateColor);
                    RestMeshColor(ours) = RestMeshColor(templateColor);
                }
            }

            // Rotation lives on the RectTransform.
            ((RectTransform)button.transform).localRotation = Quaternion.Euler(0f, 0f, rotation);

            // A selected tab is made non-interactable, so it shows the disabled look and cannot be
            // clicked.
            button.interactable = !selected;
            return button;
        }

        private static void RemoveGamepadShortcut(GameObject tab)
        {
            var pad = tab.GetComponent<UIGamePad>();
            if (pad == null)
            {
                return;
            }

            // The hint goes only when it is a child of the tab itself.
            if (pad.m_hint != null
                && pad.m_hint.transform.IsChildOf(tab.transform)
                && pad.m_hint != tab)
            {
                // A hint that is the tab itself is never destroyed here, because destroying it
                // would destroy the clone.
                Object.DestroyImmediate(pad.m_hint);
            }
            // DestroyImmediate removes the component at once, before the caller activates the
            // clone in the same frame.
            Object.DestroyImmediate(pad);
        }

        // The band: one translucent field, anchored by its top-left corner.
        internal static void Band(Transform parent, Vector2 position, float width, float height)
        {
            var go = new GameObject("RagnarollBand", typeof(RectTransform), typeof(Image));
            go.transform.SetParent(parent, false);

            TopLeft((RectTransform)go.transform, position, width, height);

            var image = go.GetComponent<Image>();
            image.color = BandColor;
            // With raycastTarget off, clicks pass through the band to whatever lies beneath it.
            image.raycastTarget = false;
        }

        // ------------------------------------------------------------------
        // Game buttons
        // ------------------------------------------------------------------
        private static void Settle(GameObject button)
        {
            // Deactivating and then reactivating runs OnDisable and OnEnable on the button's
            // components, so they take up the change just made.
            button.SetActive(false);
            button.SetActive(true);
        }

        // The crafting tab's click, for widgets that play it themselves.
        internal static void PlayClick()
        {
            var sfx = TabSfx();
            if (sfx != null && sfx.m_sfxPrefab != null)
            {
                // The prefab is instantiated at the origin with no parent.
                Object.Instantiate(sfx.m_sfxPrefab);
            }
        }

        // The game's crafting tab's ButtonSfx.
        private static ButtonSfx TabSfx()
        {
            // This is null whenever the inventory UI or its crafting tab is absent, and callers
            // treat null as no sound.
            return InventoryGui.instance != null
                && InventoryGui.instance.m_tabCraft != null
                ? InventoryGui.instance.m_tabCraft.GetComponent<ButtonSfx>()
                : null;
        }

        // ------------------------------------------------------------------
        // Slots: the player grid's own cell.
        // ------------------------------------------------------------------
        internal static Image Slot(Transform parent, string name, Vector2 position, float size)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Image));
            go.transform.SetParent(parent, false);
            TopLeft((RectTransform)go.transform, position, size, size);

            var image = go.GetComponent<Image>();

            // The grid cell's backing, borrowed live; the cached sprite is
            // the fallback when there is no InventoryGui.
            var template = SlotTemplate();
            // The live look is copied only when the cell's target graphic is an Image. The colour
            // is the normal tint times the multiplier, which stands in for the ColorTint that a
            // bare Image never applies.
            if (template != null && template.targetGraphic is Image source)
            {
                image.sprite = source.sprite;
                image.type = source.type;
                image.color = template.colors.normalColor * template.colors.colorMultiplier;
                return image;
            }

            var sprite = PrefabManager.Cache.GetPrefab<Sprite>(SlotSprite);
            if (sprite != null)
            {
                image.sprite = sprite;
                image.type = Image.Type.Sliced;
            }
            // The fallback colour is the band's translucent black, whether or not the cached
            // sprite was found.
            image.color = BandColor;
            return image;
        }

        internal static Button SlotButton(Image slot)
        {
            var go = slot.gameObject;
            var wasActive = go.activeSelf;
            // Components added to an inactive object do not wake until it is activated.
            // Deactivating first means the Button's colours and the sfx prefabs are already set
            // when their Awake and OnEnable run.
            go.SetActive(false);

            var button = go.AddComponent<Button>();
            button.targetGraphic = slot;

            // The player grid's colour transition.
            var template = SlotTemplate();
            if (template != null)
            {
                button.transition = Selectable.Transition.ColorTint;
                button.colors = template.colors;
                // ColorTint multiplies the graphic's own colour. The slot's pre-tinted colour from
                // Slot is therefore reset to white so it is not tinted twice.
                slot.color = Color.white;
            }

            // The crafting tab's sounds.
            var sfx = TabSfx();
            if (sfx != null)
            {
                var ours = go.AddComponent<ButtonSfx>();
                ours.m_sfxPrefab = sfx.m_sfxPrefab;
                ours.m_sfxPrefabVibrationOnly = sfx.m_sfxPrefabVibrationOnly;
            }

            // Restores the earlier active state. A slot that was inactive stays inactive, and its
            // new components do not wake until it is shown.
            go.SetActive(wasActive);
            return button;
        }

        // ------------------------------------------------------------------
        // Helpers
        // ------------------------------------------------------------------
        internal static Button GameButton(string text, Transform parent,
            Vector2 anchor, Vector2 position, float width, float height)
        {
            var go = GUIManager.Instance.CreateButton(text, parent, anchor, anchor, position, width, height);

            // The click only; no sound on select.
            var sfx = go.GetComponent<ButtonSfx>();
            if (sfx != null)
            {
                // Only the select sound is removed; the click sound stays.
                sfx.m_selectSfxPrefab = null;
            }
            Settle(go);
            return go.GetComponent<Button>();
        }

        private static Selectable SlotTemplate()
        {
            var grid = InventoryGui.instance != null ? InventoryGui.instance.m_playerGrid : null;
            // This is null at any missing link (inventory UI, grid or element prefab), and Slot
            // and SlotButton then use their fallbacks.
            var prefab = grid != null ? grid.m_elementPrefab : null;
            return prefab != null ? prefab.GetComponent<Selectable>() : null;
        }

        private static void TopLeft(RectTransform rect, Vector2 position, float width, float height)
        {
            var corner = new Vector2(0f, 1f);
            rect.pivot = corner;
            rect.anchorMin = rect.anchorMax = corner;
            // With the pivot and anchors at the top-left, position (10, -20) puts the widget's
            // top-left corner 10 right of and 20 below the parent's top-left corner.
            rect.anchoredPosition = position;
            rect.sizeDelta = new Vector2(width, height);
        }
    }
}
