// Stand-in for Unity's uGUI (UnityEngine.UI) and the UI types of UnityEngine: RectTransform and
// Sprite. Components keep the state the game sets and reads back; nothing is laid out or drawn.
using UnityEngine.EventSystems;

namespace UnityEngine {
    public sealed class RectTransform : Transform {
        public enum Axis { Horizontal, Vertical }
        Vector2 sizeDeltaValue;
        /// <summary>With no anchors modelled, the size of the rectangle.</summary>
        public Vector2 sizeDelta { get => sizeDeltaValue; set => sizeDeltaValue = value; }
        public void SetSizeWithCurrentAnchors(Axis axis, float size) {
            if (axis == Axis.Horizontal) sizeDeltaValue.x = size; else sizeDeltaValue.y = size;
        }
    }

    public sealed class Sprite : Object {
        internal Sprite() { }
    }
}

namespace UnityEngine.UI {
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour { }
    public class Button : Selectable { }

    public class Toggle : Selectable {
        public bool isOn;
    }

    public class Slider : Selectable {
        float maxValueValue = 1, valueValue;
        public float maxValue { get => maxValueValue; set { maxValueValue = value; this.value = valueValue; } }
        /// <summary>Clamped to 0..maxValue, as Unity's Slider does with its default minValue.</summary>
        public float value {
            get => valueValue;
            set => valueValue = Mathf.Clamp(value, 0f, maxValueValue);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour {
        public virtual Color color { get; set; } = Color.white;
    }
    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic {
        public Sprite sprite;
    }

    public class Text : MaskableGraphic {
        public virtual string text { get; set; } = "";
    }
}
