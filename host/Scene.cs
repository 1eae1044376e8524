// The game's scene, built in code from the names the scripts look up, with the values the
// inspector would hold. Tests build the same scene.
using System;
using System.IO;
using System.Linq;
using TMPro;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Host {
    /// <summary>
    /// Scene holds the objects Build creates. Build calls its steps in a fixed order because later
    /// steps read what earlier ones set. BuildHero reads the arrow from prefabs. BuildTerrain hands
    /// munu to meshGen. BuildStatus writes meshGen.loadingUI and munu's health and herbs sliders.
    /// </summary>
    public class Scene {
        public GameStatus game;
        public MeshGenerator meshGen;
        public BuildingGen buildingGen;
        public PrefabManager prefabs;
        public Munu munu;
        public Raven raven;
        public InputActionAsset actions;
        public Camera camera;

        /// <summary>
        /// Each call reads Input/Controls.inputactions under the application's base directory and
        /// returns a new asset. File.ReadAllText throws if the file or folder is missing.
        /// </summary>
        public static InputActionAsset LoadActions() =>
            InputActionAsset.FromJson(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Input", "Controls.inputactions")));

        /// <summary>Builds the scene; the loop's first frame starts it.</summary>
        public static Scene Build() {
            // The three resets run before any game object is created below.
            Loop.Reset();
            Props.Clear();
            InputSystem.Reset();
            Display.main.systemWidth = 1920;
            Display.main.systemHeight = 1080;
            // Four quality names, so valid quality indices run from 0 to 3.
            QualitySettings.names = new[] { "Low", "Medium", "High", "Ultra" };
            // The asset is loaded and enabled here because BuildStatus walks actionMaps[0] to
            // build one rebind row per action. WithAction throws for an enabled action, so a
            // rebind has to disable its action first.
            Scene s = new Scene { actions = LoadActions() };
            s.actions.Enable();
            new GameObject("EventSystem", typeof(EventSystem));
            GameObject sun = new GameObject("Sun", typeof(Light));
            // The sun's transform is later handed to GameStatus as timeSystem.
            sun.transform.rotation = Quaternion.Euler(50, -30, 0);
            // The manager must exist before BuildPrefabs fills its arrays.
            s.prefabs = new GameObject("PrefabManager").AddComponent<PrefabManager>();
            s.BuildPrefabs();
            s.BuildHero();
            s.BuildTerrain();
            s.BuildStatus(sun.transform);
            GameObject water = Props.Water();
            // Props.Water returns a template. The placed copy is renamed "Water", which replaces
            // the "(Clone)" suffix Instantiate adds.
            UnityEngine.Object.Instantiate(water, new Vector3(0, 15.5f, 0), Quaternion.identity).name = "Water";
            return s;
        }

        void BuildPrefabs() {
            // One entry per PWeapon value in Enum.GetValues order, which is sorted by value. NONE
            // maps to null, so any other weapon sits at the position of its value in that order.
            prefabs.weapons = Enum.GetValues<PWeapon>().Select(w => w == PWeapon.NONE ? null : Props.Weapon(w)).ToArray();
            GameObject grass = Props.Obj("Grass", Props.PrefabRoot);
            // Six plant templates, with Grass first.
            prefabs.plants = new[] {
                grass, Props.Obj("Seagrass", Props.PrefabRoot), Props.Flower("Poppy", Effect.POPPY),
                Props.Herb("Amanita", Effect.AMANITA), Props.Herb("Morel", Effect.MOREL), Props.Tree(),
            };
            GameObject torch = Props.Prefab("Torch", new Color(0.4f, 0.3f, 0.2f));
            torch.AddComponent<Light>();
            // The three LOD distances rise from 20 to 50 to 100.
            LightLOD lod = torch.AddComponent<LightLOD>();
            (lod.distLOD0, lod.distLOD1, lod.distLOD2) = (20, 50, 100);
            GameObject pier = Props.Prefab("Pier", new Color(0.4f, 0.3f, 0.2f), false);
            BoxCollider stand = pier.AddComponent<BoxCollider>();
            (stand.isTrigger, stand.size, stand.center) = (true, new Vector3(4, 4, 10), new Vector3(0, 2, 5));
            // The MagicHand shape is a child of the pier, so copies of the pier carry their own
            // hand.
            pier.AddComponent<Pier>().magicHand = Props.Shape("MagicHand", pier.transform, Color.white, false);
            GameObject runeRock = Props.Prefab("RuneRock", Color.gray);
            Props.Obj("Rune", runeRock.transform, typeof(RectTransform), typeof(Image));
            GameObject runePlate = Props.Prefab("RunePlate", Color.gray, false);
            GameObject plate = Props.Shape("Plate", runePlate.transform, Color.gray);
            // This reads the BoxCollider that Props.Shape put on the plate and makes it a trigger,
            // so the plate detects what steps on it without blocking it.
            plate.GetComponent<BoxCollider>().isTrigger = true;
            plate.transform.localPosition = new Vector3(0, 0.2f, 0);
            Props.Obj("Rune", plate.transform, typeof(RectTransform), typeof(Image));
            PressurePlate pp = plate.AddComponent<PressurePlate>();
            (pp.up, pp.down) = (Props.Audio(plate, "up"), Props.Audio(plate, "down"));
            // Ten structure templates. The torch, pier, rune rock and rune plate are the ones
            // configured above.
            prefabs.structures = new[] {
                Props.Prefab("Grey rock", Color.gray), Props.Prefab("Pebble", Color.gray), torch, Props.Cairn(), pier,
                Props.Prefab("Log", new Color(0.4f, 0.3f, 0.2f)), Props.Prefab("House", new Color(0.5f, 0.4f, 0.3f)),
                Props.Prefab("Fireplace", new Color(0.3f, 0.3f, 0.3f)), runeRock, runePlate,
            };
            // One waypoint template per PWaypoint value, built by Waypoint(id) in enum order.
            prefabs.waypoints = Enum.GetValues<PWaypoint>().Select(Waypoint).ToArray();
            // Enemies are built last. The lambda lets Props.Enemy fetch weapons through
            // prefabs.get, which already has the weapons array filled.
            prefabs.enemies = Enum.GetValues<PEnemy>().Select(e => Props.Enemy(e, w => prefabs.get(w))).ToArray();
        }

        /// <summary>
        /// Builds one waypoint template and picks its component by id. The size line after the
        /// switch reads GetComponent&lt;Waypoint&gt;, so every component added in a branch has to
        /// be a Waypoint or derive from one.
        /// </summary>
        GameObject Waypoint(PWaypoint id) {
            GameObject go = Props.Obj(id.ToString(), Props.PrefabRoot);
            Transform t = go.transform;
            switch (id) {
                case PWaypoint.TUTORIAL:
                    Tutorial tutorial = go.AddComponent<Tutorial>();
                    // The tutorial reward is a health-upgrade herb whose pickup unlocks the
                    // portal.
                    tutorial.reward = Props.Herb("Reward", Effect.UPGRADE_HEALTH);
                    tutorial.reward.transform.SetParent(t, false);
                    tutorial.reward.GetComponent<Pickup>().unlockPortal = true;
                    tutorial.reward.GetComponent<Pickup>().promptText = "Take the reward";
                    GameObject fallen = Props.FallenFir();
                    fallen.transform.SetParent(t, false);
                    tutorial.fallenFir = fallen.transform;
                    // The stick is a copy of the STICK weapon prefab, parented to the fallen fir
                    // and placed 1.5 units along it.
                    GameObject stick = UnityEngine.Object.Instantiate(prefabs.get(PWeapon.STICK), fallen.transform);
                    stick.name = "Stick";
                    stick.transform.localPosition = new Vector3(1.5f, 0.5f, 0);
                    // Kinematic, so physics does not move the stick off the log.
                    stick.GetComponent<Rigidbody>().isKinematic = true;
                    break;
                case PWaypoint.PORTAL:
                    go.AddComponent<Portal>();
                    BoxCollider gate = go.AddComponent<BoxCollider>();
                    (gate.isTrigger, gate.enabled, gate.size, gate.center) = (true, false, new Vector3(4, 6, 2), new Vector3(0, 3, 0));
                    // The visible portal shape also starts inactive, like the gate collider.
                    Props.Shape("Portal", t, new Color(0.5f, 0, 0.8f), false).SetActive(false);
                    break;
                case PWaypoint.TROKAR:
                    go.AddComponent<TrokarWP>();
                    GameObject trokar = Props.Shape("Trokar", t, new Color(0.4f, 0.3f, 0.2f));
                    // The Interactable layer is looked up by name; NameToLayer returns -1 for an
                    // unknown layer name.
                    trokar.layer = LayerMask.NameToLayer("Interactable");
                    trokar.transform.localPosition = new Vector3(0, 1, 3);
                    // The outline starts disabled.
                    trokar.AddComponent<Outline>().enabled = false;
                    trokar.AddComponent<Trokar>().promptText = "Talk to Trokar";
                    break;
                case PWaypoint.VILLAGE: go.AddComponent<Village>(); break;
                case PWaypoint.CASTLE:
                    Castle castle = go.AddComponent<Castle>();
                    castle.tower = Props.Prefab("Tower", Color.gray);
                    castle.wall = Props.Prefab("Wall", Color.gray);
                    castle.gate = Props.Prefab("Gate", Color.gray);
                    // The castle's name label is a TextMeshPro text reading "Castle".
                    Props.Obj("Name", t, typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>().text = "Castle";
                    break;
                case PWaypoint.PUZZLE_RUNE:
                    go.AddComponent<RunePuzzle>().rewardSound = Props.Audio(go, "reward");
                    // The puzzle reward is a hidden child one unit above the waypoint.
                    Reward(t);
                    break;
                case PWaypoint.PUZZLE_ANOMALY:
                    Anomaly anomaly = go.AddComponent<Anomaly>();
                    anomaly.pedestal = Props.Prefab("Pedestal", Color.white);
                    anomaly.puddle = Props.Prefab("Puddle", Color.black, false);
                    anomaly.blackMat = Props.Mat("Black", Color.black);
                    (anomaly.backgroundSound, anomaly.newSound, anomaly.oldSound, anomaly.rewardSound) =
                        (Props.Audio(go, "background"), Props.Audio(go, "new"), Props.Audio(go, "old"), Props.Audio(go, "reward"));
                    Props.Shape("Anomaly", t, Color.magenta, false);
                    Reward(t);
                    break;
                case PWaypoint.BOSS_DREYGOR: go.AddComponent<BossDreygor>().spike = Props.Prefab("Spike", Color.gray); break;
                case PWaypoint.BOSS_REMJA: go.AddComponent<BossRemja>().tower = Props.Prefab("RemjaTower", Color.gray); break;
                default: go.AddComponent<Waypoint>(); break;
            }
            // VILLAGE and CASTLE get 30, PORTAL gets 5, and every other id gets 10. For example,
            // TROKAR gives 10.
            go.GetComponent<Waypoint>().size = id == PWaypoint.VILLAGE || id == PWaypoint.CASTLE ? 30 : id == PWaypoint.PORTAL ? 5 : 10;
            return go;
        }

        /// <summary>
        /// Creates an herb-upgrade reward under parent, one unit up, and inactive. SetParent with
        /// false keeps its local values relative to the new parent.
        /// </summary>
        static GameObject Reward(Transform parent) {
            GameObject reward = Props.Herb("Reward", Effect.UPGRADE_HERBS);
            reward.transform.SetParent(parent, false);
            reward.transform.localPosition = Vector3.up;
            reward.SetActive(false);
            return reward;
        }

        /// <summary>The align puzzle, which no flow spawns, as a level designer places it: pillar prefab,
        /// hidden reward, its sound and the marked align position 40 units in front of the centre.</summary>
        public static AlignPuzzle AlignPuzzle(Vector3 at, Quaternion rotation) {
            GameObject go = new GameObject("AlignPuzzle");
            go.transform.SetPositionAndRotation(at, rotation);
            // The returned reward is not kept, but it stays a child of the puzzle object.
            Reward(go.transform);
            // The offset is local, so its world position is at plus rotation times (0, 2.5, -40).
            // With at at the origin and an identity rotation, that is (0, 2.5, -40).
            Props.Obj("AlignPosition", go.transform).transform.localPosition = new Vector3(0, 2.5f, -40);
            AlignPuzzle puzzle = go.AddComponent<AlignPuzzle>();
            (puzzle.pillar, puzzle.rewardSound) = (Props.Prefab("Pillar", Color.gray), Props.Audio(go, "reward"));
            return puzzle;
        }

        /// <summary>The anomaly door, which no flow spawns: its Physical child starts hidden.</summary>
        public static AnomalyDoor AnomalyDoor(Vector3 at) {
            GameObject go = new GameObject("AnomalyDoor");
            go.transform.position = at;
            // Physical is the door's only shape, and it starts inactive.
            Props.Shape("Physical", go.transform, Color.magenta).SetActive(false);
            return go.AddComponent<AnomalyDoor>();
        }

        /// <summary>The hero: the CharacterController root "Munu" with Pivot and camera, the body, and
        /// the Munu object with its slots.</summary>
        void BuildHero() {
            GameObject root = new GameObject("Munu", typeof(CharacterController));
            root.layer = LayerMask.NameToLayer("Player");
            // The hero starts at (500, 50, 500) in world space.
            root.transform.position = new Vector3(500, 50, 500);
            CharacterController controller = root.GetComponent<CharacterController>();
            (controller.center, controller.height, controller.radius) = (Vector3.up, 2f, 0.5f);
            Transform pivot = Props.Obj("Pivot", root.transform).transform;
            pivot.localPosition = new Vector3(0, 1.5f, 0);
            GameObject cam = Props.Obj("Camera", pivot, typeof(Camera));
            // The MainCamera tag is what Camera.main looks up.
            cam.tag = "MainCamera";
            // The camera sits 1 unit above and 6 behind the pivot, which is 2.5 units above and 6
            // behind the root.
            cam.transform.localPosition = new Vector3(0, 1, -6);
            camera = cam.GetComponent<Camera>();
            Transform body = Props.Obj("Body", root.transform).transform;
            GameObject model = Props.Shape("Munu", body, new Color(0.8f, 0.7f, 0.6f), false);
            model.layer = LayerMask.NameToLayer("Player");
            CapsuleCollider reach = model.AddComponent<CapsuleCollider>();
            (reach.isTrigger, reach.center, reach.height, reach.radius) = (true, Vector3.up, 2f, 1.5f);
            // The kinematic body lets the trigger capsule report contacts while the
            // CharacterController does the moving.
            model.AddComponent<Rigidbody>().isKinematic = true;
            model.AddComponent<Animator>();
            Props.Sounds(model, "footsteps");
            munu = model.AddComponent<Munu>();
            // CharacterParts must fill rHandSlot before it is reparented below.
            Props.CharacterParts(munu, model.transform);
            munu.character = controller;
            // The right hand bone at chest height; as in the aiming pose, its up axis points ahead,
            // the way Character turns the held arrow and shoots it.
            Transform hand = Props.Obj("RightHand", model.transform).transform;
            (hand.localPosition, hand.localRotation) = (new Vector3(0.3f, 1.3f, 0.3f), Quaternion.Euler(90, 0, 0));
            // With false, the slot keeps its local pose under the hand bone.
            munu.rHandSlot.SetParent(hand, false);
            munu.quiver = Props.Obj("Quiver", model.transform);
            munu.rhArmIK = Props.Obj("RHArmIK", model.transform.Find("Rig"), typeof(UnityEngine.Animations.Rigging.TwoBoneIKConstraint))
                .GetComponent<UnityEngine.Animations.Rigging.TwoBoneIKConstraint>();
            munu.rhTarget = Props.Obj("RHTarget", model.transform).transform;
            munu.target = Props.Obj("Target", root.transform).transform;
            // This reads the ARROW template, which BuildPrefabs must already have created.
            munu.arrow = prefabs.get(PWeapon.ARROW);
            GameObject area = Props.Obj("InteractArea", body, typeof(BoxCollider));
            area.layer = LayerMask.NameToLayer("Player");
            // The interact trigger sits under Body, 1 unit up and 1.5 ahead.
            area.transform.localPosition = new Vector3(0, 1, 1.5f);
            area.GetComponent<BoxCollider>().isTrigger = true;

            // A null parent places the raven at the scene root, apart from the hero.
            GameObject ravenObj = Props.Shape("Raven", null, Color.black, false);
            ravenObj.AddComponent<CharacterController>();
            ravenObj.AddComponent<Animator>();
            raven = ravenObj.AddComponent<Raven>();
            (raven.animator, raven.character, raven.speed) = (ravenObj.GetComponent<Animator>(), ravenObj.GetComponent<CharacterController>(), 0.5f);
        }

        void BuildTerrain() {
            GameObject terrain = new GameObject("Terrain", typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider));
            terrain.layer = LayerMask.NameToLayer("Ground");
            terrain.GetComponent<MeshRenderer>().sharedMaterial = Props.Mat("Terrain", Color.white);
            // Vegetation is created first so that the Find call below returns this object.
            new GameObject("Vegetation");
            meshGen = terrain.AddComponent<MeshGenerator>();
            buildingGen = terrain.AddComponent<BuildingGen>();
            buildingGen.vegetation = GameObject.Find("Vegetation");
            buildingGen.castleHeight = 1000;
            // BuildNavMesh on NavMeshSurface does nothing, and NavMeshAgent.Step walks straight
            // along the ground under it.
            meshGen.surface = terrain.AddComponent<NavMeshSurface>();
            // This needs munu, so BuildHero must run first.
            meshGen.player = munu;
            (meshGen.Res, meshGen.Size) = (2000, 1000);
            (meshGen.sandLevel, meshGen.waterLevel, meshGen.grassLevel, meshGen.stoneLevel) = (17, 16, 22, 45);
            meshGen.rockThreshold = 2f;
            meshGen.rockColor = new Color(0.45f, 0.43f, 0.4f);
            meshGen.pathColor = new Color(0.55f, 0.45f, 0.3f);
            meshGen.gradient = new Gradient();
            // Colour keys sit at 0, 0.34, 0.45 and 1. Alpha is 1 at both ends, so the gradient is
            // opaque throughout.
            meshGen.gradient.SetKeys(new[] {
                new GradientColorKey(new Color(0.1f, 0.2f, 0.5f), 0f), new GradientColorKey(new Color(0.85f, 0.8f, 0.55f), 0.34f),
                new GradientColorKey(new Color(0.3f, 0.6f, 0.2f), 0.45f), new GradientColorKey(new Color(0.2f, 0.45f, 0.15f), 1f),
            }, new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) });
        }

        /// <summary>
        /// Builds every UI panel and hides most of them, then adds GameStatus last, after all of
        /// its children exist.
        /// </summary>
        void BuildStatus(Transform sun) {
            GameObject statusObj = new GameObject("GameStatus");
            Transform ui = statusObj.transform;
            // The menu camera starts disabled.
            Props.Obj("MenuCamera", ui, typeof(Camera)).GetComponent<Camera>().enabled = false;
            GameObject menu = Props.Obj("Menu", ui);
            Button(Props.Obj("Container", menu.transform).transform, "Resume");
            Props.Obj("Image", menu.transform, typeof(RectTransform), typeof(Image));
            menu.SetActive(false);
            GameObject newGame = Props.Obj("NewGame", ui);
            // Three difficulty buttons: Easy, Normal and Hard.
            foreach (string d in new[] { "Easy", "Normal", "Hard" }) Button(newGame.transform, d);
            newGame.SetActive(false);

            Transform settings = Props.Obj("Settings", ui).transform;
            Transform container = Props.Obj("Container", settings).transform;
            Text(Props.Obj("Quality", container).transform, "Selected");
            Text(Props.Obj("Resolution", container).transform, "Selected");
            foreach (string t in new[] { "ShowFPS", "Fullscreen" }) Props.Obj(t, container, typeof(RectTransform), typeof(Toggle));
            foreach (string s in new[] { "LookSens", "Brightness", "SoundVol", "MusicVol" }) Props.Obj(s, container, typeof(RectTransform), typeof(Slider));
            settings.gameObject.SetActive(false);

            Transform controls = Props.Obj("Controls", ui).transform;
            // One child per action in the first action map, each with a Gamepad and an MnK label.
            // Indexing [0] throws if the asset has no maps.
            foreach (InputAction a in actions.actionMaps[0].actions) {
                GameObject c = Props.Obj(a.name, controls);
                Text(Props.Obj("Gamepad", c.transform).transform, "Text");
                Text(Props.Obj("MnK", c.transform).transform, "Text");
                c.AddComponent<ControlRebind>().inputActions = actions;
            }
            controls.gameObject.SetActive(false);

            Transform load = Props.Obj("Load", ui).transform;
            // status is still null here. The delete callbacks read the variable when they run, so
            // they reach the GameStatus assigned further down, and only after that assignment.
            GameStatus status = null;
            for (int i = 1; i <= 3; i++) {
                Text(Props.Obj("Save Slot " + i, load, typeof(RectTransform), typeof(Image)).transform, "Text");
                GameObject delete = Props.Obj("Delete " + i, load, typeof(RectTransform));
                // Each delete button is 220 by 40.
                delete.GetComponent<RectTransform>().sizeDelta = new Vector2(220, 40);
                HoldButton hold = delete.AddComponent<HoldButton>();
                (hold.inputActions, hold.holdDuration) = (actions, 1f);
                hold.slider = Props.Obj("Fill", delete.transform, typeof(RectTransform)).GetComponent<RectTransform>();
                // slot is a fresh copy on each pass, so the three callbacks delete slots 0, 1 and
                // 2. Capturing i directly would give all three the loop's final value of 4.
                int slot = i - 1;
                hold.onComplete.AddListener(() => status.Delete(slot));
            }
            load.gameObject.SetActive(false);

            Transform dialogue = Props.Obj("Dialogue", ui).transform;
            Text(dialogue, "Text");
            Transform options = Props.Obj("Options", dialogue).transform;
            // Four option buttons, named Option 1 to Option 4, each with a Text child.
            for (int i = 0; i < 4; i++) Text(Button(options, "Option " + (i + 1)).transform, "Text");
            dialogue.gameObject.SetActive(false);

            Transform loading = Props.Obj("Loading", ui, typeof(RectTransform)).transform;
            Props.Obj("Image", loading, typeof(RectTransform), typeof(Image));
            Props.Obj("Progress", loading, typeof(RectTransform), typeof(Slider));
            Props.Obj("Text", loading, typeof(RectTransform), typeof(UnityEngine.UI.Text));
            // The cast depends on loading having been created with a RectTransform. Otherwise it
            // throws InvalidCastException.
            meshGen.loadingUI = (RectTransform)loading;

            foreach (string t in new[] { "FPS", "Hint", "Version", "Prompt" }) Props.Obj(t, ui, typeof(RectTransform), typeof(TextMeshProUGUI));
            Props.Obj("Crosshair", ui, typeof(RectTransform), typeof(Image)).SetActive(false);
            // These sliders reach munu directly, so BuildHero must run before BuildStatus.
            munu.health = Props.Obj("Health", ui, typeof(RectTransform), typeof(Slider)).GetComponent<Slider>();
            munu.herbs = Props.Obj("Herbs", ui, typeof(RectTransform), typeof(Slider)).GetComponent<Slider>();

            status = statusObj.AddComponent<GameStatus>();
            status.prefabs = prefabs;
            status.timeSystem = sun;
            // Seven sounds. Only footsteps and heal pass true as the second argument.
            status.sounds = new[] { "footsteps", "bite", "death", "coffin", "door", "heal", "Ring" }
                .Select(n => Props.Sound(n, n == "footsteps" || n == "heal")).ToArray();
            game = status;
        }

        /// <summary>
        /// A UI button: a RectTransform with an Image and a Button, under parent.
        /// </summary>
        static GameObject Button(Transform parent, string name) => Props.Obj(name, parent, typeof(RectTransform), typeof(Image), typeof(Button));

        /// <summary>
        /// Creates a TextMeshPro text object under parent and returns its text component.
        /// </summary>
        static TextMeshProUGUI Text(Transform parent, string name) =>
            Props.Obj(name, parent, typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
    }
}
