/*
 * Generates a 1024 by 1024 cell-pattern texture. 300 random points each get a colour near the base
 * colour, and every pixel takes the colour of its nearest point. Start puts the texture on the
 * renderer's own material instance. Ticking generate writes it to the shared material.
 */
using UnityEngine;

public class MaterialGen : MonoBehaviour
{    
    public bool generate;
    public Color color;
    public float variance;

    void OnValidate()
    {
        if(generate)
        {
            GetComponent<Renderer>().sharedMaterial.mainTexture = createTexture();
            generate = false;
        }
    }
    void Start()
    {
        GetComponent<Renderer>().material.mainTexture = createTexture();
    }
    Texture2D createTexture(){
        var size = 1024;
        var tex = new Texture2D(size, size);
        int points = 300;
        var positions = new Vector2[points];
        for(int n = 0; n < points; n++){
            // Integer Random.Range keeps each point's coordinates between 0 and 1023.
            positions[n] = new Vector2(Random.Range(0,size),Random.Range(0,size));
        }
        var colors = new Color[points];
        for(int n = 0; n < points; n++){
            // Each channel is offset by up to variance times itself. With red 0.5 and variance
            // 0.2, a cell's red falls between 0.4 and 0.6.
            colors[n] = color + new Color(color.r*rand(variance), color.g*rand(variance), color.b*rand(variance));
        }
        var pixels = new Color32[size*size];
        for(int n = 0; n < size; n++){
            for(int m = 0; m < size; m++){
                // Every pixel checks all 300 points, about 315 million distance checks for the
                // whole texture.
                var pos = new Vector2(m, n);
                (int index, float dist) = FindClosest(pos, positions);
                pixels[n*size+m] = colors[index];
            }
        }
        tex.SetPixels32(pixels);
        tex.Apply();        
        return tex;
    }
    (int,float) FindClosest(Vector2 origin, Vector2[] positions){
        // The start value is larger than any distance in the texture (the diagonal is about 1448),
        // so the first point always replaces it.
        float last = 10000000;
        int closest = 0;
        for(int n = 0; n < positions.Length; n++){
            float dist = Vector2.Distance(origin,positions[n]);
            if(dist < last){
                last = dist;
                closest = n;
            }
        }        
        return (closest, last);
    }    
    float rand(float range){
        return Random.Range(-range, range);
    }
}
