/*
 * Builds a four-sided walled castle near the highest terrain vertex. Setup must run before Place:
 * CalculatePosition picks random wall lengths, solves the corner positions, moves the waypoint
 * onto a rounded point, flattens the terrain inside the outline with a smooth falloff outside it,
 * and records the castle height; SetTextPos then places the label. Place later lays towers at the
 * corners and wall or gate segments along each side.
 */
using UnityEngine;

public class Castle : Waypoint
{
    public GameObject tower;
    public GameObject wall;
    public GameObject gate;

    private Vector3[] corners;
    private float[] walls;
    /// <summary>
    /// Length of one wall segment; every length stored in walls is a whole multiple of it, so the
    /// segments tile each side.
    /// </summary>
    private float wallSize = 15.3f;
    private Vector3 highestPoint;

    public override void Setup(Vector2 wpSearchCenter)
    {
        CalculatePosition();
        SetTextPos();
    }

    public void CalculatePosition()
    {
        highestPoint = m.verts[m.highestPoint] - Vector3.up * 10;
        corners = new Vector3[4];
        walls = new float[4];
        // Random.Range with ints excludes the top value, so this gives 3 to 5 segments: 45.9, 61.2
        // or 76.5 units.
        walls[0] = Random.Range(3, 6) * wallSize;
        corners[0] = highestPoint + new Vector3(-wallSize * 1.5f, 0, -walls[0] / 2);
        corners[1] = corners[0] + new Vector3(0, 0, walls[0]);
        walls[1] = Random.Range(3, 6) * wallSize;

        float angle = Random.Range(-20, 20) / 180f * Mathf.PI;
        corners[2] = corners[1] + new Vector3(Mathf.Cos(angle) * walls[1], 0, Mathf.Sin(angle) * walls[1]);

        float c = walls[2] = walls[0] + Random.Range(-1, 2) * wallSize;
        float b = walls[3] = walls[1] + Random.Range(-1, 2) * wallSize;
        float a = Vector3.Distance(corners[2], corners[0]);
        // This is the law of cosines in the triangle corners[2], corners[3], corners[0], with b
        // opposite corners[2], so the Acos term is the interior angle at corners[2]. Its argument
        // stays within [-1, 1] only when a, b and c can form a triangle.
        angle = Mathf.PI - Mathf.Acos((c * c + a * a - b * b) / (2 * c * a));
        angle -= Vector3.Angle(Vector3.left, corners[0] - corners[2]) / 180f * Mathf.PI; //check angle between wall vectors
        corners[3] = corners[2] + new Vector3(Mathf.Cos(angle) * walls[2], 0, -Mathf.Sin(angle) * walls[2]);

        setWaypoint();
        //flatten
        flattenTetragon(m.highestPoint, 80);
        bGen.castleHeight = highestPoint.y + 1f;
    }

    public void SetTextPos()
    {
        Transform tmp = transform.GetComponentInChildren<TMPro.TextMeshProUGUI>().transform;
        Vector3 pos = corners[0] + (corners[2] - corners[0]) / 2;
        tmp.position = pos + Vector3.up * 20;
    }

    private void setWaypoint()
    {
        // All corners share one y here, so this half-difference starts with y 0, and the first
        // side midpoint whose y exceeds it wins. Place puts the gate where a segment ends within
        // half a segment of this point.
        highestPoint = (corners[3] - corners[0]) / 2;
        for (int i = 0; i < 3; i++)
        {
            Vector3 newPos = (corners[i] + corners[i + 1]) / 2;
            if (newPos.y > highestPoint.y)
            {
                highestPoint = newPos;
            }
        }
        for (int i = 0; i < 4; i++)
        {
            corners[i].y = highestPoint.y; // level tetragon
        }
        Vector3 tmp = highestPoint / 10;
        // Snaps to a 10-unit grid and about 20 units lower; for example, (123, 47, 88) becomes
        // (120, 30, 90).
        transform.position = new Vector3(Mathf.Round(tmp.x) * 10, Mathf.Round(tmp.y - 2) * 10, Mathf.Round(tmp.z) * 10);
        index = m.getIndex(transform.position.x, transform.position.z);
    }

    public override void Place()
    {
        for (int i = 0; i < 4; i++)
        {
            // iNext is the next corner and iAfterNext is the one after it.
            int iNext = i == 3 ? 0 : i + 1;
            int iAfterNext = iNext == 3 ? 0 : iNext + 1;
            Instantiate(tower, corners[i], Quaternion.LookRotation(corners[iAfterNext] - corners[i]), transform);
            // Lays one fewer segment than the side holds: a 61.2-unit side gives round(4) - 1 = 3
            // segments, starting 7.65, 22.95 and 38.25 units from the corner.
            for (int j = 0; j < Mathf.Round(walls[i] / wallSize) - 1; j++)
            {
                Vector3 uniVector = Vector3.Normalize(corners[iNext] - corners[i]);
                Vector3 start = corners[i] + (wallSize / 2 + j * wallSize) * uniVector;
                if (Vector3.Distance(start + wallSize / 2 * uniVector, highestPoint) < wallSize / 2)
                {
                    Instantiate(gate, start, Quaternion.LookRotation(corners[i] - corners[iNext]), transform);
                }
                else
                {
                    Instantiate(wall, start, Quaternion.LookRotation(corners[i] - corners[iNext]), transform);
                }
            }
        }
    }

    public void flattenTetragon(int i, int size)
    {
        // The window spans 2·size+1 vertices per axis around vertex i, with m.Res as the row
        // stride, and must stay inside verts; with 80 it is 481 by 481.
        size *= 3;
        float desiredHeight = highestPoint.y;
        for (int y = -size; y <= size; y++)
        {
            for (int x = -size; x <= size; x++)                  // around center
            {
                int j = i + x + y * m.Res;
                float affectStrength = 0;
                Vector3 newVector = new Vector3(m.verts[j].x, desiredHeight, m.verts[j].z);
                if (!isInsideTetragon(newVector))
                {
                    float min = minDistanceToTetragon(newVector);
                    // Inside the outline the weight is 0, so the vertex takes the castle level.
                    // Outside, the distance scaled by 8/size feeds m.sigmoid; for example, 30
                    // units with size 240 gives sigmoid(1).
                    affectStrength = m.sigmoid(min / size * 8);
                }
                m.verts[j].y = Mathf.Lerp(desiredHeight, m.verts[j].y, affectStrength);
            }
        }
        m.AssignColors(i, size);
    }

    private float minDistanceToTetragon(Vector3 point)
    {
        float side0 = distanceToEdge(point, corners[0], corners[1]);
        float side1 = distanceToEdge(point, corners[1], corners[2]);
        float side2 = distanceToEdge(point, corners[2], corners[3]);
        float side3 = distanceToEdge(point, corners[3], corners[0]);
        return Mathf.Min(side0, side1, side2, side3);
    }

    private float distanceToEdge(Vector3 point, Vector3 start, Vector3 end)
    {
        // The projection uses only x and z, so the nearest point is found in the ground plane,
        // while the returned distances are full 3D.
        Vector3 dir = end - start, vecToPoint = point - start;
        float dirLength = dir.magnitude;
        dir /= dirLength; // a normalization because vector direction  is important 
        float dot = Vector2.Dot(new Vector2(vecToPoint.x, vecToPoint.z),
                                     new Vector2(dir.x, dir.z));
        if (dot <= 0)
            return Vector3.Distance(point, start);
        else if (dot >= dirLength)
            return Vector3.Distance(point, end);
        else
        {
            Vector3 nearestPoint = start + dir * dot;
            return Vector3.Distance(point, nearestPoint);
        }
    }

    private bool isInsideTetragon(Vector3 point)
    {
        // Each value is the sign of the turn from an edge to the point in the x-z plane. The point
        // counts as inside when all four agree, which holds for a convex outline in either
        // winding; points on an edge count as inside.
        float c0 = CrossProduct(corners[1] - corners[0], point - corners[0]);
        float c1 = CrossProduct(corners[2] - corners[1], point - corners[1]);
        float c2 = CrossProduct(corners[3] - corners[2], point - corners[2]);
        float c3 = CrossProduct(corners[0] - corners[3], point - corners[3]);
        return (c0 >= 0 && c1 >= 0 && c2 >= 0 && c3 >= 0) ||
               (c0 <= 0 && c1 <= 0 && c2 <= 0 && c3 <= 0);
    }

    private float CrossProduct(Vector3 v1, Vector3 v2)
    {
        return (v1.x * v2.z - v1.z * v2.x);
    }
}
