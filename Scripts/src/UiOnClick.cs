/*
 * Invokes rightClickEvent when this UI element receives a pointer-down from the right mouse
 * button; other buttons are ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UiOnClick : MonoBehaviour, IPointerDownHandler
{
    public UnityEngine.Events.UnityEvent rightClickEvent;

    public void OnPointerDown(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            rightClickEvent.Invoke();
        }
    }
}
