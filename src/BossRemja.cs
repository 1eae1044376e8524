/*
 * Places a tower at the waypoint vertex and spawns the Remja enemy on it at 1.5 scale with a
 * random yaw.
 */
using UnityEngine;

public class BossRemja : Waypoint
{
    public GameObject tower;

    public override void Place()
    {
        Instantiate(tower, m.verts[index], Quaternion.identity, transform);
    }

    public override void Populate()
    {
        bGen.Spawn(PEnemy.REMJA, index, Vector3.one * 1.5f).Rotate(0, Random.Range(0, 360), 0);
    }
}
