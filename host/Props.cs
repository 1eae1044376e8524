// The placeholder prefabs the scripts instantiate, built in code as the Unity editor would hold
// them: the components, children, names and layers the scripts look up, with blank art (a unit
// box mesh and plainly coloured materials).
using System;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Animations.Rigging;
using UnityEngine.UI;

namespace Host {
    /// <summary>
    /// Builds the placeholder prefabs and parts that the game scripts instantiate or are given.
    /// Each one is made of boxes that share one unit-box mesh, with a new flat-coloured Standard
    /// material per shape. Prefabs are parented under one inactive Prefabs root. The root is
    /// created on first use and cached along with the mesh, until Clear forgets both and the next
    /// use builds them again. Each builder adds the components, named children, layers and
    /// inspector values the scripts look up. Enemy combines CharacterParts, Sounds and weapons from
    /// the caller's lookup.
    /// </summary>
    public static class Props {
        /// <summary>
        /// Set on the first Box access; null again after Clear.
        /// </summary>
        static Mesh box;
        /// <summary>Parent of every prefab; inactive, so prefabs stay out of the running scene.</summary>
        static Transform prefabRoot;

        /// <summary>
        /// Only the references are dropped; the old objects are not destroyed here.
        /// </summary>
        public static void Clear() => (prefabRoot, box) = (null, null);

        public static Transform PrefabRoot {
            get {
                if (prefabRoot == null) {
                    prefabRoot = new GameObject("Prefabs").transform;
                    prefabRoot.gameObject.SetActive(false);
                }
                return prefabRoot;
            }
        }

        /// <summary>The blank placeholder mesh: a unit box.</summary>
        public static Mesh Box {
            get {
                if (box != null) return box;
                box = new Mesh { name = "Box" };
                Vector3[] v = new Vector3[8];
                // Corner i takes x, y and z from bits 0, 1 and 2 of i, as -0.5 or 0.5: index 5,
                // binary 101, gives (0.5, -0.5, 0.5).
                for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f);
                box.vertices = v;
                // Twelve triangles, two per face, over the eight shared corners; normals are then
                // recalculated from them.
                box.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
                box.RecalculateNormals();
                return box;
            }
        }

        public static GameObject Obj(string name, Transform parent, params Type[] components) {
            GameObject go = new GameObject(name, components);
            // With worldPositionStays false, the new object keeps its default local position,
            // rotation and scale under the parent.
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>An enum value as a prefab name: STICK gives "Stick".</summary>
        static string Title(Enum id) => id.ToString().Substring(0, 1) + id.ToString().Substring(1).ToLower();

        /// <summary>
        /// Each call makes a new material, so recolouring one shape leaves the others unchanged.
        /// </summary>
        public static Material Mat(string name, Color color) => new Material(Shader.Find("Standard")) { name = name, color = color };

        /// <summary>A visible box: MeshFilter and MeshRenderer, optionally a BoxCollider.</summary>
        public static GameObject Shape(string name, Transform parent, Color color, bool collider = true, Vector3? scale = null) {
            GameObject go = Obj(name, parent, typeof(MeshFilter), typeof(MeshRenderer));
            go.GetComponent<MeshFilter>().sharedMesh = Box;
            go.GetComponent<MeshRenderer>().sharedMaterial = Mat(name, color);
            if (collider) go.AddComponent<BoxCollider>();
            // Without a scale argument, the shape keeps unit scale.
            go.transform.localScale = scale ?? Vector3.one;
            return go;
        }

        /// <summary>
        /// Prefabs sit under the inactive root, so they stay out of the running scene until
        /// instantiated.
        /// </summary>
        public static GameObject Prefab(string name, Color color, bool collider = true) => Shape(name, PrefabRoot, color, collider);

        public static AudioSource Audio(GameObject go, string name) {
            AudioSource s = go.AddComponent<AudioSource>();
            // 22050 samples at 44100 Hz on one channel makes the clip half a second long.
            s.clip = AudioClip.Create(name, 22050, 1, 44100, false);
            return s;
        }

        public static Sound Sound(string name, bool loop = false) =>
            new Sound { name = name, clip = AudioClip.Create(name, 22050, 1, 44100, false), volume = 1f, loop = loop };

        /// <summary>A branch: its mesh and two lower-detail children, as Fir and FallenFir combine them.</summary>
        public static GameObject Branch() {
            GameObject branch = Prefab("Branch", new Color(0.1f, 0.3f, 0.1f), false);
            Shape("BranchLOD1", branch.transform, new Color(0.1f, 0.3f, 0.1f), false);
            Shape("BranchLOD2", branch.transform, new Color(0.1f, 0.3f, 0.1f), false);
            return branch;
        }

        static GameObject FirLike<T>(string name, Color bark) where T : MonoBehaviour {
            GameObject fir = Prefab(name, bark, false);
            // The kinematic Rigidbody keeps physics from moving the tree root.
            fir.AddComponent<Rigidbody>().isKinematic = true;
            Shape("Trunk", fir.transform, bark);
            // The branch LOD children branchesLOD0 to branchesLOD2 get no box collider; only the
            // trunk does.
            for (int i = 0; i < 3; i++) Shape("branchesLOD" + i, fir.transform, new Color(0.1f, 0.3f, 0.1f), false);
            // The lowest-detail branches get a MeshCollider, and the highest-detail ones a
            // kinematic Rigidbody.
            fir.transform.Find("branchesLOD2").gameObject.AddComponent<MeshCollider>();
            fir.transform.Find("branchesLOD0").gameObject.AddComponent<Rigidbody>().isKinematic = true;
            // The script component is added only after every child it might find by name exists.
            fir.AddComponent<T>();
            return fir;
        }

        public static GameObject Fir() {
            GameObject fir = FirLike<Fir>("Fir", new Color(0.3f, 0.2f, 0.1f));
            // Each call makes its own Branch prefab through a separate Branch() call.
            fir.GetComponent<Fir>().branch = Branch();
            return fir;
        }

        public static GameObject FallenFir() {
            GameObject fir = FirLike<FallenFir>("FallenFir", new Color(0.3f, 0.2f, 0.1f));
            fir.GetComponent<FallenFir>().branch = Branch();
            return fir;
        }

        public static GameObject Cairn() {
            GameObject cairn = Prefab("Cairn", Color.gray, false);
            // The pebble is its own prefab under the root; the cairn only references it.
            cairn.AddComponent<Cairn>().pebble = Prefab("Pebble", Color.gray, false);
            return cairn;
        }

        /// <summary>TreeGen's tree: trunk, five branches, six leaf clusters.</summary>
        public static GameObject Tree() {
            GameObject tree = Prefab("Tree", new Color(0.3f, 0.2f, 0.1f), false);
            // Only the trunk has a collider, narrowed to 0.6 on x and z.
            Shape("Trunk", tree.transform, new Color(0.3f, 0.2f, 0.1f)).transform.localScale = new Vector3(0.6f, 1f, 0.6f);
            for (int i = 0; i < 5; i++) Shape("Branch" + i, tree.transform, new Color(0.3f, 0.2f, 0.1f), false);
            for (int i = 0; i < 6; i++) Shape("Leaves" + i, tree.transform, new Color(0.2f, 0.5f, 0.1f), false);
            tree.AddComponent<TreeGen>();
            return tree;
        }

        static T Pickup<T>(GameObject go, string prompt, Effect effect) where T : Pickup {
            // Pickups go on the Interactable layer with a disabled Outline, the same setup Weapon
            // gives weapons.
            go.layer = LayerMask.NameToLayer("Interactable");
            go.AddComponent<Outline>().enabled = false;
            T p = go.AddComponent<T>();
            p.promptText = prompt;
            p.effect = effect;
            return p;
        }

        /// <summary>A flower: stem and four petals under a Pickup.</summary>
        public static GameObject Flower(string name, Effect effect) {
            GameObject flower = Prefab(name, Color.red);
            Shape("Stem", flower.transform, Color.green, false);
            for (int i = 1; i <= 4; i++) Shape("Petal" + i, flower.transform, Color.red, false);
            // The prompt lower-cases the name: a flower named Red gets the prompt Pick red.
            Pickup<Flower>(flower, "Pick " + name.ToLower(), effect);
            return flower;
        }

        public static GameObject Herb(string name, Effect effect) {
            GameObject herb = Prefab(name, new Color(0.8f, 0.7f, 0.5f));
            // Herbs use the base Pickup component; flowers use Flower.
            Pickup<Pickup>(herb, "Pick " + name.ToLower(), effect);
            return herb;
        }

        public static GameObject MaterialGen() {
            GameObject go = Prefab("Ground", Color.white, false);
            MaterialGen gen = go.AddComponent<MaterialGen>();
            gen.color = new Color(0.4f, 0.35f, 0.3f);
            gen.variance = 0.2f;
            return go;
        }

        public static GameObject Water() {
            GameObject go = Prefab("Water", new Color(0.1f, 0.3f, 0.6f), false);
            go.AddComponent<Water>();
            return go;
        }

        /// <summary>A weapon named after its PWeapon value, with the inspector's stats.</summary>
        public static GameObject Weapon(PWeapon id) {
            (WeaponType type, int damage, float reach, float charge, float recovery, float throwSpeed) = id switch {
                PWeapon.STICK => (WeaponType.ONEHANDED, 5, 3f, 0.2f, 0.4f, 0.5f),
                PWeapon.CLUB => (WeaponType.ONEHANDED, 8, 3f, 0.3f, 0.5f, 0.5f),
                PWeapon.AXE => (WeaponType.ONEHANDED, 10, 3f, 0.3f, 0.5f, 0.6f),
                PWeapon.SWORD => (WeaponType.ONEHANDED, 12, 3.5f, 0.2f, 0.4f, 0.6f),
                PWeapon.SPEAR => (WeaponType.SPEAR, 12, 5f, 0.3f, 0.5f, 1f),
                PWeapon.WARHAMMER => (WeaponType.HAMMER, 20, 4f, 0.6f, 0.8f, 0.4f),
                PWeapon.DANEAXE => (WeaponType.HAMMER, 18, 4f, 0.5f, 0.7f, 0.4f),
                PWeapon.CLAYMORE => (WeaponType.CLAYMORE, 22, 4.5f, 0.5f, 0.7f, 0.4f),
                PWeapon.BOW => (WeaponType.BOW, 2, 1f, 0.5f, 0.5f, 0f),
                PWeapon.CROSSBOW => (WeaponType.CROSSBOW, 2, 1f, 0.5f, 0.5f, 0f),
                PWeapon.SHIELD => (WeaponType.SHIELD, 2, 2f, 0.2f, 0.4f, 0.3f),
                _ => (WeaponType.ARROW, 10, 2f, 0.1f, 0.1f, 1.5f),
            };
            // Title keeps the first letter and lower-cases the rest, so DANEAXE becomes Daneaxe
            // and its prompt Pick up daneaxe. Any value the switch does not list, ARROW among
            // them, gets the arrow stats.
            string name = Title(id);
            GameObject go = Prefab(name, new Color(0.5f, 0.4f, 0.3f));
            go.layer = LayerMask.NameToLayer("Interactable");
            // This Rigidbody is not kinematic. Enemy removes it from the copy it puts in a hand.
            go.AddComponent<Rigidbody>();
            go.AddComponent<Outline>().enabled = false;
            // Only the bow gets an Animator.
            if (type == WeaponType.BOW) go.AddComponent<Animator>();
            Weapon w = go.AddComponent<Weapon>();
            (w.type, w.damage, w.reach, w.chargeTime, w.recoveryTime, w.throwSpeed) = (type, damage, reach, charge, recovery, throwSpeed);
            w.promptText = "Pick up " + name.ToLower();
            return go;
        }

        /// <summary>The parts Character uses: animator, sound, slots, rigs and IK constraints.</summary>
        public static void CharacterParts(Character c, Transform hands) {
            // An Animator already on the object is reused instead of adding a second one.
            c.animator = c.gameObject.GetComponent<Animator>() ?? c.gameObject.AddComponent<Animator>();
            // All three slots are parented to hands; Enemy passes the character's own transform.
            c.rHandSlot = Obj("SlotRHand", hands).transform;
            c.lHandSlot = Obj("SlotLHand", hands).transform;
            c.backSlot = Obj("SlotBack", hands).transform;
            // The Rig child holds two Rig layers and three two-bone IK constraints, each on its
            // own child.
            Transform rig = Obj("Rig", c.transform).transform;
            c.headRig = Obj("HeadRig", rig, typeof(Rig)).GetComponent<Rig>();
            c.aimRig = Obj("AimRig", rig, typeof(Rig)).GetComponent<Rig>();
            c.bowArmIK = Obj("BowArmIK", rig, typeof(TwoBoneIKConstraint)).GetComponent<TwoBoneIKConstraint>();
            c.spearArmIK = Obj("SpearArmIK", rig, typeof(TwoBoneIKConstraint)).GetComponent<TwoBoneIKConstraint>();
            c.claymoreArmIK = Obj("ClaymoreArmIK", rig, typeof(TwoBoneIKConstraint)).GetComponent<TwoBoneIKConstraint>();
        }

        public static SoundSource Sounds(GameObject go, params string[] names) {
            SoundSource s = go.AddComponent<SoundSource>();
            // Only a sound named footsteps loops.
            s.sounds = Array.ConvertAll(names, n => Sound(n, n == "footsteps"));
            return s;
        }

        /// <summary>An enemy of a PEnemy type: agent, collider on the Enemy layer, eye, head target,
        /// health bar, slots with its weapon.</summary>
        public static GameObject Enemy(PEnemy id, Func<PWeapon, GameObject> weapons) {
            GameObject go = Prefab(Title(id), new Color(0.3f, 0.1f, 0.1f), false);
            go.layer = LayerMask.NameToLayer("Enemy");
            // Centred one unit up with height 2, the capsule spans local y 0 to 2.
            CapsuleCollider body = go.AddComponent<CapsuleCollider>();
            (body.center, body.height, body.radius) = (Vector3.up, 2f, 0.5f);
            go.AddComponent<Animator>();
            NavMeshAgent agent = go.AddComponent<NavMeshAgent>();
            agent.stoppingDistance = 0.5f;
            Sounds(go, "footsteps");
            // Any value not listed, REMJA included, gets the Remja component.
            Type type = id switch {
                PEnemy.ACOLYTE => typeof(Acolyte), PEnemy.BERSERKER => typeof(Berserker), PEnemy.DUELIST => typeof(Duelist),
                PEnemy.CHAMPION => typeof(Champion), PEnemy.ARCHER => typeof(Archer), PEnemy.DREYGOR => typeof(Dreygor), _ => typeof(Remja),
            };
            Enemy e = (Enemy)go.AddComponent(type);
            e.agent = agent;
            CharacterParts(e, go.transform);
            e.moveSpeed = 3; e.sprintSpeed = 6;
            // DREYGOR and REMJA start with 200 HP, CHAMPION with 80, every other type with 30.
            e.initialHP = id == PEnemy.DREYGOR || id == PEnemy.REMJA ? 200 : id == PEnemy.CHAMPION ? 80 : 30;
            e.viewDistance = 40;
            e.eye = Obj("Eye", go.transform).transform;
            e.eye.localPosition = new Vector3(0, 1.8f, 0);
            // The eye sits at 1.8 and is turned 90 degrees about the vertical axis.
            e.eye.localRotation = Quaternion.Euler(0, 90, 0);
            e.headTarget = Obj("HeadTarget", Obj("Head", go.transform).transform).transform;
            // The head target is a child of a Head object raised to 1.8, so the target's own
            // position stays local to Head.
            e.headTarget.parent.localPosition = new Vector3(0, 1.8f, 0);
            e.health = Obj("Health", go.transform, typeof(RectTransform), typeof(Slider)).GetComponent<Slider>();
            // The bar floats at 2.5, above the capsule's top at 2, and a Billboard is added to it.
            e.health.transform.localPosition = new Vector3(0, 2.5f, 0);
            e.health.gameObject.AddComponent<Billboard>();
            // BERSERKER holds an axe and DREYGOR a warhammer; every other type, the archer
            // included, holds a sword.
            PWeapon weapon = id == PEnemy.ARCHER ? PWeapon.SWORD : id == PEnemy.BERSERKER ? PWeapon.AXE : id == PEnemy.DREYGOR ? PWeapon.WARHAMMER : PWeapon.SWORD;
            Transform held = UnityEngine.Object.Instantiate(weapons(weapon), e.rHandSlot).transform;
            // The name is reset to the prefab's, so Program's screen shows the plain weapon name
            // without Instantiate's clone suffix.
            held.name = weapons(weapon).name;
            held.GetComponent<Collider>().enabled = false;
            // With its collider disabled and its Rigidbody destroyed at once, the held copy moves
            // with the hand slot.
            UnityEngine.Object.DestroyImmediate(held.GetComponent<Rigidbody>());
            // The arrow comes from the caller's lookup for PWeapon.ARROW.
            e.arrow = weapons(PWeapon.ARROW);
            return go;
        }
    }
}
