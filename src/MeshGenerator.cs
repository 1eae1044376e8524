/*
 * Builds an island terrain as a Res by Res vertex grid spread over Size world units. Heights come
 * from seeded Perlin noise, and vertex colours from height and slope. The coroutine Generate then
 * drives a BuildingGen on the same object through regions, roads, villages, vegetation, cairns,
 * piers, the nav mesh and spawning, yielding a frame between steps while a loading panel shows
 * progress. Vertex i is column plus row times Res, a layout that incline, FlattenArea,
 * AssignColors and the index helpers all assume. Start must fill game, buildingGen and the UI
 * references before Generate runs.
 */
using Unity.AI.Navigation;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class MeshGenerator : MonoBehaviour
{
    Mesh mesh;
    public Vector3[] verts;
    public  Color[] colors;
    int[] triangles;
    public Gradient gradient;
    public Munu player;
    public int sandLevel;
    public int waterLevel;
    public int grassLevel;
    public int stoneLevel;
    /// <summary>
    /// Index into verts of the tallest vertex found by CreateVerts.
    /// </summary>
    public int highestPoint;    
    public Color rockColor;
    public Color pathColor;
    /// <summary>
    /// Slope, measured as summed height difference to the four direct neighbours, above which a
    /// vertex over grassLevel is coloured as rock.
    /// </summary>
    public float rockThreshold;
    public int Res;
    public int Size;
    public NavMeshSurface surface;
    public bool generate;
    public RectTransform loadingUI;
    UnityEngine.UI.Slider progress;
    UnityEngine.UI.Text loadingText;
    BuildingGen buildingGen;
    GameStatus game;

    void OnValidate()
    {
        if(generate)        
            StartCoroutine(Generate());        
        generate = false;
    }
    void Start()
    {
        game = FindObjectOfType<GameStatus>();         
        buildingGen = gameObject.GetComponent<BuildingGen>();
        progress = loadingUI.Find("Progress").GetComponent<UnityEngine.UI.Slider>();
        loadingText = loadingUI.Find("Text").GetComponent<UnityEngine.UI.Text>();        
    }
    public IEnumerator Generate()
    {                
        loadingText.text = "Forming terrain...";
        progress.value = 0;
        player.movingAllowed = false;
        loadingUI.gameObject.SetActive(true);
        // Seeding before any other draw makes the draws that follow repeat for the same seed, as
        // long as they happen in the same order.
        Random.InitState(game.save.seed);        
        mesh = new Mesh();
        // Each yield gives up one frame so the loading text and progress bar can redraw.
        yield return null;
        GetComponent<MeshFilter>().mesh = mesh;   
        CreateVerts();                
        yield return null;
        loadingText.text += "\nImagining territories...";
        buildingGen.CreateRegions();
        progress.value = 0.02f;
        yield return null;
        loadingText.text += "\nBurning forests...";
        buildingGen.ResetVegetation();
        progress.value = 0.04f;
        yield return null;
        loadingText.text += "\nOpening wormhole...";
        progress.value = 0.06f;
        yield return null;
        loadingText.text += "\nConnecting dots...";
        buildingGen.SetupWaypoints();
        buildingGen.DrawRoads();   
        progress.value = 0.07f;     
        yield return null;
        loadingText.text += "\nBuilding villages...";
        buildingGen.PlaceWaypoints();
        progress.value = 0.08f;
        yield return null;
        loadingText.text += "\nPlanting trees...";
        // One n per frame, from Size/10 up to nine tenths of Size. With Size 200 that is n 20 to
        // 179, or 160 frames, each adding 0.0036 to progress before progress is set to 0.85.
        for(int n = Size/10; n < Size - Size/10; n++){
            buildingGen.PlaceVegetation(n);            
            yield return null;
            progress.value += 0.72f/Size;
        }
        loadingText.text += "\nSummoning towers...";
        buildingGen.PlaceCairns();
        buildingGen.PlacePiers();
        progress.value = 0.85f;
        yield return null;
        loadingText.text += "\nTesting ground stability...";
        // The mesh gets its vertices, colours and collider only here, after the placement steps,
        // and before the nav mesh is baked.
        UpdateMesh();
        progress.value = 0.9f;
        yield return null;
        loadingText.text += "\nRunning in circles...";        
        surface.BuildNavMesh();
        progress.value = 0.95f;
        yield return null;
        loadingText.text += "\nPopulating islands...";
        buildingGen.PlacePlayer();        
        buildingGen.PlaceEnemies();
        progress.value = 1f;
        yield return null;
        loadingUI.gameObject.SetActive(false);
        player.movingAllowed = true;
        // Difficulty 0 starts a new game. Any other value only hides the menu.
        if(game.save.difficulty == 0)
            game.NewGame();
        else
            game.ShowMenu(false);
        // Grass goes in after the player can move, one n per frame over the same middle range.
        buildingGen.PlaceCloseGrass();
        yield return null;
        for(int n = Size/10; n < Size - Size/10; n++){
            buildingGen.PlaceGrass(n);
            yield return null;
        }        
    }
    void CreateVerts()
    {
        // Vertices are spaced Size/Res apart. Res 100 and Size 200 place x at 0, 2, 4 and so on.
        verts = new Vector3[Res * Res];
        int i = 0;        
        for (int n = 0; n < Res; n++)
        {                                 
            for (int m = 0; m < Res; m++)
            {                
                var x = m * (float)Size / Res;
                var z = n * (float)Size / Res;
                
                // Three noise octaves: a raw 0 to 50 base, plus zoom 2 with amplitude 25 and zoom
                // 5 with amplitude 10, both centred on zero.
                var height = perlinNoise(false, x, z, 1, 0);
                height += perlinNoise(true, x, z, 2, 1);            
                height += perlinNoise(true, x, z, 5, 2);                                

                // Normalise terrain to circle shape
                var xAbs = Mathf.Abs(m - Res/2);
                var zAbs = Mathf.Abs(n - Res/2);
                var max = Res / 2;
                var dist = Mathf.Sqrt(Mathf.Pow(xAbs, 2) + Mathf.Pow(zAbs, 2));
                // Island falloff with Res 100: max is 50 and the divisor is 30.3. The centre gets
                // strength 1.65 and height times about 1.1. Distance 35 gives strength about 0.5
                // and times about 0.6. Distance 50 gives strength 0 and times about 0.1. Corners
                // go negative and stay near 0.1.
                var strength = (max - dist) / (Res / 3.3f);                
                height *= sigmoid(strength) + 0.1f;
                
                if(height > stoneLevel){            
                    // Rocky noise fades in above stoneLevel. Five units above it, fadeIn is 1 but
                    // sigmoid(0.25) is about 0.05, so the extra relief only takes hold tens of
                    // units higher.
                    var fadeIn = (height - stoneLevel)/5;
                    var fadeOut = sigmoid((height - stoneLevel)/20) * fadeIn;
                    height += perlinNoise(false, x, z, 3, 3) * fadeOut;                
                }                                
                // Keeps the tallest vertex so far by comparing against the vertex at the stored
                // index.
                if(height > verts[highestPoint].y){
                    highestPoint = i;
                }                
                verts[i++] = new Vector3(x, height, z);
            }            
        }
        // Two triangles per grid cell, and (Res-1) squared cells.
        triangles = new int[(Res-1) * (Res-1) * 6];        
        i = 0;
        int j = 0;
        for (int n = 0; n < Res - 1; n++)
        {
            for (int m = 0; m < Res - 1; m++)
            {                
                // Vertex j, the one a row up (j+Res) and the next one in the row (j+1) form the
                // first triangle. The second closes the cell through j+Res+1.
                triangles[i++] = j;
                triangles[i++] = j + Res;
                triangles[i++] = j + 1;
                triangles[i++] = j + 1;
                triangles[i++] = j + Res;
                triangles[i++] = j + Res + 1;
                j++;
            }
            // This extra step skips the last vertex of each row, which starts no cell.
            j++;
        }        
        colors = new Color[verts.Length];
        i = 0;
        while(i < Res*Res)
        {   
            AssignColor(i);   
            i++;
        }        
    }
    /// <summary>
    /// Sums absolute height differences to the vertices dist steps away along x and z. i must lie
    /// at least dist rows from the top and bottom or the index leaves the array. Near a row end the
    /// x neighbours come from the adjacent row.
    /// </summary>
    public float incline(int i , int dist)
    {
        return Mathf.Abs(verts[i].y - verts[i+dist].y) + Mathf.Abs(verts[i].y - verts[i-dist].y) + Mathf.Abs(verts[i].y - verts[i+dist*Res].y) + Mathf.Abs(verts[i].y - verts[i-dist*Res].y);
    }
    /// <summary>
    /// Pulls heights within radius*3 toward the height at i. With radius 2 (dist 6), rad 2 gets
    /// weight 0.0025 and is almost flat, rad 4 gets 0.5 and moves halfway, and rad 6 gets 0.9975
    /// and stays nearly unchanged. Points inside radius flatten further. i must lie dist or more
    /// from the grid edges.
    /// </summary>
    public void FlattenArea(int i, int radius){
        var dist = radius*3;        
        var baseHeight = verts[i].y;
        for(int n = -dist; n <= dist; n++){
            for(int m = -dist; m <= dist; m++){
                var rad = Mathf.Sqrt(m*m+n*n);                
                if(rad <= dist){                        
                    int pos = i + m + n*Res;
                    var str = sigmoid((rad-radius)/(dist-radius));
                    verts[pos].y = Mathf.Lerp(baseHeight, verts[pos].y, str);
                }
            }
        }
        AssignColors(i, dist);
    }
    /// <summary>
    /// Climbs from i to a higher neighbour at each step. It stops at a vertex with no higher
    /// neighbour or after 1000 steps, and returns that index.
    /// </summary>
    public int findHighPoint(int i)
    {
        var pos = i;        
        for (int n = 0; n < 1000; n++)
        {
            var new_pos =  highestNeighbor(pos);
            if(new_pos == pos) break;
            pos = new_pos;
        }        
        return pos;
    }
    public int getIndex(float x, float z)
    {
        // Vertices per world unit; Res 100 and Size 200 give 0.5.
        var ratio = (float)Res/Size; 
        return getIndexScaled(x*ratio,z*ratio);
    }
    /// <summary>
    /// Rounds to the nearest vertex. x 10.4 and z 3.6 give 10 + 4*Res.
    /// </summary>
    public int getIndexScaled(float x, float z){        
        return Mathf.RoundToInt(x) + Mathf.RoundToInt(z) * Res;
    }
    int highestNeighbor(int i)
    {
        // Neighbours are checked in the order +x, -x, +z, -z. The first one higher than i is
        // returned, not necessarily the highest.
        int[] positions = {i+1,i-1,i+Res,i-Res};
        var height = verts[i].y;
        foreach (var item in positions)
        {            
            if(verts[item].y > height)
                return item;
        }
        return i;
    }
    public float sigmoid(float x)
    {
        // A logistic curve centred on 0.5: sigmoid(0) is about 0.0025, sigmoid(0.5) is 0.5 and
        // sigmoid(1) is about 0.9975.
        return 1.0f / (1 + Mathf.Exp(6 - x*12));        
    }    
    float perlinNoise(bool equaliseHeight, float x, float z, int zoomFactor, int seedIteration)
    {
        var zoom = 200f;
        var height = 50f;
        var iterationRes = Res * seedIteration;
        // Seed 123456 gives offsets 123 and 456. Each seedIteration adds Res times itself to both,
        // so every octave samples a different patch of noise.
        var seedX = game.save.seed/1000 + iterationRes;
        var seedZ = game.save.seed%1000 + iterationRes;        
        // Subtracting half the amplitude centres the octave on zero, so equalised octaves add
        // bumps and dips around the base.
        var offset = equaliseHeight ? height/zoomFactor/2 : 0;
        System.Func<float,float> map = (float p) => p/zoom * zoomFactor;
        // zoomFactor raises frequency and lowers amplitude together. Zoom 2 samples at x/100 and
        // peaks at 25.
        return (Mathf.PerlinNoise(map(x) + seedX, map(z) + seedZ) * height / zoomFactor) - offset;
    }    
    public void AssignColors(int i, int size){        
        for(int n = -size; n <= size; n++){
            for(int m = -size; m <= size; m++){
                var pos = i + m + n*Res;                   
                // Path-coloured vertices are skipped so roads survive recolouring. i must lie size
                // or more from the grid edges.
                if(colors[pos] != pathColor)
                    AssignColor(pos);
            }
        }        
    }
    void AssignColor(int i){        
        var sandToGrass = 50f;        
        // InverseLerp clamps height to the 0 to 50 range. Height 25 samples the gradient at 0.5,
        // and heights below 0 sample it at 0.
        float heightPercent = Mathf.InverseLerp(0,sandToGrass,verts[i].y);
        colors[i] = gradient.Evaluate(heightPercent);                        
        // The && means incline only runs for vertices above grassLevel.
        if(verts[i].y > grassLevel && incline(i, 1) > rockThreshold){
            colors[i] = rockColor;        
        }
    }
    void UpdateMesh()
    {
        // Clearing drops the old triangles first, so assigning the new vertices never meets
        // indices from a previous build.
        mesh.Clear();
        mesh.vertices = verts;
        mesh.colors = colors;
        // The 32-bit format is set before the triangles so indices above 65535, which a Res above
        // 256 needs, are accepted.
        mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
        // The collider is assigned after the normals are rebuilt, so physics uses the finished
        // shape.
        GetComponent<MeshCollider>().sharedMesh = mesh;
    }    
}
