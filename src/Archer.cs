/*
 * Ranged enemy attack mode. Beyond 5 units from the player's last known position it plays
 * footsteps and walks there. Within 5 units it attacks only while the player is currently seen.
 * Flee does nothing.
 */
using UnityEngine;

public class Archer : Enemy {


    void Start() {
        Init();
    }

    public override void AttackMode() {
        if (!movingAllowed) {
            return;
        }
        animator.SetFloat("velocity", Mathf.Lerp(animator.GetFloat("velocity"), agent.velocity.magnitude / sprintSpeed, .1f));
        if (Vector3.Distance(transform.position, playerLastPos) < 5) {
            if (playerSeen) {
                transform.LookAt(playerLastPos);
                Attack();
            }
        } else {
            sound.Play("footsteps");
            agent.SetDestination(playerLastPos);
        }
        // Facing is reset on every allowed call, whichever branch ran.
        transform.LookAt(playerLastPos);
    }

    public override void Flee() {

    }

}
