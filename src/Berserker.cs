/*
 * Drives a melee enemy that closes on the player's last known position and swings in short bursts.
 * Start runs the shared Enemy setup, then writes 1 to the animator's WeaponType so that setHands
 * sets the hand flags to match. AttackMode runs each physics step while Enemy is in the attack
 * state. It picks by distance between approaching, sprinting and swinging, and a float countdown
 * spaces the swings.
 */
using UnityEngine;
using UnityEngine.AI;

public class Berserker : Enemy
{
    public Vector3 destination;
    public float attackTimer = 0;

    void Start()
    {
        Init();
        animator.SetFloat("WeaponType", 1f);
        setHands();
    }

    public override void AttackMode()
    {
        agent.speed = sprintSpeed;
        animator.SetFloat("velocity", Mathf.Lerp(animator.GetFloat("velocity"), agent.velocity.magnitude / sprintSpeed, Time.deltaTime * 10f));
        float dist = Vector3.Distance(transform.position, playerLastPos);

        if(!movingAllowed)
            return;

        TurnTowards(playerLastPos - transform.position);

        // The countdown only runs while movingAllowed is true, because the early return above
        // skips the decrement during a swing or stun.
        if (attackTimer <= 0)
        {
            if (dist > 7)
            {
                TurnTowardsWalkingDirection();
                agent.SetDestination(playerLastPos);
                attackState = 0;
            }
            else if (dist > 3)
            {
                agent.speed = sprintSpeed * 1.5f;
                attackState = 0;
                agent.SetDestination(playerLastPos);
            }
            else
            {
                // Below 2 started swings it attacks and waits 0.2 s; otherwise it rests 1 s and
                // resets the count.
                if(attackState < 2)
                {
                    Attack();
                    attackTimer = 0.2f;
                    print("attack asdfasdfasdfasdf");
                }
                else
                {
                    attackTimer = 1;
                    print("attack rest");
                    attackState = 0;
                }
            
                if(dist > 1)
                    agent.SetDestination(playerLastPos);
                else
                {
                    agent.SetDestination(transform.position);
                }
            }
        }
        else
        {
            attackTimer -= Time.deltaTime;
        }
    }

    public override void Flee()
    {
        TurnTowardsWalkingDirection();
    }
}
