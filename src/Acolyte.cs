/*
 * Drives a melee enemy's attack mode. It sprints toward the player's last known position until it
 * is within 3 units, then attacks and waits 2 seconds before it acts again. Fleeing only turns it
 * to face its walking direction.
 */
using UnityEngine;

public class Acolyte : Enemy {

    public Vector3 destination;

    public float attackTimer;

    void Start() {
        Init();
        animator.SetFloat("WeaponType", 1f);
        setHands();
    }

    public override void AttackMode() {
        agent.speed = sprintSpeed;
        animator.SetFloat("velocity", Mathf.Lerp(animator.GetFloat("velocity"), agent.velocity.magnitude / sprintSpeed, Time.deltaTime * 10));
        float distance = Vector3.Distance(transform.position, playerLastPos);
        // The animator velocity is already blended before this check, so the walk animation keeps
        // easing even while movement is blocked.
        if (!movingAllowed) {
            return;
        }
        TurnTowards(playerLastPos - transform.position);
        if(attackTimer <= 0) {
            if(distance > 3) {
                TurnTowardsWalkingDirection();
                agent.SetDestination(playerLastPos);
                attackState = 0;
            } else {
                Attack();
                attackTimer = 2f;
            }
        } else {
            // The cooldown only counts down while movement is allowed, so a 2 s wait pauses
            // whenever movingAllowed is false.
            attackTimer -= Time.deltaTime;
        }
    }

    public override void Flee() {
        TurnTowardsWalkingDirection();
    }

}
