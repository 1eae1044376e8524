/*
 * Melee enemy whose Idle only eases the velocity parameter and does not patrol goals. AttackMode
 * attacks within 5 units of a seen player; otherwise it plays footsteps and paths to the last
 * known position. Flee does nothing.
 */
using UnityEngine;

public class Dreygor : Enemy
{
    void Start()
    {
        Init();
    }

    public override void Idle()
    {
        animator.SetFloat("velocity", Mathf.Lerp(animator.GetFloat("velocity"), agent.velocity.magnitude / sprintSpeed, 0.1f));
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
