// Stand-in for Unity's UI (UnityEngine, UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems):
// canvases, graphics, images, texts, buttons and sliders are serialized plain data; a slider clamps
// (and rounds, with whole numbers) its value, notifies its listeners and moves its fill and handle
// anchors; UnityEvents keep runtime listeners that an instantiated copy does not inherit;
// DefaultControls.CreateSlider builds a real slider hierarchy. Nothing is drawn or laid out.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }

    public enum HorizontalWrapMode
    {
        Wrap,
        Overflow
    }

    public enum VerticalWrapMode
    {
        Truncate,
        Overflow
    }

    /// <summary>A font is its name.</summary>
    public class Font : Object
    {
        public Font()
        {
            name = "";
        }

        public Font(string name)
        {
            this.name = name;
        }
    }

    /// <summary>The root of a UI tree: render mode and sorting order, plain data.</summary>
    public class Canvas : Behaviour
    {
        [SerializeField]
        private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;

        [SerializeField]
        private int m_SortingOrder;

        public RenderMode renderMode
        {
            get { return m_RenderMode; }
            set { m_RenderMode = value; }
        }

        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// The listeners added at run time. They are not serialized, so a copy made by Instantiate
    /// starts with none, as in Unity. Invoke calls the listeners present when it starts, in the
    /// order they were added.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized]
        private List<Delegate> m_Calls;

        private List<Delegate> Calls
        {
            get
            {
                if (m_Calls == null)
                {
                    m_Calls = new List<Delegate>();
                }
                return m_Calls;
            }
        }

        protected void AddCall(Delegate call)
        {
            if (call == null)
            {
                throw new ArgumentNullException("call");
            }
            Calls.Add(call);
        }

        protected void RemoveCall(Delegate call)
        {
            if (call == null)
            {
                return;
            }
            Calls.RemoveAll(existing => existing.Equals(call));
        }

        protected Delegate[] Snapshot()
        {
            return Calls.ToArray();
        }

        public void RemoveAllListeners()
        {
            Calls.Clear();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction call)
        {
            RemoveCall(call);
        }

        public void Invoke()
        {
            foreach (Delegate call in Snapshot())
            {
                ((UnityAction)call)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            RemoveCall(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in Snapshot())
            {
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    /// <summary>Base of the UI components: IsActive is enabled and active in the hierarchy.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return enabled && gameObject != null && gameObject.activeInHierarchy;
        }
    }

    /// <summary>The input hub. current is the most recently enabled one still enabled, or what was set.</summary>
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        private void OnEnable()
        {
            if (current == null)
            {
                current = this;
            }
        }

        private void OnDisable()
        {
            if (current == this)
            {
                current = null;
            }
        }
    }

    public abstract class AbstractEventData
    {
        private bool m_Used;

        public virtual bool used
        {
            get { return m_Used; }
        }

        public virtual void Use()
        {
            m_Used = true;
        }

        public virtual void Reset()
        {
            m_Used = false;
        }
    }

    /// <summary>Event data for UI events; the EventSystem may be null.</summary>
    public class BaseEventData : AbstractEventData
    {
        private readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }

        public EventSystem eventSystem
        {
            get { return m_EventSystem; }
        }
    }

    /// <summary>Event data for pointer events; the EventSystem may be null.</summary>
    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left,
            Right,
            Middle
        }

        public PointerEventData(EventSystem eventSystem)
            : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }

        public InputButton button { get; set; }
    }
}

namespace UnityEngine.UI
{
    /// <summary>Something drawn on a canvas: a colour and whether it catches pointer events.</summary>
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField]
        private Color m_Color = new Color(1f, 1f, 1f, 1f);

        [SerializeField]
        private bool m_RaycastTarget = true;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        /// <summary>The GameObject's RectTransform (null if it has a plain Transform).</summary>
        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    /// <summary>
    /// A sprite drawn on a canvas, plain data. fillAmount is kept within [0, 1].
    /// </summary>
    public class Image : Graphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        public enum FillMethod
        {
            Horizontal,
            Vertical,
            Radial90,
            Radial180,
            Radial360
        }

        public enum OriginHorizontal
        {
            Left,
            Right
        }

        public enum OriginVertical
        {
            Bottom,
            Top
        }

        [SerializeField]
        private Sprite m_Sprite;

        [SerializeField]
        private Type m_Type = Type.Simple;

        [SerializeField]
        private FillMethod m_FillMethod = FillMethod.Radial360;

        [SerializeField]
        private int m_FillOrigin;

        [SerializeField]
        private float m_FillAmount = 1f;

        [SerializeField]
        private bool m_PreserveAspect;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public Type type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        public FillMethod fillMethod
        {
            get { return m_FillMethod; }
            set { m_FillMethod = value; }
        }

        public int fillOrigin
        {
            get { return m_FillOrigin; }
            set { m_FillOrigin = value; }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Math.Max(0f, Math.Min(1f, value)); }
        }

        public bool preserveAspect
        {
            get { return m_PreserveAspect; }
            set { m_PreserveAspect = value; }
        }
    }

    /// <summary>A legacy UI text, plain data.</summary>
    public class Text : Graphic
    {
        [SerializeField]
        private string m_Text = "";

        [SerializeField]
        private Font m_Font;

        [SerializeField]
        private int m_FontSize = 14;

        [SerializeField]
        private FontStyle m_FontStyle = FontStyle.Normal;

        [SerializeField]
        private TextAnchor m_Alignment = TextAnchor.UpperLeft;

        [SerializeField]
        private HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;

        [SerializeField]
        private VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;

        /// <summary>Setting null stores an empty string.</summary>
        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public Font font
        {
            get { return m_Font; }
            set { m_Font = value; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        public FontStyle fontStyle
        {
            get { return m_FontStyle; }
            set { m_FontStyle = value; }
        }

        public TextAnchor alignment
        {
            get { return m_Alignment; }
            set { m_Alignment = value; }
        }

        public HorizontalWrapMode horizontalOverflow
        {
            get { return m_HorizontalOverflow; }
            set { m_HorizontalOverflow = value; }
        }

        public VerticalWrapMode verticalOverflow
        {
            get { return m_VerticalOverflow; }
            set { m_VerticalOverflow = value; }
        }
    }

    /// <summary>A drop shadow behind a graphic, plain data.</summary>
    public class Shadow : UIBehaviour
    {
        [SerializeField]
        private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

        [SerializeField]
        private Vector2 m_EffectDistance = new Vector2(1f, -1f);

        [SerializeField]
        private bool m_UseGraphicAlpha = true;

        public Color effectColor
        {
            get { return m_EffectColor; }
            set { m_EffectColor = value; }
        }

        public Vector2 effectDistance
        {
            get { return m_EffectDistance; }
            set { m_EffectDistance = value; }
        }

        public bool useGraphicAlpha
        {
            get { return m_UseGraphicAlpha; }
            set { m_UseGraphicAlpha = value; }
        }
    }

    /// <summary>A shadow drawn on all four sides: an outline.</summary>
    public class Outline : Shadow
    {
    }

    /// <summary>The tints of a selectable in each of its states.</summary>
    [Serializable]
    public struct ColorBlock
    {
        [SerializeField]
        private Color m_NormalColor;

        [SerializeField]
        private Color m_HighlightedColor;

        [SerializeField]
        private Color m_PressedColor;

        [SerializeField]
        private Color m_SelectedColor;

        [SerializeField]
        private Color m_DisabledColor;

        [SerializeField]
        private float m_ColorMultiplier;

        [SerializeField]
        private float m_FadeDuration;

        public Color normalColor
        {
            get { return m_NormalColor; }
            set { m_NormalColor = value; }
        }

        public Color highlightedColor
        {
            get { return m_HighlightedColor; }
            set { m_HighlightedColor = value; }
        }

        public Color pressedColor
        {
            get { return m_PressedColor; }
            set { m_PressedColor = value; }
        }

        public Color selectedColor
        {
            get { return m_SelectedColor; }
            set { m_SelectedColor = value; }
        }

        public Color disabledColor
        {
            get { return m_DisabledColor; }
            set { m_DisabledColor = value; }
        }

        public float colorMultiplier
        {
            get { return m_ColorMultiplier; }
            set { m_ColorMultiplier = value; }
        }

        public float fadeDuration
        {
            get { return m_FadeDuration; }
            set { m_FadeDuration = value; }
        }

        /// <summary>White at rest, a little darker when highlighted, pressed or selected, half-transparent grey when disabled.</summary>
        public static ColorBlock defaultColorBlock
        {
            get
            {
                ColorBlock block = new ColorBlock();
                block.m_NormalColor = new Color(1f, 1f, 1f, 1f);
                block.m_HighlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f);
                block.m_PressedColor = new Color(0.78f, 0.78f, 0.78f, 1f);
                block.m_SelectedColor = new Color(0.96f, 0.96f, 0.96f, 1f);
                block.m_DisabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f);
                block.m_ColorMultiplier = 1f;
                block.m_FadeDuration = 0.1f;
                return block;
            }
        }
    }

    /// <summary>Something the player can select: interactable, its transition, colours and target graphic.</summary>
    public class Selectable : UIBehaviour
    {
        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation
        }

        [SerializeField]
        private bool m_Interactable = true;

        [SerializeField]
        private Transition m_Transition = Transition.ColorTint;

        [SerializeField]
        private ColorBlock m_Colors = ColorBlock.defaultColorBlock;

        [SerializeField]
        private Graphic m_TargetGraphic;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public Transition transition
        {
            get { return m_Transition; }
            set { m_Transition = value; }
        }

        public ColorBlock colors
        {
            get { return m_Colors; }
            set { m_Colors = value; }
        }

        public Graphic targetGraphic
        {
            get { return m_TargetGraphic; }
            set { m_TargetGraphic = value; }
        }

        public virtual bool IsInteractable()
        {
            return m_Interactable;
        }
    }

    /// <summary>A button: its onClick event (tests raise it with onClick.Invoke()).</summary>
    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField]
        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get
            {
                if (m_OnClick == null)
                {
                    m_OnClick = new ButtonClickedEvent();
                }
                return m_OnClick;
            }
            set { m_OnClick = value; }
        }
    }

    /// <summary>
    /// A slider between minValue and maxValue. value is clamped to the range and, with
    /// wholeNumbers, rounded (halves to even); a change notifies onValueChanged unless made with
    /// SetValueWithoutNotify. Changing the range or wholeNumbers re-applies them to the value (and
    /// notifies a change). The fill rect's anchors and the handle's follow the normalized value
    /// along the slider's direction.
    /// </summary>
    public class Slider : Selectable
    {
        public enum Direction
        {
            LeftToRight,
            RightToLeft,
            BottomToTop,
            TopToBottom
        }

        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField]
        private RectTransform m_FillRect;

        [SerializeField]
        private RectTransform m_HandleRect;

        [SerializeField]
        private Direction m_Direction = Direction.LeftToRight;

        [SerializeField]
        private float m_MinValue;

        [SerializeField]
        private float m_MaxValue = 1f;

        [SerializeField]
        private bool m_WholeNumbers;

        [SerializeField]
        private float m_Value;

        [SerializeField]
        private SliderEvent m_OnValueChanged = new SliderEvent();

        public RectTransform fillRect
        {
            get { return m_FillRect; }
            set
            {
                m_FillRect = value;
                UpdateVisuals();
            }
        }

        public RectTransform handleRect
        {
            get { return m_HandleRect; }
            set
            {
                m_HandleRect = value;
                UpdateVisuals();
            }
        }

        public Direction direction
        {
            get { return m_Direction; }
            set
            {
                m_Direction = value;
                UpdateVisuals();
            }
        }

        public float minValue
        {
            get { return m_MinValue; }
            set
            {
                if (m_MinValue == value)
                {
                    return;
                }
                m_MinValue = value;
                Set(m_Value, true);
                UpdateVisuals();
            }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set
            {
                if (m_MaxValue == value)
                {
                    return;
                }
                m_MaxValue = value;
                Set(m_Value, true);
                UpdateVisuals();
            }
        }

        public bool wholeNumbers
        {
            get { return m_WholeNumbers; }
            set
            {
                if (m_WholeNumbers == value)
                {
                    return;
                }
                m_WholeNumbers = value;
                Set(m_Value, true);
                UpdateVisuals();
            }
        }

        public virtual float value
        {
            get { return m_WholeNumbers ? RoundHalfEven(m_Value) : m_Value; }
            set { Set(value, true); }
        }

        /// <summary>The value as a fraction of the range: 0 at minValue, 1 at maxValue (0 for an empty range).</summary>
        public float normalizedValue
        {
            get
            {
                if (Math.Abs(m_MaxValue - m_MinValue) < 1e-6f)
                {
                    return 0f;
                }
                float t = (this.value - m_MinValue) / (m_MaxValue - m_MinValue);
                return Math.Max(0f, Math.Min(1f, t));
            }
            set
            {
                float t = Math.Max(0f, Math.Min(1f, value));
                this.value = m_MinValue + (m_MaxValue - m_MinValue) * t;
            }
        }

        public SliderEvent onValueChanged
        {
            get
            {
                if (m_OnValueChanged == null)
                {
                    m_OnValueChanged = new SliderEvent();
                }
                return m_OnValueChanged;
            }
            set { m_OnValueChanged = value; }
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            float clamped = Clamp(input);
            if (m_Value == clamped)
            {
                return;
            }
            m_Value = clamped;
            UpdateVisuals();
            if (sendCallback)
            {
                onValueChanged.Invoke(clamped);
            }
        }

        private float Clamp(float input)
        {
            float result = input;
            if (result < m_MinValue)
            {
                result = m_MinValue;
            }
            else if (result > m_MaxValue)
            {
                result = m_MaxValue;
            }
            return m_WholeNumbers ? RoundHalfEven(result) : result;
        }

        private static float RoundHalfEven(float x)
        {
            return (float)Math.Round(x, MidpointRounding.ToEven);
        }

        private void UpdateVisuals()
        {
            bool vertical = m_Direction == Direction.BottomToTop || m_Direction == Direction.TopToBottom;
            bool reversed = m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;
            float t = normalizedValue;

            if (m_FillRect != null)
            {
                Vector2 min = new Vector2(0f, 0f);
                Vector2 max = new Vector2(1f, 1f);
                if (vertical)
                {
                    if (reversed)
                    {
                        min.y = 1f - t;
                    }
                    else
                    {
                        max.y = t;
                    }
                }
                else
                {
                    if (reversed)
                    {
                        min.x = 1f - t;
                    }
                    else
                    {
                        max.x = t;
                    }
                }
                m_FillRect.anchorMin = min;
                m_FillRect.anchorMax = max;
            }

            if (m_HandleRect != null)
            {
                float at = reversed ? 1f - t : t;
                Vector2 min = new Vector2(0f, 0f);
                Vector2 max = new Vector2(1f, 1f);
                if (vertical)
                {
                    min.y = at;
                    max.y = at;
                }
                else
                {
                    min.x = at;
                    max.x = at;
                }
                m_HandleRect.anchorMin = min;
                m_HandleRect.anchorMax = max;
            }
        }
    }

    /// <summary>How a canvas scales its content, plain data.</summary>
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize
        }

        [SerializeField]
        private ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;

        [SerializeField]
        private float m_ScaleFactor = 1f;

        [SerializeField]
        private float m_ReferencePixelsPerUnit = 100f;

        public ScaleMode uiScaleMode
        {
            get { return m_UiScaleMode; }
            set { m_UiScaleMode = value; }
        }

        /// <summary>Kept above a small positive minimum, as a scale must be.</summary>
        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = Math.Max(0.01f, value); }
        }

        public float referencePixelsPerUnit
        {
            get { return m_ReferencePixelsPerUnit; }
            set { m_ReferencePixelsPerUnit = value; }
        }
    }

    /// <summary>Lets a canvas's graphics receive pointer events; no state of its own.</summary>
    public class GraphicRaycaster : UIBehaviour
    {
    }

    /// <summary>Builds the standard controls from a set of sprites.</summary>
    public static class DefaultControls
    {
        /// <summary>The sprites the standard controls are drawn with.</summary>
        public struct Resources
        {
            public Sprite standard;
            public Sprite background;
            public Sprite inputField;
            public Sprite knob;
            public Sprite checkmark;
            public Sprite dropdown;
            public Sprite mask;
        }

        private const float SliderWidth = 160f;
        private const float SliderHeight = 20f;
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
            rootRect.sizeDelta = new Vector2(SliderWidth, SliderHeight);

            GameObject background = Child("Background", rootRect, true);
            Stretch((RectTransform)background.transform, new Vector2(0f, 0.25f), new Vector2(1f, 0.75f), 0f);
            Image backgroundImage = background.GetComponent<Image>();
            backgroundImage.sprite = resources.background;
            backgroundImage.type = Image.Type.Sliced;

            GameObject fillArea = Child("Fill Area", rootRect, false);
            RectTransform fillAreaRect = (RectTransform)fillArea.transform;
            Stretch(fillAreaRect, new Vector2(0f, 0.25f), new Vector2(1f, 0.75f), HandleWidth / 2f);

            GameObject fill = Child("Fill", fillAreaRect, true);
            RectTransform fillRect = (RectTransform)fill.transform;
            Stretch(fillRect, new Vector2(0f, 0f), new Vector2(0f, 1f), 0f);
            Image fillImage = fill.GetComponent<Image>();
            fillImage.sprite = resources.standard;
            fillImage.type = Image.Type.Sliced;

            GameObject handleArea = Child("Handle Slide Area", rootRect, false);
            RectTransform handleAreaRect = (RectTransform)handleArea.transform;
            Stretch(handleAreaRect, new Vector2(0f, 0f), new Vector2(1f, 1f), HandleWidth / 2f);

            GameObject handle = Child("Handle", handleAreaRect, true);
            RectTransform handleRect = (RectTransform)handle.transform;
            handleRect.anchorMin = new Vector2(0f, 0f);
            handleRect.anchorMax = new Vector2(0f, 1f);
            handleRect.pivot = new Vector2(0.5f, 0.5f);
            handleRect.anchoredPosition = new Vector2(0f, 0f);
            handleRect.sizeDelta = new Vector2(HandleWidth, 0f);
            Image handleImage = handle.GetComponent<Image>();
            handleImage.sprite = resources.knob;

            Slider slider = root.GetComponent<Slider>();
            slider.fillRect = fillRect;
            slider.handleRect = handleRect;
            slider.targetGraphic = handleImage;
            slider.direction = Slider.Direction.LeftToRight;
            return root;
        }

        // A child of parent with a RectTransform (and an Image when asked), on parent's layer.
        private static GameObject Child(string name, RectTransform parent, bool withImage)
        {
            GameObject go = withImage
                ? new GameObject(name, typeof(RectTransform), typeof(Image))
                : new GameObject(name, typeof(RectTransform));
            go.layer = parent.gameObject.layer;
            go.transform.SetParent(parent, false);
            return go;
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
