// Stand-in for TextMesh Pro (TMPro): a TMP_Text is a UI graphic holding its text and font size,
// plain data; TextMeshProUGUI is the canvas flavour. Nothing is laid out or drawn.
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>Text drawn by TextMesh Pro: its string and font size (colour and enabled come from Graphic).</summary>
    public abstract class TMP_Text : Graphic
    {
        [UnityEngine.SerializeField]
        private string m_text = "";

        [UnityEngine.SerializeField]
        private float m_fontSize = 36f;

        /// <summary>Setting null stores an empty string.</summary>
        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }
    }

    /// <summary>TextMesh Pro text on a canvas.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
