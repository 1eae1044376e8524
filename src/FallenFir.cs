/*
 * Builds the branches of a tree lying along its local z axis. One temporary copy of a branch
 * template is posed twenty times, and the poses are merged into three meshes, one per detail
 * child. The meshes are then tinted, and child 0 (the trunk) is scaled to match. On a hit it
 * removes every child except child 0 and releases the Rigidbody with a random twist. Generate runs
 * from Start and, through the generate flag, from OnValidate. It expects child 0 and children
 * named branchesLOD0 to branchesLOD2.
 */
using UnityEngine;

public class FallenFir : MonoBehaviour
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
        // Twenty branch poses, each merged three times: the template's root mesh feeds LOD0, its
        // child 0 feeds LOD1 and its child 1 feeds LOD2.
        var n = 20;
        var part = Instantiate(branch).transform;
        CombineInstance[] combine = new CombineInstance[n];
        CombineInstance[] combine1 = new CombineInstance[n];
        CombineInstance[] combine2 = new CombineInstance[n];
        // With 20 branches the gap is 0.075, so ratio runs from 0 to 1.425 along the trunk.
        float gap = 1.5f/n;
        float baseDist = 10 + rand(2);
        float height = 16 + rand(4);
        trunk = transform.GetChild(0);
        for (int i = 0; i < n; i++)
        {  
            var ratio = i*gap;
            // Branches spread along z from baseDist. With height 16 and baseDist 10, branch 10 has
            // ratio 0.75 and sits near z 22.
            part.localPosition = new Vector3(0,0,ratio*height+baseDist+rand(0.5f));               
            // Yaw alternates between 60 and -60 degrees by the parity of i, jittered by up to 50.
            // Pitch tilts from -30 toward about -58 farther along.
            part.localEulerAngles =  new Vector3(-30 - ratio*20, 60 - 120*(i%2) + rand(50),0);
            // Branches thin and shorten with ratio. At ratio 1 the width is 0.08 and the length is
            // about 0.5.
            part.localScale = new Vector3(0.1f - ratio/50,1 + rand(0.1f) - ratio/2,0.1f - ratio/50);
            part.GetComponent<MeshFilter>().sharedMesh.MarkDynamic();
            part.GetChild(0).GetComponent<MeshFilter>().sharedMesh.MarkDynamic();
            part.GetChild(1).GetComponent<MeshFilter>().sharedMesh.MarkDynamic();
            combine[i].mesh = part.GetComponent<MeshFilter>().sharedMesh;
            // The template copy has no parent, so its world matrix is exactly the pose just set.
            // CombineMeshes with useMatrices bakes that pose into the vertices, and the children's
            // matrices include it as well.
            combine[i].transform = part.transform.localToWorldMatrix;
            combine1[i].mesh = part.GetChild(0).GetComponent<MeshFilter>().sharedMesh;
            combine1[i].transform = part.GetChild(0).transform.localToWorldMatrix;
            combine2[i].mesh = part.GetChild(1).GetComponent<MeshFilter>().sharedMesh;
            combine2[i].transform = part.GetChild(1).transform.localToWorldMatrix;
        }
        // The trunk length follows the last branch's z. With height 16 and baseDist 10 that is
        // about 32.8, giving scale 3.28 and a trunk of about (0.656, 3.28, 0.656).
        var scale = part.localPosition.z/10;
        // The copy was only needed for its matrices. DestroyImmediate also works in edit mode,
        // where OnValidate calls this method.
        DestroyImmediate(part.gameObject);
        trunk.localScale = new Vector3(scale/5, scale, scale/5);
        Mesh finalMesh = new Mesh();
        // 32-bit indices let the merged mesh hold more than 65535 vertices.
        finalMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        finalMesh.MarkDynamic();
        // Merging submeshes leaves a single submesh, so one material covers every branch.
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
        // Only the lowest-detail mesh also serves as the collision shape.
        transform.Find("branchesLOD2").GetComponent<MeshCollider>().sharedMesh = finalMesh;
        // One tinted copy of the trunk material is shared by all three branch renderers.
        var mat = new Material(trunk.GetComponent<Renderer>().sharedMaterial);
        var col = new Color(0.141f + rand(0.02f),0.078f + rand(0.01f),0.035f + rand(0.005f));
        mat.color = col;          
        transform.Find("branchesLOD0").GetComponent<Renderer>().sharedMaterial = mat;
        transform.Find("branchesLOD1").GetComponent<Renderer>().sharedMaterial = mat;
        transform.Find("branchesLOD2").GetComponent<Renderer>().sharedMaterial = mat;
    }
    public void Hit(int damage)
    {
        if(alreadyHit) return;
        alreadyHit = true;
        // Remove branches
        for(int n = 0; n < transform.childCount - 1; n++){
            // Destroy is deferred to the end of the frame, so childCount stays fixed during the
            // loop. The loop visits children 1 through the last and keeps child 0.
            Destroy(transform.GetChild(1 + n).gameObject);
        }          
        var rigid = GetComponent<Rigidbody>();
        rigid.isKinematic = false;        
        // Rotating (0,0,1000) by a random yaw gives a horizontal world-space torque of size 1000,
        // which tips the body over in a random direction.
        rigid.AddTorque(Quaternion.Euler(0, rand(180), 0) * new Vector3(0,0,1000));
        if(transform.childCount > 1)
            transform.GetChild(1).GetComponent<Rigidbody>().isKinematic = false;
    }    
    float rand(float range)
    {
        return Random.Range(-range, range);
    }
}
