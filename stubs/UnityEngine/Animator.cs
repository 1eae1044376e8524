// Stand-in for Unity's Animator: the controller's parameters. Triggers are bools that stay set
// until ResetTrigger, as no state machine consumes them.
using System.Collections.Generic;

namespace UnityEngine {
    public class Animator : Behaviour {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public void SetBool(string name, bool value) => bools[name] = value;
        public void SetTrigger(string name) => bools[name] = true;
        public void ResetTrigger(string name) => bools[name] = false;
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;
    }
}
