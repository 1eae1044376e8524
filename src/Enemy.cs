/*
 * Base enemy that runs a state machine each physics step. Idle patrols a looping list of goal
 * points, and Attack and Flee call the subclass hooks. After that, WatchPlayer raycasts from the
 * eye toward the player to update playerSeen and playerLastPos, and a sighting alerts nearby
 * enemies. Init must run first, since it caches the transform, finds the player through Munu and
 * sets up health.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class Enemy : Character
{
    public enum State { Idle, Attack, Flee };
    public List<Vector3> goals = new List<Vector3>();
    public int initialHP = 0;
    public Transform headTarget;
    public Transform player;
    public Enemy[] enemies;
    public Transform eye;
    public NavMeshAgent agent;

    public Vector3 playerLastPos;
    public bool playerSeen = false;
    public bool randomizeStartGoal;
    public int viewDistance;
    public State state = State.Idle;

    Transform t;
    int currentGoal = 0;

    public override void Init()
    {
        base.Init();
        t = transform;
        player = FindObjectOfType<Munu>().character.transform;
        enemies = FindObjectsOfType<Enemy>();
        // The player's hittable is the only target, so enemy swings cannot damage other enemies.
        hittables = new Hittable[] {player.GetComponentInChildren<Hittable>()};

        if (randomizeStartGoal)
        {
            // The random start teleports the agent to a chosen goal and requires at least one
            // goal.
            currentGoal = Random.Range(0, goals.Count);
            agent.Warp(goals[currentGoal]);
        }

        if(goals.Count > 0)
            agent.SetDestination(goals[currentGoal]);

        health.maxValue = initialHP;
        health.value = initialHP;

        // The bar width scales with starting HP; for example, 500 HP gives 10 units.
        health.GetComponent<RectTransform>().sizeDelta = new Vector2(initialHP / 50f, 0.1f);
    }
    
    void FixedUpdate()
    {
        switch (state)
        {
            case State.Idle:
                Idle();

                if (playerSeen)
                    state = State.Attack;
                break;
            case State.Attack:
                
                AttackMode();

                // The enemy returns to Idle only once the player is out of sight and it is within
                // 3 units of the last sighting.
                if (!playerSeen && Vector3.Distance(t.position, playerLastPos) < 3f)
                    state = State.Idle;
                break;
            case State.Flee:
                Flee();
                break;
        }

        WatchPlayer();
    }

    public void TurnTowardsWalkingDirection()
    {
        if (agent.velocity.magnitude > 1)
            TurnTowards(agent.velocity);
    }
    
    public void TurnTowards(Vector3 pos)
    {
        if (pos.sqrMagnitude == 0)
            return;

        Quaternion lookRot = Quaternion.LookRotation(new Vector3(pos.x, 0, pos.z));
        t.rotation = Quaternion.Slerp(t.rotation, lookRot, Time.deltaTime * 10);
    }

    void WatchPlayer()
    {
        int mask = LayerMask.GetMask("Player", "Default", "Ground");
        Vector3 origin = eye.position;
        // Aims 2 units above the player's origin and accepts directions within 90 degrees of
        // -eye.right.
        Vector3 dir = (player.position + Vector3.up * 2 - origin).normalized;

        if (Vector3.Angle(dir, -eye.right) < 90 && Physics.Raycast(origin, dir, out RaycastHit hit, viewDistance, mask))
        {
            if (hit.transform.gameObject.layer.Equals(LayerMask.NameToLayer("Player")))
            {
                Debug.DrawRay(origin, dir * hit.distance, Color.red);
                playerLastPos = player.position;
                playerSeen = true;
                headTarget.position = headTarget.parent.position + dir;

                // notify nearby enemies
                for (int i = 0; i < enemies.Length; i++)
                {
                    Enemy enemy = enemies[i];

                    // viewDistance is an int, so halving it truncates: 25 gives 12.
                    if (Vector3.Distance(t.position, enemy.transform.position) < viewDistance / 2)
                    {
                        enemy.playerLastPos = player.position;
                        enemy.playerSeen = true;
                    }
                }
            }
            else
            {
                Debug.DrawRay(origin, dir * hit.distance, Color.yellow);
            }
        }
        else
        {
            // A ray that hits something else leaves playerSeen unchanged.
            playerSeen = false;
        }
    }

    public virtual void Idle()
    {
        if (goals.Count == 0)
            return;

        agent.speed = moveSpeed;
        animator.SetFloat("velocity", Mathf.Lerp(animator.GetFloat("velocity"), agent.velocity.magnitude / sprintSpeed, Time.deltaTime * 10f));
        // Arrival ignores height: coming within 1 unit on XZ advances to the next goal, wrapping
        // to the first.
        if (Vector2.Distance(new Vector2(t.position.x, t.position.z), new Vector2(goals[currentGoal].x, goals[currentGoal].z)) < 1)
        {
            currentGoal++;

            if (currentGoal >= goals.Count)
                currentGoal = 0;
        }

        agent.SetDestination(movingAllowed ? goals[currentGoal] : t.position);

        TurnTowardsWalkingDirection();
    }

    public virtual void AttackMode()
    {

    }

    public virtual void Flee()
    {

    }


}
