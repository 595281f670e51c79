using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Jotunn.Managers;

namespace Ragnaroll.Gui
{
    /// <summary>
    /// Curseur à nombres entiers, bâti sur les contrôles par défaut et habillé au style Valheim de Jotunn.
    /// </summary>
    internal static class SliderFactory
    {
        /// <summary>Débord de la poignée, ajouté à la hauteur du curseur.</summary>
        private const float KnobOverhang = 4f;

        /// <summary>
        /// Crée le curseur à nombres entiers, le pose sous parent et le taille. La valeur initiale est posée
        /// sans prévenir les listeners ; onValueChanged n'est ajouté que s'il est donné.
        /// </summary>
        internal static Slider Create(Transform parent, string name, int min, int max, int value,
            float width, float height, UnityAction<float> onValueChanged)
        {
            GameObject sliderObject = DefaultControls.CreateSlider(GUIManager.Instance.ValheimControlResources);
            if (sliderObject == null)
            {
                // Callers must handle a null result.
                return null;
            }

            sliderObject.name = name;

            RectTransform rect = (RectTransform)sliderObject.transform;
            // The slider is parented without keeping world position, so its size and position are
            // local to the parent.
            rect.SetParent(parent, false);
            rect.sizeDelta = new Vector2(width, height);

            Slider slider = sliderObject.GetComponent<Slider>();
            // Whole numbers are turned on before the bounds and value are set, so the initial
            // value snaps to an integer.
            slider.wholeNumbers = true;
            slider.minValue = min;
            slider.maxValue = max;
            // The listener is also added afterwards, so the initial value never triggers it.
            slider.SetValueWithoutNotify(value);

            // The style receives (height + 4, 4). For example, a height of 20 gives (24, 4).
            GUIManager.Instance.ApplySliderStyle(slider, new Vector2(height + KnobOverhang, KnobOverhang));

            if (onValueChanged != null)
            {
                slider.onValueChanged.AddListener(onValueChanged);
            }

            return slider;
        }
    }
}
