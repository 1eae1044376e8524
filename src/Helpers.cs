using System.Collections;
using System;
using UnityEngine;

public class Helpers : MonoBehaviour
{
    //used to delay actions in objects that are not active
    public static IEnumerator Delay(Action action, float delay) {
		yield return new WaitForSeconds(delay);
		action.Invoke();
	}
}
