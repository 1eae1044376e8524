/*
 * Rings the waypoint vertex with nine spikes at radius 25, each turned to face the centre at its
 * own height; Populate then spawns the Dreygor enemy there at 1.5 scale with a random yaw.
 */
using UnityEngine;

public class BossDreygor : Waypoint
{
    public GameObject spike;

    public override void Place()
    {
        for (int i = 0; i < 9; i++)
        {
            float angle = Mathf.PI * 2 * i / 9;
            Transform spi = Instantiate(spike, m.verts[index] + new Vector3(25 * Mathf.Cos(angle), 0, 25 * Mathf.Sin(angle)), Quaternion.identity, transform).transform;
            spi.LookAt(new Vector3(m.verts[index].x, spi.position.y, m.verts[index].z));
        }
    }

    public override void Populate()
    {
        bGen.Spawn(PEnemy.DREYGOR, index, Vector3.one * 1.5f).Rotate(0, Random.Range(0, 360), 0);
    }
}
