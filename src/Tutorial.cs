/*
 * Guides the player through the opening steps with hint text. After Place, FixedUpdate advances
 * from WALK to WEAPON once the player moves 5 units from the waypoint, to PICKUP on reaching the
 * fallen fir, and to PORTAL once the right hand holds something. PORTAL has no case, so the
 * sequence stops there.
 */
using UnityEngine;
using TMPro;

public class Tutorial : Waypoint
{
    public GameObject reward;
    public Transform fallenFir;

    string start = "Open the menu with ESC to find the controls.";
    string findWeapon = "Find a weapon. Look for a fallen fir. You can sprint with SHIFT and jump with SPACE.";
    string pickUpWeapon = "Pick the stick up by pressing E and swing it with Left Click. You can drop it with G to pick up another weapon.";
    private Step step;
    Munu player;
    Transform playerTransform;

    public override void Setup(Vector2 wpSearchCenter)
    {
        // Snaps the search centre to a 5-unit grid; for example, (12.4, 38) becomes (10, 40).
        index = m.getIndex(Mathf.Round(wpSearchCenter.x / 5) * 5, Mathf.Round(wpSearchCenter.y / 5) * 5);
        transform.position = m.verts[index];
    }

    public override void Place()
    {
        player = FindObjectOfType<Munu>();
        // Distances use the transform two levels above the Munu component.
        playerTransform = player.transform.parent.parent;
        step = Step.WALK;
        game.hint.text = start;
        reward.transform.position = bGen.waypoints[1].transform.position + Vector3.forward * 10;
        //Find fallen fir
        for (int i = 0; i < 4; i++)
        {
            float angle = Mathf.PI * 2 * i / 4;
            Vector3 pos = transform.position + new Vector3(20 * Mathf.Cos(angle), 0, 20 * Mathf.Sin(angle));
            // This reuses the inherited index, so after Place it holds the last probed vertex, not
            // the one Setup chose.
            index = m.getIndex(pos.x, pos.z);
            if (m.verts[index].y > m.grassLevel)
            {
                fallenFir.position = m.verts[index];
                pos = fallenFir.position + fallenFir.forward * 20;
                index = m.getIndex(pos.x, pos.z);
                // Looking at the point mirrored through the fir turns it away from the terrain 20
                // units ahead. If no probe clears grassLevel, the fir keeps its position.
                fallenFir.LookAt(fallenFir.position * 2 - m.verts[index]);
                break;
            }
        }
        print(transform.position);
    }

    public override void Populate()
    {

    }


    private void FixedUpdate()
    {
        switch (step)
        {
            case Step.WALK:
                if (player && player.movingAllowed && Vector3.Distance(transform.position, playerTransform.position) > 5)
                {
                    print(transform.position);
                    print(playerTransform.position);
                    step = Step.WEAPON;
                    game.hint.text = findWeapon;
                }
                break;
            case Step.WEAPON:
                if (Vector3.Distance(playerTransform.position, fallenFir.position) < 5)
                {
                    step = Step.PICKUP;
                    game.hint.text = pickUpWeapon;
                }
                break;
            case Step.PICKUP:
                if (player.GetComponentInChildren<Munu>().rHandSlot.childCount > 0)
                {
                    step = Step.PORTAL;
                    game.hint.text = "";
                }
                break;
        }
    }
}
