// Stand-in for TextMesh Pro (TMPro): the UI text component's text and colour; nothing is drawn.
using UnityEngine.UI;

namespace TMPro {
    public abstract class TMP_Text : MaskableGraphic {
        public virtual string text { get; set; } = "";
    }
    public class TextMeshProUGUI : TMP_Text { }
}
