/*
 * Wall button that moves along local z. A togglable button flips between pressed and released on
 * each interaction; other buttons release themselves releaseDelay seconds after a press.
 */
using UnityEngine;

public class PushButton : Pressable {

    public bool togglable;
    public float releaseDelay = 0.5f;

    private void Start() {
        // These assignments override the inherited inspector positions at Start.
        button = transform;
        pressedPos = new Vector3(0, 0, 0.1f);
        standardPos = new Vector3(0, 0, 0.4f);
    }

    public override void Interact(Transform interactor) {
        if(pressed && togglable) {
            Released();
        } else {
            Pressed();
        }   
    }

    public override void Pressed() {
        base.Pressed();

        if (!togglable) {
            Invoke("Released", releaseDelay);
        }
    }
}
