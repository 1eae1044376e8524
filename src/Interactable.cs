/*
 * Base for objects the player can interact with. Hovering toggles a red outline when an Outline
 * component is present, and the default Interact clears that highlight.
 */
using UnityEngine;
using UnityEngine.Events;

public class Interactable : MonoBehaviour {

    public string promptText;

    Outline outline;

    void Start() {
        outline = GetComponent<Outline>();
    }

    public virtual void Interact(Transform interactor) {
        Hover(false);
    }

    public virtual void Hover(bool hovering) {
        // The outline is looked up again on each hover, so an Outline added after Start is still
        // found.
        outline = GetComponent<Outline>();

        if (outline) {
            outline.OutlineColor = Color.red;
            outline.enabled = hovering;
        }
    }

}
