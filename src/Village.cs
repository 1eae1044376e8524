/*
 * Village is a Waypoint that rings a central fireplace with houses and guards it with enemies.
 * Place spawns the fireplace at index with a random yaw. It then tries eight house sites on a
 * radius-20 ring and skips any site near a path. Populate spawns an acolyte whose goals form a
 * radius-30 ring, plus two berserkers flanking the centre.
 */
using System.Collections.Generic;
using UnityEngine;

public class Village : Waypoint
{
    public override void Place()
    {
        bGen.Spawn(PStructure.FIREPLACE, index, Vector3.one, 1, false).Rotate(0, Random.Range(0, 360), 0);
        // The start offset is random in [0, π/4), and π/4 is added before each use, so the eight
        // sites sit 45° apart; for example, 0.3 becomes 1.085 for the first site.
        float angle = Random.Range(0f, Mathf.PI/4);
        for (int i = 0; i < 8; i++)
        {
            angle += Mathf.PI / 4;
            float x = m.verts[index].x + 20 * Mathf.Cos(angle);
            float z = m.verts[index].z + 20 * Mathf.Sin(angle);
            int houseIndex = m.getIndex(x, z);
            // The site is rejected if its own vertex, or the vertex at an offset of ±10 or ±10 *
            // m.Res, has the path colour.
            if (!(m.colors[houseIndex] == m.pathColor
                || m.colors[houseIndex + 10] == m.pathColor
                || m.colors[houseIndex + 10 * m.Res] == m.pathColor
                || m.colors[houseIndex - 10] == m.pathColor
                || m.colors[houseIndex - 10 * m.Res] == m.pathColor))
            {
                Transform house = bGen.Spawn(PStructure.HOUSE, houseIndex, Vector3.one, 0, false);
                // Houses face the village centre, with the target y matched to their own height so
                // they only turn about the vertical axis.
                house.LookAt(new Vector3(m.verts[index].x, house.position.y, m.verts[index].z));
            }
        }

    }

    public override void Populate()
    {
        // The acolyte spawns 60 vertices past index, and its goals list is filled in place with 16
        // points 22.5° apart at radius 30.
        List<Vector3> goals = bGen.Spawn(PEnemy.ACOLYTE, index + 60, Vector3.one, 0).GetComponentInChildren<Enemy>().goals;
        for (int i = 0; i < 16; i++)
        {
            float angle = Mathf.PI * 2 * i / 16;
            float x = m.verts[index].x + 30 * Mathf.Cos(angle);
            float z = m.verts[index].z + 30 * Mathf.Sin(angle);
            int goalIndex = m.getIndex(x,z);
            goals.Add(m.verts[goalIndex]);
        }

        float angle2 = Random.Range(0, Mathf.PI);
        float x2 = m.verts[index].x + 5 * Mathf.Cos(angle2);
        float z2 = m.verts[index].z + 5 * Mathf.Sin(angle2);
        int bIndex = m.getIndex(x2, z2);
        Transform spawned1 = bGen.Spawn(PEnemy.BERSERKER, bIndex, Vector3.one, 0);
        spawned1.LookAt(new Vector3(m.verts[index].x, spawned1.position.y, m.verts[index].z));
        // Adding π puts the second berserker 5 units out on the opposite side of the centre from
        // the first.
        angle2 += Mathf.PI;
        x2 = m.verts[index].x + 5 * Mathf.Cos(angle2);
        z2 = m.verts[index].z + 5 * Mathf.Sin(angle2);
        bIndex = m.getIndex(x2, z2);
        Transform spawned2 = bGen.Spawn(PEnemy.BERSERKER, bIndex, Vector3.one, 0);
        spawned2.LookAt(new Vector3(m.verts[index].x, spawned2.position.y, m.verts[index].z));

    }
}
