/*
 * Each LateUpdate, this object copies only the yaw of the main camera found in Awake, so it stays
 * upright and faces the same way.
 */
using UnityEngine;

public class Billboard : MonoBehaviour {
    Transform t;
    Transform cam;
    private void Awake() {
        t = transform;
        if (Camera.main == null) {
            return;
        }
        cam = Camera.main.transform;
    }

    private void LateUpdate() {
        t.eulerAngles = new Vector3(0, cam.eulerAngles.y, 0);
    }
}
