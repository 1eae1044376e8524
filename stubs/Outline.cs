// Stand-in for the Quick Outline asset's Outline component (global namespace): its colour and
// enabled state; nothing is drawn.
using UnityEngine;

public class Outline : MonoBehaviour {
    Color outlineColor = Color.white;
    public Color OutlineColor { get => outlineColor; set => outlineColor = value; }
}
