// Stand-in for UnityEngine.EventSystems: EventSystem (pointer-over flag set by the host), pointer handler interfaces.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        // Host flag: the pointer is over a UI object.
        public static bool pointerOverGameObject;

        public bool IsPointerOverGameObject(int pointerId) { return pointerOverGameObject; }
    }

    public class PointerEventData { }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
}
