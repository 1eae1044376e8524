// The first-person prototype's scene: PlayerOld on a floor with a blob, a coffin, a door with its
// button, a doorbell, a lantern and a blood pool, and the GameStatus HUD that PlayerOld reads.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Host {
    /// <summary>
    /// Builds the first-person prototype scene in code and exposes its GameStatus, PlayerOld and
    /// Blob for Program's Player to drive and read. Build first resets the loop, the Props cache
    /// and the input axes. It then places the floor, the hero with its camera, the blob with its
    /// hidden children and goals, and the props. Last come a GameStatus object, its named UI
    /// children, the sounds and a sun. Input sets keys and axes through UnityEngine.Input, and
    /// Screen reports HUD state, poses and which GameStatus sounds are playing.
    /// </summary>
    public class Prototype {
        public GameStatus game;
        public PlayerOld player;
        public Blob blob;

        public static Prototype Build() {
            // The resets come before any object is made; after Props.Clear, the shapes below use a
            // newly built Box mesh.
            Loop.Reset();
            Props.Clear();
            UnityEngine.Input.ResetInputAxes();
            Prototype p = new Prototype();
            new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
            // The floor is 100 by 100, centred at y -0.5, so its top is at y 0.
            Transform floor = Props.Shape("Floor", null, Color.gray).transform;
            (floor.localScale, floor.position) = (new Vector3(100, 1, 100), new Vector3(0, -0.5f, 0));

            GameObject hero = new GameObject("Player", typeof(Rigidbody), typeof(CapsuleCollider));
            hero.tag = "Player";
            // Centred at y 1 with height 2, the hero's capsule rests on the floor's top.
            hero.transform.position = new Vector3(0, 1, 0);
            CapsuleCollider body = hero.GetComponent<CapsuleCollider>();
            (body.height, body.radius) = (2f, 0.5f);
            Props.Obj("Camera", hero.transform, typeof(Camera)).tag = "MainCamera";
            // The camera sits 0.8 above the body's centre and carries the MainCamera tag.
            hero.transform.Find("Camera").localPosition = new Vector3(0, 0.8f, 0);
            p.player = hero.AddComponent<PlayerOld>();
            (p.player.speed, p.player.mouseSensitivity) = (10, 2);

            GameObject blob = Props.Shape("Blob", null, Color.green, false);
            blob.tag = "Interact";
            blob.transform.position = new Vector3(0, 1, 5);
            blob.AddComponent<CapsuleCollider>();
            blob.AddComponent<Rigidbody>().isKinematic = true;
            GameObject model = Props.Shape("Blob", blob.transform, Color.green, false);
            // The bitemark and the blob's own blood pool start hidden.
            Props.Shape("Bitemark", model.transform, Color.red, false).SetActive(false);
            GameObject pool = Props.Shape("Blood", blob.transform, Color.red);
            pool.GetComponent<BoxCollider>().isTrigger = true;
            pool.SetActive(false);
            // The Trigger child is on Ignore Raycast, so raycasts pass through its 4 by 2 by 4
            // volume.
            GameObject trigger = Props.Obj("Trigger", blob.transform, typeof(BoxCollider));
            trigger.layer = LayerMask.NameToLayer("Ignore Raycast");
            trigger.GetComponent<BoxCollider>().isTrigger = true;
            trigger.GetComponent<BoxCollider>().size = new Vector3(4, 2, 4);
            p.blob = blob.AddComponent<Blob>();
            p.blob.speed = 2;
            p.blob.red = Props.Mat("Red", Color.red);
            // Each goal point becomes its own unparented Goal object.
            p.blob.goals = new[] { new Vector3(0, 1, 10), new Vector3(5, 1, 10) }.Select(v => {
                Transform goal = Props.Obj("Goal", null).transform;
                goal.position = v;
                return goal;
            }).ToArray();

            Props.Shape("Coffin", null, Color.black).transform.position = new Vector3(-5, 0.5f, 0);
            // The coffin is tagged Interact, like the blob and the door button.
            GameObject.Find("Coffin").tag = "Interact";
            Transform door = Props.Shape("Door", null, new Color(0.4f, 0.3f, 0.2f)).transform;
            (door.position, door.localScale) = (new Vector3(5, 1, 0), new Vector3(0.2f, 2, 1));
            Props.Shape("Button", door, Color.red, true, new Vector3(1, 0.1f, 0.3f)).tag = "Interact";
            // The button's offset and scale are local to the door's 0.2 by 2 by 1 scale.
            door.Find("Button").localPosition = new Vector3(-0.6f, 0.4f, 0);
            Transform bell = Props.Obj("Doorbell", null).transform;
            bell.position = new Vector3(0, 1, -8);
            GameObject ring = Props.Shape("Bell", bell, Color.yellow);
            ring.GetComponent<BoxCollider>().isTrigger = true;
            // OpenDoor is on the bell's trigger collider.
            ring.AddComponent<OpenDoor>();
            Props.Shape("Lantern", null, Color.yellow).transform.position = new Vector3(8, 1, 8);
            // The lantern and the floor spill are triggers, not solid colliders.
            GameObject.Find("Lantern").GetComponent<BoxCollider>().isTrigger = true;
            GameObject.Find("Lantern").transform.localScale = new Vector3(3, 3, 3);
            GameObject spill = Props.Shape("Blood", null, Color.red);
            spill.transform.position = new Vector3(8, 0, -8);
            spill.transform.localScale = new Vector3(3, 1, 3);
            spill.GetComponent<BoxCollider>().isTrigger = true;

            GameObject status = new GameObject("GameStatus");
            Transform ui = status.transform;
            Props.Obj("MenuCamera", ui, typeof(Camera)).GetComponent<Camera>().enabled = false;
            // Each path is built part by part, reusing parts that already exist. Middle parts are
            // empty objects; a leaf named Image gets an Image, and any other leaf gets a
            // TextMeshProUGUI. The Quality and Resolution paths therefore share one
            // Settings/Container.
            foreach (string name in new[] { "Menu/Container/Resume", "Menu/Image", "Loading/Image", "NewGame", "Settings/Container/Quality/Selected",
                "Settings/Container/Resolution/Selected", "Controls", "Load", "Dialogue", "FPS", "Hint", "Version" }) {
                Transform parent = ui;
                string[] parts = name.Split('/');
                for (int i = 0; i < parts.Length; i++) {
                    Transform next = parent.Find(parts[i]);
                    if (next == null) {
                        bool leaf = i == parts.Length - 1;
                        Type[] comps = !leaf ? new Type[0] : parts[i] == "Image" ? new[] { typeof(RectTransform), typeof(Image) }
                            : new[] { typeof(RectTransform), typeof(TMPro.TextMeshProUGUI) };
                        next = Props.Obj(parts[i], parent, comps).transform;
                    }
                    parent = next;
                }
            }
            // The menu roots start hidden; Loading, FPS, Hint and Version stay active.
            foreach (string menu in new[] { "Menu", "NewGame", "Settings", "Controls", "Load", "Dialogue" }) ui.Find(menu).gameObject.SetActive(false);
            Props.Obj("Health", ui, typeof(RectTransform), typeof(Slider));
            // The prompt is a legacy Text, unlike the TextMeshProUGUI leaves, and Screen reads it
            // as such.
            Props.Obj("Prompt", ui, typeof(RectTransform), typeof(Text));
            Props.Obj("Indicator", Props.Obj("Crosshair", ui, typeof(RectTransform)).transform, typeof(RectTransform), typeof(Image));
            Props.Obj("Blood", ui, typeof(RectTransform), typeof(Image));
            new GameObject("Generator").AddComponent<MeshGenerator>().enabled = false;
            // GameStatus is added only after every UI child above exists; its sun and sounds are
            // assigned afterwards.
            p.game = status.AddComponent<GameStatus>();
            p.game.timeSystem = new GameObject("Sun", typeof(Light)).transform;
            // footsteps and heal loop; the others do not.
            p.game.sounds = new[] { "footsteps", "bite", "death", "coffin", "door", "heal", "Ring" }
                .Select(n => Props.Sound(n, n == "footsteps" || n == "heal")).ToArray();
            // The mouse starts at the screen centre.
            UnityEngine.Input.mousePosition = new Vector3(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f, 0);
            return p;
        }

        /// <summary>`key NAME` / `key NAME release` and `axis NAME V`.</summary>
        public void Input(string[] w) {
            // key NAME presses the KeyCode, and any third word, not only release, releases it.
            // axis uses the words between the first and the last as the name, so axis Mouse X 0.5
            // sets Mouse X to 0.5.
            if (w[0] == "key") UnityEngine.Input.SetKey(Enum.Parse<KeyCode>(w[1]), w.Length < 3);
            else if (w[0] == "axis") UnityEngine.Input.SetAxis(string.Join(" ", w.Skip(1).Take(w.Length - 2)), float.Parse(w[^1], System.Globalization.CultureInfo.InvariantCulture));
            else throw new ArgumentException("unknown input: " + w[0]);
        }

        public string Screen() {
            Transform ui = game.transform;
            Transform t = player.transform;
            // Shows health and prompt, then the indicator and blood overlay flags. Next come the
            // player pose, the blob position and its model's tilt, plus the pool size only while
            // that pool is active. Last are the GameStatus sounds whose source exists and is
            // playing.
            return $"  health {ui.Find("Health").GetComponent<Slider>().value:0.##}, prompt: {ui.Find("Prompt").GetComponent<Text>().text.Replace("\n", " | ")}\n" +
                $"  indicator {ui.Find("Crosshair/Indicator").gameObject.activeSelf}, blood {ui.Find("Blood").gameObject.activeSelf}\n" +
                $"  player at {t.position}, yaw {t.eulerAngles.y:0.#}, pitch {t.Find("Camera").localEulerAngles.x:0.#}; blob at {blob.transform.position}, tilt {blob.transform.Find("Blob").eulerAngles.z:0.#}" +
                (blob.transform.Find("Blood").gameObject.activeSelf ? $", blood pool {blob.transform.Find("Blood").localScale.x:0.##}" : "") +
                "\n  sounds: " + string.Join(", ", game.sounds.Where(s => s.source && s.source.isPlaying).Select(s => s.name));
        }
    }
}
