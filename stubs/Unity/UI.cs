// Stand-in for Unity's UI (UnityEngine, UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems):
// canvases, graphics, images, texts, buttons and sliders are serialized plain data; a slider clamps
// (and rounds, with whole numbers) its value and notifies its listeners; UnityEvents keep runtime
// listeners that an instantiated copy does not inherit; DefaultControls.CreateSlider builds a real
// slider hierarchy. Nothing is drawn or laid out.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter
    }

    public class Font : Object
    {
        public Font(string name)
        {
            this.name = name;
        }
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    // The listeners are added at run time and not serialized, so a copy made by Instantiate starts
    // with none. Invoke calls those present when it starts, in the order they were added.
    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] private readonly List<UnityAction> m_Calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => m_Calls.Add(call);

        public void Invoke()
        {
            foreach (UnityAction call in m_Calls.ToArray()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] private readonly List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => m_Calls.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in m_Calls.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IDeselectHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public class EventSystem : MonoBehaviour
    {
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem)
            : base(eventSystem)
        {
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;

        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Filled
        }

        public enum FillMethod
        {
            Vertical
        }

        public enum OriginVertical
        {
            Bottom
        }

        public Sprite sprite;
        public Type type;
        public FillMethod fillMethod;
        public int fillOrigin;
        public float fillAmount = 1f;
        public bool preserveAspect;
    }

    public class Text : Graphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
        public TextAnchor alignment;
    }

    public class Shadow : MonoBehaviour
    {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance = new Vector2(1f, -1f);
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public float colorMultiplier;
    }

    public class Selectable : MonoBehaviour
    {
        public enum Transition
        {
            ColorTint
        }

        public bool interactable = true;
        public Transition transition;
        public ColorBlock colors;
        public Graphic targetGraphic;
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    // value is clamped to [minValue, maxValue] and, with wholeNumbers, rounded (halves to even); a
    // change notifies onValueChanged unless made with SetValueWithoutNotify.
    public class Slider : Selectable
    {
        public RectTransform fillRect;
        public RectTransform handleRect;
        public float minValue;
        public float maxValue = 1f;
        public bool wholeNumbers;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        [SerializeField] private float m_Value;

        public float value
        {
            get => Clamp(m_Value);
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool notify)
        {
            float clamped = Clamp(input);
            if (value == clamped) return;
            m_Value = clamped;
            if (notify) onValueChanged.Invoke(clamped);
        }

        private float Clamp(float input)
        {
            float clamped = Mathf.Clamp(input, minValue, maxValue);
            return wholeNumbers ? Mathf.Round(clamped) : clamped;
        }
    }

    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize
        }

        public ScaleMode uiScaleMode;
        public float scaleFactor = 1f;
        public float referencePixelsPerUnit = 100f;
    }

    public class GraphicRaycaster : MonoBehaviour
    {
    }

    public static class DefaultControls
    {
        public struct Resources
        {
            public Sprite standard;
            public Sprite background;
            public Sprite knob;
        }

        private const float HandleWidth = 20f;

        /// <summary>
        /// A "Slider" (RectTransform and Slider, 160 x 20) holding "Background" (the background
        /// sprite, sliced, over the middle half of the height), "Fill Area/Fill" (the standard
        /// sprite, sliced) and "Handle Slide Area/Handle" (the knob sprite, 20 wide). The two areas
        /// are inset by half a handle at each end so the handle's centre spans the track. The
        /// slider's fillRect, handleRect and targetGraphic (the handle's Image) are wired.
        /// </summary>
        public static GameObject CreateSlider(Resources resources)
        {
            GameObject root = new GameObject("Slider", typeof(RectTransform), typeof(Slider));
            RectTransform rootRect = (RectTransform)root.transform;
            rootRect.sizeDelta = new Vector2(160f, 20f);

            RectTransform background = Child("Background", rootRect, true);
            Stretch(background, new Vector2(0f, 0.25f), new Vector2(1f, 0.75f), 0f);
            Image backgroundImage = background.GetComponent<Image>();
            backgroundImage.sprite = resources.background;
            backgroundImage.type = Image.Type.Sliced;

            RectTransform fillArea = Child("Fill Area", rootRect, false);
            Stretch(fillArea, new Vector2(0f, 0.25f), new Vector2(1f, 0.75f), HandleWidth / 2f);

            RectTransform fill = Child("Fill", fillArea, true);
            Stretch(fill, new Vector2(0f, 0f), new Vector2(0f, 1f), 0f);
            Image fillImage = fill.GetComponent<Image>();
            fillImage.sprite = resources.standard;
            fillImage.type = Image.Type.Sliced;

            RectTransform handleArea = Child("Handle Slide Area", rootRect, false);
            Stretch(handleArea, new Vector2(0f, 0f), new Vector2(1f, 1f), HandleWidth / 2f);

            RectTransform handle = Child("Handle", handleArea, true);
            handle.anchorMin = new Vector2(0f, 0f);
            handle.anchorMax = new Vector2(0f, 1f);
            handle.pivot = new Vector2(0.5f, 0.5f);
            handle.anchoredPosition = new Vector2(0f, 0f);
            handle.sizeDelta = new Vector2(HandleWidth, 0f);
            Image handleImage = handle.GetComponent<Image>();
            handleImage.sprite = resources.knob;

            Slider slider = root.GetComponent<Slider>();
            slider.fillRect = fill;
            slider.handleRect = handle;
            slider.targetGraphic = handleImage;
            return root;
        }

        // A child of parent with a RectTransform (and an Image when asked), on parent's layer.
        private static RectTransform Child(string name, RectTransform parent, bool withImage)
        {
            GameObject go = withImage
                ? new GameObject(name, typeof(RectTransform), typeof(Image))
                : new GameObject(name, typeof(RectTransform));
            go.layer = parent.gameObject.layer;
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        private static void Stretch(RectTransform rect, Vector2 anchorMin, Vector2 anchorMax, float horizontalInset)
        {
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.offsetMin = new Vector2(horizontalInset, 0f);
            rect.offsetMax = new Vector2(-horizontalInset, 0f);
        }
    }
}
