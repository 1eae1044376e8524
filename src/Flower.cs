/*
 * Gives a flower a random shape by posing children 1 to 4 as petals. Children 1 and 2 face
 * opposite ways (yaw 0 and 180) and are larger. Children 3 and 4 sit at 90 and 270 and are
 * smaller. Every scale axis gets up to 0.1 of jitter. Generate runs on Awake in both edit and play
 * mode, and again when the generate flag is ticked.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Flower : Pickup
{    
    Transform petal1;
    Transform petal2;
    Transform petal3;
    Transform petal4;
    public bool generate;
    void OnValidate()
    {  
        if(generate)  
            Generate();
        generate = false;          
    }    
    void Awake()
    {        
        Generate();
    }
    void Generate(){
        petal1 = transform.GetChild(1);
        petal2 = transform.GetChild(2);
        petal3 = transform.GetChild(3);
        petal4 = transform.GetChild(4);
        // These two draws are discarded and only move the random sequence forward before the
        // petals are posed.
        rand();rand();
        // Integer Random.Range gives yaw jitter from -10 to 9 degrees.
        petal1.localEulerAngles = new Vector3(0, Random.Range(-10,10), 0);        
        petal1.localScale = new Vector3(1.2f + rand(), 0.7f + rand(), 1.2f + rand());
        petal2.localEulerAngles = new Vector3(0, 180 + Random.Range(-10,10), 0);
        petal2.localScale = new Vector3(1.2f + rand(), 0.7f + rand(), 1.2f + rand());
        petal3.localEulerAngles = new Vector3(0, 90 + Random.Range(-10,10), 0);
        petal3.localScale = new Vector3(0.8f + rand(), 0.8f + rand(), 0.8f + rand());
        petal4.localEulerAngles = new Vector3(0, 270 + Random.Range(-10,10), 0);
        petal4.localScale = new Vector3(0.8f + rand(), 0.8f + rand(), 0.8f + rand());
    }    
    void CombineMeshes()
    {
        // The array includes this object's own MeshFilter, so its current mesh is merged along
        // with the children's meshes before being replaced.
        MeshFilter[] mf = GetComponentsInChildren<MeshFilter>();
        CombineInstance[] ci = new CombineInstance[mf.Length];

        for (int n = 0; n < mf.Length; n++)
        {
            ci[n].mesh = mf[n].sharedMesh;
            ci[n].transform = mf[n].transform.localToWorldMatrix;
        }
        Mesh finalMesh = new Mesh();
        // The default call merges everything into one submesh with each filter's world matrix
        // applied.
        finalMesh.CombineMeshes(ci);
        transform.GetComponent<MeshFilter>().sharedMesh = finalMesh;
    }
    float rand()
    {
        float range = 0.1f;
        return Random.Range(-range, range);
    }
}
