using UnityEngine;

/// <summary>
/// Base for anything that takes damage; Weapon looks it up among the hit root's children.
/// </summary>
public abstract class Hittable : MonoBehaviour {

    public abstract void Hit(int damage);

}
