// Stand-in for Unity's Animation Rigging package: rig and constraint weights, kept in 0..1; no
// pose is solved.
namespace UnityEngine.Animations.Rigging {
    public class Rig : MonoBehaviour {
        float weightValue = 1f;
        public float weight { get => weightValue; set => weightValue = Mathf.Clamp01(value); }
    }

    public class TwoBoneIKConstraint : MonoBehaviour {
        float weightValue = 1f;
        public float weight { get => weightValue; set => weightValue = Mathf.Clamp01(value); }
    }
}
