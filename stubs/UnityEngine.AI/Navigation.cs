// Stand-in for Unity's AI Navigation: NavMeshAgent walks straight toward its destination on the
// ground each fixed step (no navmesh is baked); NavMeshSurface.BuildNavMesh does nothing.
using System;

namespace UnityEngine.AI {
    public class NavMeshAgent : Behaviour {
        public float speed = 3.5f, angularSpeed = 120f, stoppingDistance, baseOffset;
        public bool updateRotation = true, updatePosition = true;
        // The path is run-time state: a copy made by Instantiate starts without one, as in Unity.
        [NonSerialized] Vector3 destinationValue, velocityValue;
        [NonSerialized] bool hasPathValue;
        [NonSerialized] int markedAt = int.MinValue / 2;

        public Vector3 destination { get => hasPathValue ? destinationValue : transform.position; set => SetDestination(value); }
        public bool SetDestination(Vector3 target) { destinationValue = target; hasPathValue = true; return true; }
        public Vector3 velocity { get => velocityValue; set => velocityValue = value; }
        public void ResetPath() { hasPathValue = false; velocityValue = Vector3.zero; }
        public bool Warp(Vector3 newPosition) { transform.position = newPosition; ResetPath(); return true; }

        static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

        /// <summary>One fixed step straight toward the destination, kept on the static ground below.</summary>
        internal void Step(float dt) {
            if (!enabled || !owner.activeInHierarchy || !hasPathValue || !updatePosition) { velocityValue = Vector3.zero; return; }
            Transform t = transform;
            Vector3 pos = t.position, to = Flat(destinationValue - pos);
            float dist = to.magnitude, step = Math.Min(speed * dt, dist - stoppingDistance);
            if (dist < 1e-3f || step <= 0f) { velocityValue = Vector3.zero; return; }
            Vector3 dir = to / dist, next = pos + dir * step;
            // The navmesh is baked from static geometry: mesh and box colliders with no body, not the agent itself.
            if (Physics.Cast(next + Vector3.up * 2f, Vector3.down, 6f, Physics.AllLayers, false,
                    c => (c is MeshCollider || c is BoxCollider) && c.attachedRigidbody is null && !c.transform.IsChildOf(t), out RaycastHit hit))
                next.y = hit.point.y + baseOffset;
            t.position = next;
            if (Physics.steps - markedAt > 50) { markedAt = Physics.steps; foreach (Collider c in GetComponentsInChildren<Collider>()) Physics.Moved(c); }
            velocityValue = dir * (step / dt);
            if (updateRotation) {
                Quaternion look = Quaternion.LookRotation(dir), rot = t.rotation;
                float angle = Quaternion.Angle(rot, look);
                t.rotation = angle <= angularSpeed * dt ? look : Quaternion.Slerp(rot, look, angularSpeed * dt / angle);
            }
        }
    }
}

namespace Unity.AI.Navigation {
    public class NavMeshSurface : UnityEngine.Behaviour {
        /// <summary>Navmesh baking is not rebuilt; agents walk straight on the ground.</summary>
        public void BuildNavMesh() { }
    }
}
