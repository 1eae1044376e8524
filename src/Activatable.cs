/*
 * Shared on/off state for puzzle targets. When stayActive is set, a later Deactivate leaves
 * activated true.
 */
using UnityEngine;

public abstract class Activatable : MonoBehaviour {

    public bool activated;
    public bool stayActive;

    public virtual void Activate() {
        activated = true;
    }

    public virtual void Deactivate() {
        if (!stayActive) {
            activated = false;
        }
    }
}
