// Engine stand-in: the event system that hands the host's pointer to the UI.
using System;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        [NonSerialized] GameObject hovered;

        public static EventSystem current { get; set; }

        protected virtual void OnEnable()
        {
            current = this;
        }

        public bool IsPointerOverGameObject()
        {
            // True while the host has put the pointer on any object, UI or not; Unity's answer
            // comes from the input module's raycasts.
            return hovered;
        }

        // Host side: the pointer moves onto target (or off every object when null), then a button
        // goes down and up on it. A button reaches the first of the target and its parents that
        // handles it; enter and exit reach each of them up to the parents both objects share, as
        // Unity does.
        public void PointerEnter(GameObject target)
        {
            PointerEventData data = new PointerEventData(this) { position = Input.mousePosition };
            if (hovered && hovered != target)
                SendUp<IPointerExitHandler>(hovered, target, h => h.OnPointerExit(data));
            if (target && hovered != target)
                SendUp<IPointerEnterHandler>(target, hovered, h => h.OnPointerEnter(data));
            hovered = target;
        }

        public void PointerClick(GameObject target, PointerEventData.InputButton button)
        {
            PointerEnter(target);
            PointerEventData data = new PointerEventData(this) { button = button, position = Input.mousePosition };
            // Each of the three goes to its own nearest handler; in Unity the click fires only
            // when the object that took the press also handles the click.
            Send<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            Send<IPointerUpHandler>(target, h => h.OnPointerUp(data));
            Send<IPointerClickHandler>(target, h => h.OnPointerClick(data));
        }

        static void Send<T>(GameObject target, Action<T> handle) where T : class
        {
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                if (Handle(t, handle))
                    return;
            }
        }

        static void SendUp<T>(GameObject target, GameObject other, Action<T> handle) where T : class
        {
            for (Transform t = target.transform; t != null && !Contains(t, other); t = t.parent)
                Handle(t, handle);
        }

        static bool Contains(Transform parent, GameObject other)
        {
            for (Transform t = other ? other.transform : null; t != null; t = t.parent)
            {
                if (t == parent)
                    return true;
            }
            return false;
        }

        static bool Handle<T>(Transform t, Action<T> handle) where T : class
        {
            T[] handlers = t.gameObject.GetComponents<T>();
            foreach (T handler in handlers)
            {
                if (handler is Behaviour b && !b.isActiveAndEnabled)
                    continue;
                try
                {
                    handle(handler);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            // Disabled handlers count too, so Send stops at an object whose handlers are all
            // disabled; Unity passes such an object by.
            return handlers.Length > 0;
        }
    }
}
