/*
 * When the player enters the trigger, this plays the Ring sound and hides this object's parent.
 */
using UnityEngine;

public class OpenDoor : MonoBehaviour
{
    void OnTriggerEnter(Collider other) {
		if (other.transform.tag == "Player") {
			FindObjectOfType<GameStatus>().PlaySound("Ring");
			transform.parent.gameObject.SetActive(false);
		}
    }
}
