/*
 * Builds a flat hexagonal water mesh of equilateral triangles, regenerated on Start or when the
 * inspector checkbox is ticked.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class Water : MonoBehaviour
{
    private int Res = 1000;
    private int Size = 1000; //size of lake

    private Mesh mesh;
	public bool generate ;
	
    void OnValidate() {
        if(generate)
            Generate();
        generate = false;
    }
	
	void Start() {
		Generate();
	}
	
    public void Generate()
    {
        int o = 0, i;

        mesh = new Mesh();
        GetComponent<MeshFilter>().mesh = mesh;

        //create vertices
        Vector3[] vertices = new Vector3[Res * (Res - 1) * 3 + 1];
        int v = 0;
        for (float y = 0; y < Res * 2 - 1; y++)
        {
            for (i = 0; i < Res + o; i++)
            {
                // Subtracting o/2 shifts each wider row half a step left, and the √3/2 row spacing
                // keeps the triangles equilateral.
                float x = (i - o / 2f) * Size / Res;
                float z = y * Mathf.Sqrt(3) / 2 * Size / Res;
                vertices[v++] = new Vector3(x, 0, z);
            }
            if (y < Res - 1)
                o++;
            else
                o--;
        }

        //create triangles 
        int[] triangles = new int[((Res - 1) * (Res - 1) * 3 + 1) * 6];
        v = 0;
        int p = 0;
        o = 0;
        for (float y = 0; y < Res * 2 - 2; y++)
        {
            for (i = 0; i < Res + o - 1; i++)
            {
                // Below the middle row, each vertex sits between two vertices of the wider next
                // row (p+w and p+w+1, with w = Res+o). Above it, the next row is narrower and
                // vertex p+w lies between p and p+1. Every triangle winds clockwise seen from
                // above, so the faces point up.
                if (y < Res - 1 && i == 0)
                {
                    triangles[v++] = p;
                    triangles[v++] = p + Res + o;
                    triangles[v++] = p + Res + o + 1;
                }
                triangles[v++] = p + 0;
                if (y < Res - 1)
                    triangles[v++] = p + Res + o + 1;
                else
                    triangles[v++] = p + Res + o;
                triangles[v++] = p + 1;
                if (y < Res - 1)
                {
                    triangles[v++] = p + 1;
                    triangles[v++] = p + Res + o + 1;
                    triangles[v++] = p + Res + o + 2;
                }
                else if (i < Res + o - 2)
                {
                    triangles[v++] = p + 1;
                    triangles[v++] = p + Res + o;
                    triangles[v++] = p + Res + o + 1;
                }
                p++;
            }
            if (y < Res - 1)
                o++;
            else
                o--;
            // Skips the row's last vertex, which starts no triangle.
            p++;
        }


        //create uv
        Vector2[] uv = new Vector2[vertices.Length];
        i = 0;
        for (; i < vertices.Length; i++)
        {
            uv[i] = new Vector2(vertices[i].x / Size, vertices[i].z / Size);
        }

        // Create the mesh
        mesh.Clear();
        mesh.vertices = vertices;
        mesh.uv = uv;
        // About three million vertices exceed the 16-bit index limit, and this must be set before
        // the triangles are assigned.
        mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
    }
}
