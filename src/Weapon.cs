/*
 * A weapon that can be picked up, dropped, swung and thrown. A swing is timed with Invoke:
 * StartAttack fires after chargeTime, or twice that for a heavy attack, and sets isAttacking,
 * which StopAttack clears recoveryTime later. Launch gives the weapon a thrower and a velocity.
 * FixedUpdate then moves it along an arc and raycasts ahead each step until it hits something,
 * damaging any Hittable through the thrower.
 */
using UnityEngine;

public class Weapon : Interactable {

    public int damage;
    public float reach;
    public float chargeTime;
    public float recoveryTime;
    private float heavyDmg = 1.5f;
    public float heavyTime = 2f;

    public float throwSpeed;

    public WeaponType type;
    public bool isAttacking;

    public bool launching;

    GameStatus game;

    Transform t;
    Character character;

    Vector3 velocity;

    void Start() {
        t = transform;
        game = FindObjectOfType<GameStatus>();
    }

    private void FixedUpdate() {
        if(launching) {

            // Each physics step adds 0.005 downward to velocity, and the full velocity is added to
            // position, so the speed per step is not scaled by time.
            velocity += Vector3.down / 200f;
            t.position += velocity;
            t.rotation = Quaternion.LookRotation(velocity.normalized);
            Debug.DrawRay(t.position, t.forward * reach, Color.red);

            // When the player throws, the ray ignores the Player and Interactable layers; for any
            // other thrower it ignores Enemy and Interactable, so the weapon passes through the
            // thrower's side.
            int layerMask = ~LayerMask.GetMask("Player", "Interactable");
            if (!(character is Munu)) {
                layerMask = ~LayerMask.GetMask("Enemy", "Interactable");
            }
            if (Physics.Raycast(t.position, t.forward, out RaycastHit hit, reach, layerMask)) {
                Hittable victim = hit.transform.GetComponentInParent<Hittable>();
                if (victim != null) {
                    character.TransferDamage(victim, damage);
                    // Parenting to the struck collider makes the weapon stick to the target and
                    // move with it.
                    t.parent = hit.collider.transform;
                } 
                // Settles one unit back from the hit point along the flight direction, and
                // re-enables the collider so the weapon can be picked up again.
                t.position = hit.point - transform.forward;
                launching = false;
                GetComponent <Collider>().enabled = true;

                if (hit.transform.root.GetComponentInChildren<Renderer>().sharedMaterial.name.Contains("Grey")) {
                    Destroy(gameObject);
                }

                
            }


        }
    }

    /// <summary>
    /// Picking up disables the collider and removes the Rigidbody so physics stops moving the
    /// weapon; Drop restores both, using continuous collision detection.
    /// </summary>
    public override void Interact(Transform interactor) {
        base.Interact(interactor);
        GetComponent<Collider>().enabled = false;
        Destroy(GetComponent<Rigidbody>());
    }

    public void Drop() {
        GetComponent<Collider>().enabled = true;
        gameObject.AddComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.Continuous;
    }

    public void Attack() {
        if (!isAttacking) {
            // Cancelling first restarts the charge, so repeated calls push the swing to chargeTime
            // after the latest call. HeavyAttack does not cancel, so an earlier pending swing can
            // fire first.
            CancelInvoke("StartAttack");
            Invoke("StartAttack", chargeTime);
        }
    }

    public void HeavyAttack() {
        if (!isAttacking) {
            Invoke("StartAttack", chargeTime * 2);
        }
    }

    public void StartAttack() {
        if (!isAttacking) {
            isAttacking = true;
            CancelInvoke("StopAttack");
            Invoke("StopAttack", recoveryTime);
        }
    }

    public void StopAttack() {
        if (isAttacking) {
            isAttacking = false;
        }
    }

    public void Launch(Character character) {
        velocity = t.forward * throwSpeed;
        launching = true;
        this.character = character;
    }

    /// <summary>
    /// Full swing length: chargeTime 0.3 and recoveryTime 0.5 give 0.8 s. The heavy version
    /// multiplies this by heavyTime, which defaults to 2, giving 1.6 s.
    /// </summary>
    public float getAttackTime() {
        return chargeTime + recoveryTime;
    }

    public float getHeavyAttackTime() {
        return getAttackTime() * heavyTime;
    }

    public virtual void Equip() {
    }

    public virtual void Released() {
    }

}
