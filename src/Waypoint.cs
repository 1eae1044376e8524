/*
 * Waypoint picks a flat, mid-height vertex near a search centre and claims it. Setup builds 19
 * candidates (the centre, 6 points at radius 15 and 12 at radius 30), keeps those between
 * grassLevel and stoneLevel - 5, and falls back to the centre if none remain. It takes the
 * candidate with the lowest incline, snaps it to a 5-unit grid, moves there and flattens the area.
 * Place and Populate are empty hooks, and Village reads index, m and bGen in them.
 */
using System.Collections.Generic;
using UnityEngine;

public class Waypoint : MonoBehaviour
{
    public int index;

    public MeshGenerator m;
    public BuildingGen bGen;
    public GameStatus game;
    public int size;


    public virtual void Setup(Vector2 wpSearchCenter)
    {
        List<Vector2> searchPoints = new List<Vector2> { new Vector2(wpSearchCenter.x, wpSearchCenter.y) };
        for (int i = 0; i < 6; i++)
        {
            float angle = Mathf.PI * 2 * i / 6;
            float x = wpSearchCenter.x + 15 * Mathf.Cos(angle);
            float z = wpSearchCenter.y + 15 * Mathf.Sin(angle);
            searchPoints.Add(new Vector2(x, z));
        }
        for (int i = 0; i < 12; i++)
        {
            float angle = Mathf.PI * 2 * i / 12;
            float x = wpSearchCenter.x + 30 * Mathf.Cos(angle);
            float z = wpSearchCenter.y + 30 * Mathf.Sin(angle);
            searchPoints.Add(new Vector2(x, z));
        }
        // Iterating backwards lets RemoveAt drop entries without shifting the ones not yet
        // checked.
        for (int i = searchPoints.Count-1; i >= 0; i--)
        {
            int point = m.getIndex(searchPoints[i].x, searchPoints[i].y);
            if (m.verts[point].y < m.grassLevel || m.verts[point].y > m.stoneLevel-5)
            {
                searchPoints.RemoveAt(i);
            }
        }
        if (searchPoints.Count == 0)
            searchPoints.Add(new Vector2(wpSearchCenter.x, wpSearchCenter.y));
        // A candidate wins only if its incline is below 100; if none is, index keeps its previous
        // value.
        float currentClosest = 100;
        for(int i = 0; i < searchPoints.Count; i++)
        {
            int currentIndex = m.getIndex(searchPoints[i].x, searchPoints[i].y);
            float currentIncline = m.incline(currentIndex, size);
            if (currentIncline < currentClosest)
            {
                currentClosest = currentIncline;
                index = currentIndex;
            }
        }
        // alter index so it matches the grid
        index = m.getIndex(Mathf.Round(m.verts[index].x / 5) * 5, Mathf.Round(m.verts[index].z / 5) * 5);
        transform.position = m.verts[index];
        // Flattening runs after snapping, so it is centred on the final index.
        m.FlattenArea(index, size);
    }
    public virtual void Place()
    {

    }

    public virtual void Populate()
    {

    }
}
