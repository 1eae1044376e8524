/*
 * Builds a stack of randomly sized and tinted pebbles as children of this object, and topples them
 * with physics the first time it is hit. Awake rebuilds the stack, in edit mode too, and finds the
 * GameStatus whose save counts toppled cairns. Ticking generate in the inspector rebuilds the
 * stack on demand. Hit depends on the pebbles array that Generate fills.
 */
using Unity.VisualScripting;
using UnityEngine;

[ExecuteInEditMode, RequireComponent(typeof(MeshFilter))]
public class Cairn : Hittable
{
    public GameObject pebble;
    Transform[] pebbles;    
    public bool generate;
    public bool alreadyHit = false;
    GameStatus game;
    void OnValidate()
    {   
        if (generate)
            Generate();
        // The flag works as a one-shot inspector button, so it is cleared whether or not it was
        // set.
        generate = false;        
    }
    void Awake()
    {        
        Generate();
        game = FindObjectOfType<GameStatus>();
    }
    void Generate(){        
        // Children are removed from the last index down because DestroyImmediate detaches each one
        // at once, which would shift the indices still to visit.
        for(int n = transform.childCount - 1; n >= 0; n--){            
            Object.DestroyImmediate(transform.GetChild(n).gameObject);
        }
        // Integer Random.Range excludes its upper bound, so a cairn gets 6 to 9 pebbles.
        int num = Random.Range(6,10);
        pebbles = new Transform[num];
        for(int n = 0; n < num; n++){
            float col = Random.Range(0.3f, 0.5f);
            // Each pebble gets its own material copy, so its tint leaves the template's shared
            // material unchanged.
            var mat = new Material(pebble.GetComponent<Renderer>().sharedMaterial);
            mat.color = new Color(col + rand(0.01f), col + rand(0.03f),col + rand(0.01f));
            pebbles[n] = Instantiate(pebble, transform, false).transform;
            pebbles[n].AddComponent<SphereCollider>().radius = 0.2f;
            if(n > 0){                
                // Each pebble sits half the previous pebble's y scale above that pebble. The first
                // one stays at the origin.
                pebbles[n].localPosition = new Vector3(0,  pebbles[n-1].localPosition.y + pebbles[n-1].localScale.y/2, 0);
            }
            pebbles[n].localEulerAngles = new Vector3(rand(10), rand(180), 0);   
            var ratio = n / (float) num;
            // Pebbles shrink toward the top. With 8 pebbles the last has ratio 0.875, so its x
            // scale falls between 0.325 and 0.725.
            pebbles[n].localScale = new  Vector3(Random.Range(1.2f, 1.6f) - ratio, Random.Range(1.1f, 1.4f) - ratio, Random.Range(1.2f, 1.6f) - ratio);        
            pebbles[n].GetComponent<Renderer>().sharedMaterial = mat;
        }        
    }
    public override void Hit(int damage){        
        // Later hits return here, so each pebble gets only one Rigidbody and the cairn counter
        // rises only once.
        if(alreadyHit) return;
        alreadyHit = true;
        for(int n = 0; n < pebbles.Length; n++){            
            pebbles[n].gameObject.AddComponent<Rigidbody>();
            var rigid = pebbles[n].GetComponent<Rigidbody>();
            rigid.drag = 0;
            rigid.mass = 10000;
            rigid.angularDrag = 10;
        }        
        game.save.cairns += 1;
    }
    float rand(float range)
    {
        return Random.Range(-range, range);
    }
}
