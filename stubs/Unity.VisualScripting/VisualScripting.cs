// Stand-in for Unity Visual Scripting's component extension: AddComponent on any component or
// game object adds to its game object.
using UnityEngine;

namespace Unity.VisualScripting {
    public static class ComponentHolderProtocol {
        public static T AddComponent<T>(this Object uo) where T : Component => uo switch {
            GameObject go => go.AddComponent<T>(),
            Component c => c.gameObject.AddComponent<T>(),
            _ => throw new System.NotSupportedException()
        };
    }
}
