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
    public class Selectable : UIBehaviour {
        public bool interactable = true;
    }
    public class Button : Selectable { }

    public class Toggle : Selectable {
        public bool isOn;
    }

    public class Slider : Selectable {
        float minValueValue, maxValueValue = 1, valueValue;
        bool wholeNumbersValue;
        public float minValue { get => minValueValue; set { minValueValue = value; this.value = valueValue; } }
        public float maxValue { get => maxValueValue; set { maxValueValue = value; this.value = valueValue; } }
        public bool wholeNumbers { get => wholeNumbersValue; set { wholeNumbersValue = value; this.value = valueValue; } }
        /// <summary>Clamped to minValue..maxValue and rounded when wholeNumbers, as Unity's Slider does.</summary>
        public float value {
            get => wholeNumbersValue ? Mathf.Round(valueValue) : valueValue;
            set {
                float v = Mathf.Clamp(value, minValueValue, maxValueValue);
                valueValue = wholeNumbersValue ? Mathf.Round(v) : v;
            }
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
