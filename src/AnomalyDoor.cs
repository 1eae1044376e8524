/*
 * Shows the door's Physical child half a second after the player camera turns within 70 degrees of
 * it. Once the save's anomaly flag is set, it hides the door again as soon as the camera looks
 * away.
 */
using UnityEngine;

public class AnomalyDoor : MonoBehaviour {
    
    bool inView;
    Transform cam;
    GameObject physical;
    GameStatus game;

    void Start() {
        cam = FindObjectOfType<Munu>().character.GetComponentInChildren<Camera>().transform;
        physical = transform.Find("Physical").gameObject;
        game = FindObjectOfType<GameStatus>();
    }

    void FixedUpdate() {
        Vector3 dir = (physical.transform.position - cam.position);
        if(Vector3.Angle(cam.forward, dir) <= 70) {
            if(!inView) {
                Invoke("Show", .5f);
            }
            inView = true;
        } else {
            // Without the anomaly flag, looking away leaves the door shown, and a pending Show
            // still runs.
            if(inView && game.save.anomaly) {
                CancelInvoke("Show");
                Hide();
            }
            inView = false;
        }
    }

    void Show() {
        physical.SetActive(true);
    }

    void Hide() {
        physical.SetActive(false);
    }
}
