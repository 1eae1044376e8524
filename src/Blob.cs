/*
 * Walks a blob through its goal points in a loop and, once bitten, tips it over and grows a blood
 * pool. Each fixed step moves it with Lerp from the point it left toward the current goal. When it
 * reaches that goal, the next goal in the array, wrapping to the first, is taken, and the current
 * position becomes the new start.
 */
using UnityEngine;

public class Blob : MonoBehaviour {
	public Material red;
	public float speed;
	public bool moving;
	public Transform[] goals; //food source
	int steps;
	Vector3 startPosition;
	int currentGoal;
	Transform blood, model;

	bool bitten;
	float bloodSize;

	// Start is called before the first frame update
	void Start() {
		blood = transform.Find("Blood");
		model = transform.Find("Blob");
		startPosition = transform.position;
		if (goals.Length != 0) {
			transform.LookAt(goals[currentGoal]);
		}
	}

	void FixedUpdate() {
		if (bitten) {
			if (model.eulerAngles.z < 90) {
				model.Rotate(new Vector3(0, 0, 1));
			}
			else {
				// Once the model has tipped to 90 degrees, the blood grows by 0.01 each step and
				// keeps being rescaled only while it is below 12.
				bloodSize += 0.01f;
				if (bloodSize < 12) {
					blood.gameObject.SetActive(true);
					blood.localScale = new Vector3(bloodSize, bloodSize / 10, bloodSize);
				}
			}
		}
		else if (goals.Length != 0) {
			if (moving) {
				float totalSteps = Vector3.Distance(startPosition, goals[currentGoal].position);
				// Example: a goal 10 units away at speed 2 gives 2 * steps / 10 / 50, so the blob
				// arrives after 250 steps.
				float percentage = speed * steps / totalSteps / 50;
				transform.position = Vector3.Lerp(startPosition, goals[currentGoal].position, percentage);
				steps++;
				if (percentage >= 1.0f) {
					currentGoal++;
					if (currentGoal >= goals.Length) {
						currentGoal = 0;
					}
					transform.LookAt(goals[currentGoal]);
					startPosition = transform.position;
					steps = 0;
				}
			}
		}
	}


	public void Bite() {
		bitten = true;
		model.Find("Bitemark").gameObject.SetActive(true);
		Destroy(transform.GetComponent<Rigidbody>());
		Destroy(transform.GetComponent<CapsuleCollider>());
	}
}
