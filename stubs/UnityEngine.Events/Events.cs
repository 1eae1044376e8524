// Stand-in for Unity's UnityEngine.Events: UnityEvent with runtime listeners and UnityAction.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent {
        /// <summary>Runtime listeners; Unity does not serialize these, so a copy starts without them.</summary>
        [NonSerialized] List<UnityAction> calls;
        public void AddListener(UnityAction call) => (calls ??= new List<UnityAction>()).Add(call);
        public void Invoke() {
            if (calls == null) return;
            foreach (UnityAction call in calls.ToArray()) call();
        }
    }
}
