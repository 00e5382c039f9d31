// Stand-in for the Unity engine: UnityEngine.EventSystems (event system, pointer events, handlers).
namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        public bool alreadySelecting { get; }

        /// <summary>
        /// Only stores the object, while Unity's also sends deselect and select events to the old
        /// and new selection.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            currentSelectedGameObject = selected;
        }

        void OnEnable()
        {
            if (current == null)
            {
                current = this;
            }
        }

        void OnDisable()
        {
            if (current == this)
            {
                current = null;
            }
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }

    public interface IPointerDownHandler
    {
    }

    public interface IPointerUpHandler
    {
    }
}
