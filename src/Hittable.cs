using UnityEngine;

/// <summary>
/// Base for anything that takes damage; Weapon looks it up on the hit collider and its parents.
/// </summary>
public abstract class Hittable : MonoBehaviour {

    public abstract void Hit(int damage);

}
