// Stand-in for TextMesh Pro (TMPro): a TMP_Text is a UI graphic holding its text, plain data;
// TextMeshProUGUI is the canvas flavour. Nothing is laid out or drawn.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
