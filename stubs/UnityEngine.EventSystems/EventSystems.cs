// Stand-in for Unity's UnityEngine.EventSystems: the EventSystem's selection, the UI behaviour base
// and the pointer handler interfaces with their event data. No input is routed; the host calls the
// handlers itself.
using System.Linq;

namespace UnityEngine.EventSystems {
    public abstract class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour {
        [System.NonSerialized] GameObject selected;
        /// <summary>The first enabled EventSystem in the scene.</summary>
        public static EventSystem current => FindObjectsOfType<EventSystem>().FirstOrDefault(e => e.enabled);
        public GameObject currentSelectedGameObject => selected;
        public void SetSelectedGameObject(GameObject selected) => this.selected = selected;
    }

    public class BaseEventData {
        protected readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
    }
    public class PointerEventData : BaseEventData {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
}
