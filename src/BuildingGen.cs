/*
 * Populates a terrain mesh from the sibling MeshGenerator with props, waypoints, roads, torches,
 * bridges, enemies, cairns and piers, spawning each prefab at a mesh vertex. Start caches the mesh
 * generator and GameStatus, which every other method reads. The placement methods depend on shared
 * state: CreateRegions must fill regionPoints before PlaceVegetation, SetupWaypoints must fill
 * waypoints before anything calls isWithinWP, PlacePlayer must set playerStartPos before the grass
 * passes, and DrawRoads must fill roadPoints before PlaceEnemies. Roads come from a Dijkstra
 * search over a coarse vertex grid, and each path found is then walked to paint the ground and
 * place torches and bridges.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class BuildingGen : MonoBehaviour {
    /// <summary>
    /// Vertex indices of 30 random seeds above sand level; a vertex's region is the index of its
    /// nearest seed, and region % 3 picks forest, mushrooms or poppies.
    /// </summary>
    int[] regionPoints;
    public GameObject vegetation;
    /// <summary>
    /// isWithinWP loops over this, so nearly every placement pass needs SetupWaypoints to have run
    /// first.
    /// </summary>
    public Waypoint[] waypoints;

    /// <summary>
    /// Torches placed so far; a new torch is refused within 40 units of any of them.
    /// </summary>
    List<Transform> torches;
    /// <summary>
    /// Set by PlacePlayer; both grass passes use it as the centre of a 201 by 201 square.
    /// </summary>
    Vector3 playerStartPos;
    /// <summary>
    /// Road nodes must lie below this height, and isWithinWP treats any point within 3 of it or
    /// above as occupied.
    /// </summary>
    public float castleHeight;

    /// <summary>
    /// Road vertices collected by WalkOnPath, with each road stored out and back; PlaceEnemies
    /// gives them to acolytes as goals.
    /// </summary>
    List<Vector3> roadPoints;

    // astar
    Dictionary<int, float> distMap;
    /// <summary>
    /// Maps each reached node to the node it was reached from, so a waypoint's path is recovered by
    /// following parents back to the start.
    /// </summary>
    Dictionary<int, int> parents;
    /// <summary>
    /// Frontier of reached but unexpanded nodes, re-sorted by distMap after each expansion so index
    /// 0 is the cheapest.
    /// </summary>
    List<int> shortest;

    MeshGenerator m;
    GameStatus game;

    void Start() {
        m = gameObject.GetComponent<MeshGenerator>();
        game = FindObjectOfType<GameStatus>();
    }
    /// <summary>
    /// Spawn parents everything it creates to vegetation, so destroying this one object clears
    /// every spawned prop, torch and waypoint at once.
    /// </summary>
    public void ResetVegetation() {
        Destroy(vegetation);
        vegetation = new GameObject("Vegetation");
    }
    /// <summary>
    /// Handles one row z and skips a tenth of the width at each edge; with Size 1000, x runs from
    /// 100 to 899. The height band is checked first, then the vertex colour.
    /// </summary>
    public void PlaceVegetation(int z) {
        for (int x = m.Size/10; x < m.Size - m.Size/10; x++) {
            int i = m.getIndex(x, z);
            float y = m.verts[i].y;
            if (y >= m.sandLevel) {
                // Between sandLevel and grassLevel only scattered rocks appear, at a 1% chance
                // each.
                if (y < m.grassLevel) { // grass level
                    if (ProbabilityCheck(0.01f)) Spawn(PStructure.ROCK, i, randVector(0.2f), 0, true);
                } else if (m.colors[i] == m.rockColor) {
                    if (ProbabilityCheck(0.1f)) Spawn(PStructure.ROCK, i, randVector(0.2f), 0, true);
                } else if (m.colors[i] == m.pathColor) {
                    if (ProbabilityCheck(0.1f)) Spawn(PStructure.PEBBLE, i, randVector(0.2f), 0, true);
                } else {
                    // Plants are tried only on vertices whose x and z are both multiples of 5,
                    // which spaces them at least 5 vertices apart.
                    if (x % 5 == 0 && z % 5 == 0 && !isWithinWP(m.verts[i])) {
                        int region = getRegion(i);
                        // Regions whose index is not a multiple of 3 count as forest, where each
                        // candidate vertex has a 30% tree chance.
                        if (region % 3 != 0 && ProbabilityCheck(0.3f)) { // trees
                            Transform tree = Spawn(PPlant.TREE, i, Vector3.one, 1, false);
                            // A prop is parented to the tree and made kinematic so that it stays
                            // attached instead of falling under physics. About 3% of trees get a
                            // stick; 0.5% of the remaining trees get an axe.
                            if (ProbabilityCheck(0.03f)) { // tree with stick
                                Transform stick = Instantiate(game.prefabs.get(PWeapon.STICK), tree.position, Quaternion.identity, tree).transform;
                                stick.Rotate(-150, Random.Range(0, 360), 0);
                                // The offset is scaled from the x scale of the tree's first child,
                                // so the prop follows the trunk's size.
                                float s = tree.GetChild(0).localScale.x / 2;
                                stick.position += stick.forward * s + tree.up * 2;
                                stick.GetComponent<Rigidbody>().isKinematic = true;
                            } else if (ProbabilityCheck(0.005f)) { // tree with axe
                                Transform axe = Instantiate(game.prefabs.get(PWeapon.AXE), tree.position, Quaternion.identity, tree).transform;
                                axe.Rotate(-115, Random.Range(0, 360), 0);
                                float s = tree.GetChild(0).localScale.x * 4;
                                axe.position += -axe.forward * s + tree.up * 4;
                                axe.GetComponent<Rigidbody>().isKinematic = true;
                            } else {
                                tree.Rotate(0, Random.Range(0, 360), Random.Range(0f, 5f));
                            }
                        } else {
                            // In these regions amantia gets a 1% chance, and morel gets 1% of the
                            // remaining 99%, so the two never share a vertex.
                            if (region % 3 == 1) { // mushrooms
                                if (ProbabilityCheck(0.01f)) {
                                    Transform amantia = Spawn(PPlant.AMANTIA, i, randVector(1), 0, false);
                                    amantia.Rotate(0, Random.Range(0, 360), Random.Range(0f, 5f));
                                }
                                else if (ProbabilityCheck(0.01f)) {
                                    Transform morel = Spawn(PPlant.MOREL, i, randVector(1), 0, false);
                                    morel.Rotate(0, Random.Range(0, 360), Random.Range(0f, 5f));
                                }
                                
                            }
                            // The poppy roll and the rock roll are independent, so both can land
                            // on the same vertex.
                            if (region % 3 == 0) {
                                if (ProbabilityCheck(0.01f)) {
                                    Transform poppy = Spawn(PPlant.POPPY, i, randVector(1), 0, false);
                                    poppy.Rotate(0, Random.Range(0, 360), Random.Range(0f, 10f));
                                }
                                if (ProbabilityCheck(0.01f)) Spawn(PStructure.ROCK, i, randVector(0.8f), 0, true);
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Covers a 201 by 201 vertex square centred on playerStartPos; PlaceGrass skips that same
    /// square so no vertex is covered twice.
    /// </summary>
    public void PlaceCloseGrass() {
        for (int z = -100; z <= 100; z++) {
            for (int x = -100; x <= 100; x++) {
                int i = m.getIndex(playerStartPos.x + x, playerStartPos.z + z);
                float y = m.verts[i].y;
                if (m.colors[i] != m.rockColor && m.colors[i] != m.pathColor && y >= m.grassLevel && !isWithinWP(m.verts[i])) {
                    Spawn(PPlant.GRASS, i, randVector(0.8f), 0.25f, true);
                }
            }
        }
    }
    /// <summary>
    /// Handles one row z from x = 50 to Size - 51. Vertices within 100 of the start on both axes
    /// are left to PlaceCloseGrass.
    /// </summary>
    public void PlaceGrass(int z) {
        for (int x = 50; x < m.Size-50; x++) {
            int i = m.getIndex(x, z);
            float y = m.verts[i].y;
            bool nearOrigin = Mathf.Abs(playerStartPos.x - x) <= 100 && Mathf.Abs(playerStartPos.z - z) <= 100;
            if (m.colors[i] != m.rockColor && m.colors[i] != m.pathColor && y >= m.grassLevel && !nearOrigin && !isWithinWP(m.verts[i])) {
                Spawn(PPlant.GRASS, i, randVector(0.8f), 0.25f, true);
            }
        }
    }

    // scale: size of prefab ignoring variance, 
    // variance: max distance from true position that the prefab can spawn

    public Transform Spawn(System.Enum prefabIndex, long index, Vector3 scale, float variance = 0, bool rotateFlushToGround = false) {
        Vector3 pos = m.verts[index];
        if (variance > 0) {
            pos = new Vector3(pos.x + rand(variance), pos.y, pos.z + rand(variance));
        }
        Transform t = Instantiate(game.prefabs.get(prefabIndex), pos, Quaternion.identity, vegetation.transform).transform;
        t.localScale = scale;
        if (rotateFlushToGround) {
            // The normal is the cross product of the edges to the next row (index + Res) and the
            // next column (index + 1), so index needs a vertex one row and one column further on.
            Vector3 normal = Vector3.Cross(m.verts[index + m.Res] - m.verts[index], m.verts[index + 1] - m.verts[index]);
            // The upwards argument aligns the object's up axis with the surface normal; the object
            // is then spun a random amount about that normal.
            t.localRotation = Quaternion.LookRotation(Vector3.back, normal);
            t.RotateAround(pos, normal, Random.Range(0, 360));
        }

        return t;
    }

    /// <summary>
    /// Builds 19 candidate sites: the map centre, 6 on a ring of radius 150 and 12 on a ring of
    /// radius 300. The level's flow then gets its waypoints from these at random.
    /// </summary>
    public void SetupWaypoints() {
        torches = new List<Transform>();
        List<Vector2> wpSpots = new List<Vector2>();

        
        wpSpots.Add(new Vector2(m.Size/2, m.Size/2));
        
        int innerSites = 6;
        for (int i = 0; i < innerSites; i++) {
            float angle = 2*Mathf.PI * i / innerSites;
            float x = m.Size/2 + 150 * Mathf.Cos(angle);
            float z = m.Size/2 + 150 * Mathf.Sin(angle);
            wpSpots.Add(new Vector2(x, z));
        }

        int outerSites = 12;
        for (int i = 0; i < outerSites; i++) {
            float angle = 2 * Mathf.PI * i / outerSites;
            float x = m.Size / 2 + 300 * Mathf.Cos(angle);
            float z = m.Size / 2 + 300 * Mathf.Sin(angle);
            wpSpots.Add(new Vector2(x, z));

        }
        // The waypoint count comes from the level's flow.
        waypoints = new Waypoint[Flows.Demo[game.save.level].Length];
        // Runs backwards so RemoveAt leaves earlier indices valid; sites under water or within 150
        // of the peak are dropped while more sites remain than the level has waypoints.
        for (int i = wpSpots.Count - 1; i >= 0; i--) {
            // The Vector2's y component holds the z coordinate.
            int index = m.getIndex(wpSpots[i].x, wpSpots[i].y);
            if (wpSpots.Count > waypoints.Length && (m.verts[index].y < m.waterLevel || Vector3.Distance(m.verts[m.highestPoint], m.verts[index]) < 150)) {
                wpSpots.RemoveAt(i);
            }
        }

        if (wpSpots.Count < waypoints.Length) print("OH NO");
        for (int i = 0; i < waypoints.Length; i++) {
            // The chosen site is removed after use, so no two waypoints share a site.
            int wp = Random.Range(0, wpSpots.Count);
            // The prefab for waypoint i is the i-th entry of the level's flow; it is spawned at
            // vertex 0, and Setup then receives the chosen site.
            waypoints[i] = Spawn(Flows.Demo[game.save.level][i], 0, Vector3.one).GetComponent<Waypoint>();
            
            waypoints[i].m = m;
            waypoints[i].bGen = this;
            waypoints[i].game = game;
            waypoints[i].Setup(wpSpots[wp]);

            wpSpots.RemoveAt(wp);
        }
    }
    public void PlaceWaypoints() {
        for (int i = 0; i < waypoints.Length; i++) {
            waypoints[i].Place();
        }
    }
    public void PlacePlayer() {
        // find position above first waypoint and set player to it
        playerStartPos = waypoints[0].transform.position + Vector3.up * 2;
        game.player.character.enabled = false;
        game.player.character.transform.position = playerStartPos;
        game.player.character.enabled = true;
        game.player.Init();
    }
    public void PlaceEnemies() {
        // find nearest tile on road to first waypoint
        if (game.save.level > 0 && roadPoints.Count > 0) {
            int startingRoadNode = m.getIndex(roadPoints[0].x, roadPoints[0].z);
            for (int i = 0; i <= roadPoints.Count / 100; i++) {
            Enemy enemy = Spawn(PEnemy.ACOLYTE , startingRoadNode, Vector3.one, 0).GetComponentInChildren<Enemy>();
            enemy.randomizeStartGoal = true;
            List<Vector3> goals = enemy.goals;
            
            for (int j = 0; j < roadPoints.Count; j++) {
                goals.Add(roadPoints[j]);
            }
        }
        }
        
        // populate structs inside/around waypoints
        for (int i = 1; i < waypoints.Length; i++) {
            waypoints[i].Populate();
        }
    }
    /// <summary>
    /// Places 5 cairns at distinct high points. A draw below sand level, a repeated high point or
    /// one inside a waypoint is retried by stepping i back.
    /// </summary>
    public void PlaceCairns() {
        int[] locations = new int[5];
        for (int i = 0; i < 5; i++) {
            int rand = Random.Range(0, m.Res * m.Res);
            if (m.verts[rand].y < m.sandLevel) {
                i--; continue;
            }
            int high = m.findHighPoint(rand);
            if (locations.Contains(high) || isWithinWP(m.verts[high])) {
                i--; continue;
            }
            locations[i] = high;
            Spawn(PStructure.CAIRN, high, Vector3.one);
        }
    }
    /// <summary>
    /// Builds two piers, one from the left edge and one from the right edge, each at a random z.
    /// The start walks toward the map centre until it reaches land, for at most 1000 steps.
    /// </summary>
    public void PlacePiers() {
        for (int pi = 0; pi < 2; pi++) {
            int z = Random.Range(0, m.Res);
            Vector2 start = pi == 0 ? new Vector2(0, z) : new Vector2(m.Res-1, z);
            
            // Each step is 1/100 of the vector to the centre; with Res 500 and start (0, 100), the
            // step is (2.5, 1.5), and 100 steps would reach the centre.
            Vector2 fromOrigin = (Vector2.one * m.Res / 2 - start) / 100;
            int i = m.getIndexScaled(start.x, start.y);
            for (int limit = 0; limit < 1000; limit++) {
                if (m.verts[i].y > m.waterLevel) break;
                start += fromOrigin; 
                i = m.getIndexScaled(start.x, start.y); 
            }
            // Points 3 steps to either side, perpendicular to the heading; both must be above
            // water, and the landing outside any waypoint, or the pier is retried.
            Vector2 side1 = start + new Vector2(-fromOrigin.y, fromOrigin.x) * 3;
            Vector2 side2 = start + new Vector2(fromOrigin.y, -fromOrigin.x) * 3;
            int j = m.getIndexScaled(side1.x, side1.y);
            int k = m.getIndexScaled(side2.x, side2.y);

            if (m.verts[j].y < m.waterLevel || m.verts[k].y < m.waterLevel || isWithinWP(m.verts[i])) {
                pi--; continue;
            }
            Transform pier = Spawn(PStructure.PIER, i, Vector3.one);
            // The pier's forward axis points straight up and its up axis points from the landing
            // vertex toward the map centre; it is then rolled -90 degrees about its local z axis.
            Vector3 normal = new Vector3(m.Size/2, 0, m.Size/2) - m.verts[i];
            pier.rotation = Quaternion.LookRotation(Vector3.up, normal);
            pier.Rotate(0, 0, -90);
        }
    }

    /// <summary>
    /// Runs Dijkstra from the waypoint nearest vertex (500, 500). Whenever the cheapest frontier
    /// node is another waypoint's vertex, the path back to the start is walked and drawn. The
    /// search stops when the frontier empties or after a million expansions.
    /// </summary>
    public void DrawRoads() {
        int first = ClosestWaypoint(m.getIndex(500, 500));
        int start = waypoints[first].index;
        int i = start;
        // vertices between neighbouring road nodes
        int nodeSpacing = 10;

        // Dijkstra's algorithm
        // tentative dist from start
        distMap = new Dictionary<int, float>();
        // map each node to the node it came from
        parents = new Dictionary<int, int>();
        // keep track of points with finalized shortest distance (also I THINK its sorted by distance)
        shortest = new List<int>() { i };

        // save the points along the road so we can go a lil more crazy for our path
        roadPoints = new List<Vector3>();
        for (int limit = 0; limit < 1000000; limit++) {
            if (shortest.Count == 0) break;
            i = shortest[0];
            
            for (int j = 0; j < waypoints.Length; j++) {
                if (j != first && i == waypoints[j].index) {
                    int pathNode = i;
                    List<Vector2> path = new List<Vector2>();
                    // Follows parents from the waypoint back toward the start for at most 1000
                    // hops, keeping every third node plus the start, so the path runs from the
                    // waypoint to the start.
                    for (int lim = 0; lim < 1000; lim++) {
                        int next = parents.GetValueOrDefault(pathNode);
                        if (lim % 3 == 0) {
                            path.Add(new Vector2(m.verts[pathNode].x, m.verts[pathNode].z));
                        }
                        pathNode = next;
                        if (pathNode == start) {
                            path.Add(new Vector2(m.verts[pathNode].x, m.verts[pathNode].z));
                            WalkOnPath(path);
                            break;
                        }
                    }
                    // Only the first waypoint matching this node is handled.
                    break;
                }
            }
            for (int rx = -1; rx <= 1; rx++) {
                for (int rz = -1; rz <= 1; rz++) {
                    // Neighbours are nodeSpacing (10) vertices apart in a 3x3 pattern, so the road
                    // uses a coarse grid.
                    AddDist(i, i + nodeSpacing * rx - m.Res * nodeSpacing * rz);
                }
            }


            // AddDist never revisits a node already in distMap, so each node keeps the cost it was
            // first given; a cheaper route found later does not replace it.
            shortest.Remove(shortest[0]);
            shortest.Sort((x, y) => distMap.GetValueOrDefault(x).CompareTo(distMap.GetValueOrDefault(y)));
        }
    }

    /// <summary>
    /// A neighbour is accepted only if it is unreached, its height lies between sandLevel - 5 and
    /// castleHeight, and its incline is below rockThreshold. Its cost adds distance / 100, the
    /// absolute climb, and 20 if it lies below grassLevel; a 10-unit hop that climbs 2 on grass
    /// adds 0.1 + 2 = 2.1.
    /// </summary>
    void AddDist(int i, int j) {
        // check that node is not already processed and isn't obstructed
        if (!distMap.ContainsKey(j) && m.verts[j].y > m.sandLevel - 5 && m.verts[j].y < castleHeight && m.incline(j, 1) < m.rockThreshold) {

            // euclidean distance 
            float dist = Vector3.Distance(m.verts[i], m.verts[j]) / 100;
            float climb = Mathf.Abs(m.verts[i].y - m.verts[j].y);
            float grassPenalty = m.verts[j].y < m.grassLevel ? 20 : 0;
            float tentDist = distMap.GetValueOrDefault(i) + dist + climb + grassPenalty;
            distMap.Add(j, tentDist);
            shortest.Add(j);
            parents.Add(j, i);
        }
    }


    /// <summary>
    /// Steps between path points in 20 substeps and eases the heading from the previous segment's
    /// step toward the current one, which rounds the corners. Each land substep paints a 7 by 7
    /// patch with the path colour. A run of water ends with a bridge log, and each segment that
    /// ends on land gets a torch tried beside it.
    /// </summary>
    void WalkOnPath(List<Vector2> path) {
        Vector2 pos = path[0];
        Vector2 lastStep = Vector2.zero;
        bool lastWater = false;
        int waterorigin = 0;
        int added = 0;
        for (int i = 1; i < path.Count; i++) {
            // The heading moves 1/20 of the way toward step on each substep, so it equals step
            // after 20. From rest with step (1, 0), the headings run 0.05, 0.10 and so on to 1.0,
            // which covers 10.5 units instead of 20.
            Vector2 step = (path[i] - path[i - 1]) / 20;
            Vector2 heading = lastStep;
            for (int j = 0; j < 20; j++) {
                heading += (step - lastStep) / 20;
                pos += heading;

                int index = m.getIndex(pos.x, pos.y);
                bool water = m.verts[index].y < m.waterLevel;

                // Only the middle substep of each segment is recorded, and only beyond 100 units
                // from waypoint 0.
                if (j == 10 && Vector3.Distance(m.verts[index], waypoints[0].transform.position) > 100) {
                    roadPoints.Add(m.verts[index]);
                    added++;
                }
                if (water) {
                    if (!lastWater) {
                        // Remembers the first water vertex of the run, where the bridge will
                        // start.
                        waterorigin = index;
                    }
                } else {
                    
                    if (lastWater) PlaceBridge(waterorigin, index);
                    // Each index offset spans rx columns and rz rows, painting a 7 by 7 square
                    // centred on the road.
                    for (int rx = -3; rx <= 3; rx++) {
                        for (int rz = -3; rz <= 3; rz++) {
                            int c = index + rx + rz * m.Res;
                            m.colors[c] = m.pathColor;
                        }
                    }

                }
                lastWater = water;
            }
            // place torches
            if (!lastWater) {
                // (heading.y, -heading.x) is the heading turned a quarter turn clockwise, so the
                // torch sits to one side at four times the heading's length.
                int torchpos = m.getIndex(pos.x + heading.y * 4, pos.y - heading.x * 4);
                placeTorch(torchpos);
            }
            lastStep = step;
        }

        // reverse the path
        int count = roadPoints.Count - added;
        List<Vector3> reverse = roadPoints.GetRange(count, added);
        reverse.Reverse();
        roadPoints.InsertRange(count, reverse);
    }

    private void PlaceBridge(int from, int to) {
        float dist = Vector3.Distance(m.verts[from], m.verts[to]);
        // The log is stretched along z by the gap divided by 10, so a 40-unit crossing gives z
        // scale 4, and LookAt aims that axis at the landing.
        Vector3 scale = new Vector3(1, 1, dist / 10);
        Spawn(PStructure.LOG, from, scale).LookAt(m.verts[to]);
    }

    /// <summary>
    /// The torch is skipped if another torch is within 40 units on the ground plane, or if the spot
    /// is inside a waypoint or near the castle height.
    /// </summary>
    void placeTorch(int index) {
        bool clear = true;
        for (int i = 0; i < torches.Count; i++) {
            if (Vector2.Distance(new Vector2(torches[i].position.x, torches[i].position.z), new Vector2(m.verts[index].x, m.verts[index].z)) < 40) {
                clear = false;
            }
        }

        if (clear && !isWithinWP(m.verts[index])) torches.Add(Spawn(PStructure.TORCH, index, Vector3.one));
    }
    
    /// <summary>
    /// True when the point's ground-plane distance to any waypoint is under that waypoint's size,
    /// or when its height is within 3 of castleHeight or above.
    /// </summary>
    bool isWithinWP(Vector3 point) {
        for (int i = 0; i < waypoints.Length; i++) {
            if (Vector2.Distance(new Vector2(waypoints[i].transform.position.x, waypoints[i].transform.position.z), new Vector2(point.x, point.z)) < waypoints[i].size) {
                return true;
            }
        }
        if (point.y >= castleHeight - 3) {
            return true;
        } 
        return false;
    }

    private void OnDrawGizmos() {
    }
    /// <summary>
    /// A seed below sand level is redrawn by stepping i back, so all 30 seeds end up at or above
    /// sandLevel.
    /// </summary>
    public void CreateRegions() {
        regionPoints = new int[30];
        for (int i = 0; i < regionPoints.Length; i++) {
            regionPoints[i] = Random.Range(0, m.Res * m.Res);
            if (m.verts[regionPoints[i]].y < m.sandLevel) {
                i--;
            }
        }
    }
    /// <summary>
    /// Compares the vertex with all 30 seed positions on each call, so regions form nearest-seed
    /// cells.
    /// </summary>
    int getRegion(int i) {
        return FindClosest(m.verts[i], regionPoints.Select(rp => m.verts[rp]).ToArray()).index;
    }
    int ClosestWaypoint(int i) {
        return FindClosest(m.verts[i], waypoints.Select(wp => wp.transform.position).ToArray()).index;
    }
    public float DistanceToClosestWaypoint(int i) {
        return FindClosest(m.verts[i], waypoints.Select(wp => wp.transform.position).ToArray()).dist;
    }
    /// <summary>
    /// Returns index 0 and distance 10000000 when positions is empty or every entry is at least
    /// that far away.
    /// </summary>
    public (int index, float dist) FindClosest(Vector3 origin, Vector3[] positions) {
        int index = 0;
        float min = 10000000f;
        for (int i = 0; i < positions.Length; i++) {
            float dist = Vector3.Distance(origin, positions[i]);
            if (dist < min) {
                min = dist;
                index = i;
            }
        }
        return (index, min); 
    }

    /// <summary>
    /// Random.Range for floats can return 1, but any probability at or below 0 never passes; for
    /// example, 0.3 passes about 30% of the time.
    /// </summary>
    bool ProbabilityCheck(float probability) {
        return Random.Range(0f, 1f) < probability;
    }

    float rand(float range) {
        return Random.Range(-range, range);
    }
    /// <summary>
    /// Each axis varies independently within ±25% of size; for size 0.8, each axis lands between
    /// 0.6 and 1.0.
    /// </summary>
    Vector3 randVector(float size) {
        return new Vector3(size + rand(0.25f)*size, size + rand(0.25f)*size, size + rand(0.25f)*size);
    }
}
