/*
 * Button base that moves its button transform between two local positions and drives an
 * Activatable target.
 */
using UnityEngine;

public abstract class Pressable : Interactable {

    public bool pressed;
    
    public Transform button;
    public Vector3 pressedPos = new Vector3(0, 0.11f, 0);
    public Vector3 standardPos = new Vector3(0, 0.2f, 0);

    [SerializeField] Activatable actObj;

    public Pressable tiedButton;

    public override void Interact(Transform interactor) {
        Pressed();
    }

    public virtual void Pressed() {

        pressed = true;
        button.localPosition = pressedPos;

        // With a tied button, the target activates only if the partner is already pressed, so the
        // second press of the pair triggers it. Releasing either button deactivates the target.
        if (tiedButton != null) {
            if (tiedButton.pressed) {
                actObj.Activate();
            }
        } else {
            actObj.Activate();
        }

        
    }

    public virtual void Released() {
        pressed = false;
        button.localPosition = standardPos;
        actObj.Deactivate();
    }

}
