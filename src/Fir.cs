/*
 * Builds the branches of an upright tree by posing one temporary branch-template copy fifty times
 * along its local y axis. The poses are merged into three meshes for the children branchesLOD0 to
 * branchesLOD2, with the last four branches gathered at one height. The branches are tinted green,
 * and child 0 (the trunk) is scaled to the tree's height. A hit removes every child except child 0
 * and lets the Rigidbody fall with a random twist. Generate runs from Start and, through the
 * generate flag, from OnValidate.
 */
using UnityEngine;

public class Fir : Hittable
{    
    Transform trunk;
    public GameObject branch;
    public bool generate;
    public bool alreadyHit = false;
    void OnValidate()
    {        
        if(generate)
        {
            Generate();
            generate = false;
        }
    }
    void Start()
    {
        Generate();
    }
    public void Generate()
    {        
        // The template's root mesh feeds LOD0, its child 0 feeds LOD1 and its child 1 feeds LOD2,
        // one entry per branch in each array.
        var n = 50;
        var part = Instantiate(branch).transform;
        CombineInstance[] combine = new CombineInstance[n];
        CombineInstance[] combine1 = new CombineInstance[n];
        CombineInstance[] combine2 = new CombineInstance[n];
        float baseDist = 10 + rand(2);
        float height = 16 + rand(4);
        // With 50 branches the gap is 0.03, so ratio runs from 0 to 1.47 before the last four are
        // overridden.
        float gap = 1.5f/n;
        trunk = transform.GetChild(0);
        for (int i = 0; i < n; i++)
        {  
            var ratio = i*gap;
            // Height grows with ratio. With height 16 and baseDist 10, branch 20 has ratio 0.6 and
            // sits near y 19.6.
            part.localPosition = new Vector3(0,ratio*height+baseDist+rand(0.5f),0);            
            // Yaw steps 210 degrees per branch (0, 210, 60, 270, 120, ...), winding branches
            // around the trunk. Pitch starts within 10 degrees of level and leans down to about
            // -29 degrees.
            part.localEulerAngles =  new Vector3(rand(10) - ratio*20, i*210 + rand(30),0);
            // Scale shrinks from 4 at the bottom to about 2.6 near the top.
            part.localScale = new Vector3(4 - ratio,4 - ratio + rand(0.1f),4 - ratio);
            if(i >= n - 4){ // Create a gap
                // Branches 46 to 49 all use ratio 1.44 with no height jitter and yaw in 90-degree
                // steps, so they form one whorl at the top.
                ratio = (n - 2) * gap;
                part.localPosition = new Vector3(0,ratio*height+baseDist,0);            
                part.localEulerAngles =  new Vector3(rand(10) - ratio*20, i*90 + rand(20),0);
                part.localScale = new Vector3(4 - ratio,4 - ratio + rand(0.1f),4 - ratio);
            }
            part.GetComponent<MeshFilter>().sharedMesh.MarkDynamic();
            part.GetChild(0).GetComponent<MeshFilter>().sharedMesh.MarkDynamic();
            part.GetChild(1).GetComponent<MeshFilter>().sharedMesh.MarkDynamic();
            combine[i].mesh = part.GetComponent<MeshFilter>().sharedMesh;
            // The copy has no parent, so its world matrix is the pose just set. CombineMeshes
            // bakes that pose into the merged vertices.
            combine[i].transform = part.transform.localToWorldMatrix;
            combine1[i].mesh = part.GetChild(0).GetComponent<MeshFilter>().sharedMesh;
            combine1[i].transform = part.GetChild(0).transform.localToWorldMatrix;
            combine2[i].mesh = part.GetChild(1).GetComponent<MeshFilter>().sharedMesh;
            combine2[i].transform = part.GetChild(1).transform.localToWorldMatrix;
        }
        // The trunk follows the top branch's y. With height 16 and baseDist 10 that is 33.04,
        // giving scale about 3.0 and a trunk of (0.6, 3.0, 0.6).
        var scale = part.localPosition.y/11;
        // The copy is only needed for its matrices. DestroyImmediate also works in edit mode,
        // where OnValidate calls this method.
        DestroyImmediate(part.gameObject);
        trunk.localScale = new Vector3(scale/5, scale, scale/5);
        
        Mesh finalMesh = new Mesh();
        // 32-bit indices let the merged mesh pass 65535 vertices, and merging submeshes lets one
        // material cover it.
        finalMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        finalMesh.MarkDynamic();
        finalMesh.CombineMeshes(combine, true, true);
        transform.Find("branchesLOD0").GetComponent<MeshFilter>().sharedMesh = finalMesh;

        finalMesh = new Mesh();
        finalMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        finalMesh.MarkDynamic();
        finalMesh.CombineMeshes(combine1, true, true);
        transform.Find("branchesLOD1").GetComponent<MeshFilter>().sharedMesh = finalMesh;

        finalMesh = new Mesh();
        finalMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        finalMesh.MarkDynamic();
        finalMesh.CombineMeshes(combine2, true, true);
        transform.Find("branchesLOD2").GetComponent<MeshFilter>().sharedMesh = finalMesh;

        // One green-tinted copy of the trunk material is shared by all three branch renderers.
        var mat = new Material(trunk.GetComponent<Renderer>().sharedMaterial);
        var col = new Color(0.1f + rand(0.03f),0.3f + rand(0.1f),0.07f + rand(0.02f));
        mat.color = col;          
        transform.Find("branchesLOD0").GetComponent<Renderer>().sharedMaterial = mat;
        transform.Find("branchesLOD1").GetComponent<Renderer>().sharedMaterial = mat;
        transform.Find("branchesLOD2").GetComponent<Renderer>().sharedMaterial = mat;
    }
    public override void Hit(int damage)
    {
        if(alreadyHit) return;
        alreadyHit = true;
        // Remove branches
        for(int n = 0; n < transform.childCount - 1; n++){
            // Destroy is deferred to the end of the frame, so childCount stays fixed while the
            // loop removes children 1 through the last and keeps child 0.
            Destroy(transform.GetChild(1 + n).gameObject);
        }          
        var rigid = GetComponent<Rigidbody>();
        rigid.isKinematic = false;
        // A random yaw applied to (0,0,1000) gives a horizontal torque of size 1000 that tips the
        // tree in a random direction.
        rigid.AddTorque(Quaternion.Euler(0, rand(180), 0) * new Vector3(0,0,1000));
        if(transform.childCount > 1)
            transform.GetChild(1).GetComponent<Rigidbody>().isKinematic = false;
    }
    float rand(float range)
    {
        return Random.Range(-range, range);
    }
}
