/*
 * Melee enemy that faces and attacks when within 5 units of the player's last known position and
 * the player is in sight. Farther away, it plays footsteps and paths there. Flee does nothing.
 */
using UnityEngine;

public class Champion : Enemy
{
    void Start()
    {
        Init();
    }

    public override void AttackMode()
    {
        if (!movingAllowed)
            return;

        animator.SetFloat("velocity", Mathf.Lerp(animator.GetFloat("velocity"), agent.velocity.magnitude / sprintSpeed, 0.1f));

        if (Vector3.Distance(transform.position, playerLastPos) < 5)
        {
            if (playerSeen)
            {
                transform.LookAt(playerLastPos);
                Attack();
            }
        } else
        {
            sound.Play("footsteps");
            agent.SetDestination(playerLastPos);
        }

        transform.LookAt(playerLastPos);
    }

    public override void Flee()
    {

    }
}
