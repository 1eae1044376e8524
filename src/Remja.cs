/*
 * Enemy that only chases and attacks. Start calls the inherited Init and Idle only animates.
 * AttackMode runs the NavMesh agent toward the player's last known position and attacks within 5
 * units. Flee does nothing.
 */
using UnityEngine;
using UnityEngine.AI;

public class Remja : Enemy
{
    private void Start()
    {
        Init();
    }

    public override void Idle()
    {
        animator.SetFloat("velocity", Mathf.Lerp(animator.GetFloat("velocity"), agent.velocity.magnitude / sprintSpeed, 0.1f));
    }

    // game mechanics
    public override void AttackMode()
    {
        if (!movingAllowed)
            return;
        animator.SetFloat("velocity", Mathf.Lerp(animator.GetFloat("velocity"), agent.velocity.magnitude / sprintSpeed, 0.1f));
        // Within 5 units no new destination is set, and the attack happens only if playerSeen.
        if (Vector3.Distance(transform.position, playerLastPos) < 5)    // near player, fight
        {
            if (playerSeen)
            {
                transform.LookAt(playerLastPos);
                Attack();
            }
            
        }
        else    // not close enough, continue running
        {
            sound.Play("footsteps");
            agent.SetDestination(playerLastPos);
        }
        transform.LookAt(playerLastPos);
    }

    public override void Flee()
    {
        return;
    }
}
