/*
 * Flies a raven to a point in two legs. SetGoal plans the path and triggers the takeoff animation,
 * and FixedUpdate moves the bird only after Takeoff clears roam 0.7 s later.
 */
using UnityEngine;

public class Raven : MonoBehaviour
{
    public Animator animator;
    public CharacterController character;
    public float speed;

    Vector3 goal;
    Vector3 aerialMidpoint;
    Vector3 start;
    float t;
    bool roam = true;

    public void SetGoal(Vector3 goal)
    {
        Vector3 diff = goal - transform.position;
        Vector3 halfway = transform.position + diff / 2;
        float mag = diff.magnitude;
        Vector3 dir = diff / mag;

        // Goals closer than 10 units are ignored, and any current flight is left unchanged.
        if (mag < 10)
            return;

        aerialMidpoint = new Vector3(halfway.x, Mathf.Max(transform.position.y, goal.y) + 3f, halfway.z);

        start = transform.position;
        this.goal = goal;
        t = 0;
        animator.ResetTrigger("Land");
        animator.SetTrigger("Takeoff");
        Invoke("Takeoff", 0.7f);
        transform.rotation = Quaternion.LookRotation(dir);

        if (Physics.Raycast(transform.position, dir, out RaycastHit hit, Mathf.Infinity, ~LayerMask.GetMask("Player")))
        {
            print("to " + hit.point.ToString());
            Debug.DrawRay(transform.position, diff, Color.red);
        }
    }

    // Flight goes up to a point above the midway point, then down to the goal
    void FixedUpdate()
    {
        if (roam)
            return;

        Vector3 diff = goal - start;
        float mag = diff.magnitude;

        if (t < 1)
            transform.position = Vector3.Lerp(start, aerialMidpoint, t);
        else
            transform.position = Vector3.Lerp(aerialMidpoint, goal, t - 1);

        // t runs from 0 to 2 across both legs and grows by speed divided by the full distance. For
        // example, speed 0.5 over 20 units adds 0.025 per step, so each leg takes 40 steps.
        t += speed / mag;

        if (t > 2)
            roam = true;

        // The Land trigger is set on every step while the bird is within speed × 20 units of the
        // goal.
        if ((goal - transform.position).magnitude < speed * 20)
        {
            animator.SetTrigger("Land");
            Debug.DrawRay(transform.position, diff, Color.red);
        }
    }

    void Takeoff()
    {
        roam = false;
    }
}
