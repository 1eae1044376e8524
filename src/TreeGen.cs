/*
 * Randomizes a tree built from its children: child 0 is the trunk, children 1 to 5 are branches
 * and 6 to 11 are leaf clusters, so at least twelve children in that order are required. Generate
 * runs on Awake and, in the editor, when the generate box is ticked. It sets each branch's height,
 * tilt and length with jitter, then puts each leaf cluster at its trunk or branch tip, sized from
 * that part's length.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter))]
public class TreeGen : MonoBehaviour
{
    private Transform trunk;
    private Transform[] branches;
    private Transform[] leaves;

    public bool generate ;

    void OnValidate() {
        if(generate)
            Generate();
        // Resetting the flag makes the inspector checkbox act as a one-shot button.
        generate = false;
    }

    void Awake()
    {
        Generate();
    }

    void Generate()
    {
        trunk = transform.GetChild(0);
        branches = new Transform[5];
        leaves = new Transform[6];
        for(int i = 0; i<5; i++)
        {
            branches[i] = transform.GetChild(1 + i);
        }
        for (int i = 0; i < 6; i++)
        {
            leaves[i] = transform.GetChild(6 + i);
        }

        // Branches sit in pairs at about 3 and 4.5 units, with a single one at 6, and their yaw
        // offsets are near 0, 180, 90, 270 and 90 degrees.
        branches[0].localPosition = new Vector3(0, 3 + rand(0.5f), 0);
        branches[0].localEulerAngles = new Vector3(50 + rand(20f), 0, 0);
        branches[0].localScale = new Vector3(0.5f, 0.5f + rand(0.1f), 0.5f);
        branches[1].localPosition = new Vector3(0, 3 + rand(0.5f), 0);
        branches[1].localEulerAngles = new Vector3(50 + rand(20f), 180 + rand(50f), 0);
        branches[1].localScale = new Vector3(0.5f, 0.5f + rand(0.1f), 0.5f);
        branches[2].localPosition = new Vector3(0, 4.5f + rand(0.5f), 0);
        branches[2].localEulerAngles = new Vector3(50 + rand(20f), 90 + rand(30f), 0);
        branches[2].localScale = new Vector3(0.4f, 0.4f + rand(0.05f), 0.4f);
        branches[3].localPosition = new Vector3(0, 4.5f + rand(0.5f), 0);
        branches[3].localEulerAngles = new Vector3(40 + rand(20f), 270 + rand(30f), 0);
        branches[3].localScale = new Vector3(0.4f, 0.4f + rand(0.05f), 0.4f);
        branches[4].localPosition = new Vector3(0, 6 + rand(0.5f), 0);
        branches[4].localEulerAngles = new Vector3(40 + rand(20f), 90 + rand(90f), 0);
        branches[4].localScale = new Vector3(0.2f, 0.2f + rand(0.05f), 0.2f);

        leaves[0].localPosition = trunk.localPosition + trunk.up * trunk.localScale.y*9;
        leaves[0].localEulerAngles = trunk.localEulerAngles;
        float s = trunk.localScale.y*1.6f;
        // For example, a trunk y-scale of 1 gives s = 1.6, so width and depth are 1.6 ± 0.53 and
        // height is about 1.07 ± 0.32.
        leaves[0].localScale = new Vector3(s + rand(s / 3), s / 1.5f + rand(s / 5), s + rand(s / 3));
        for(int i = 1; i < 6; i++)
        {
            leaves[i].localPosition = branches[i-1].localPosition + branches[i-1].up * branches[i - 1].localScale.y * 8;
            leaves[i].localEulerAngles = new Vector3(0, rand(360f), 0);
            s = branches[i-1].localScale.y*2.5f;
            leaves[i].localScale = new Vector3(s + rand(s / 3), s + rand(s / 3), s + rand(s / 3));
        }

    }

    private float rand(float range)
    {
        // Qualified because System also defines Random; returns a uniform value in [-range,
        // range].
        return UnityEngine.Random.Range(-range, range);
    }
}
