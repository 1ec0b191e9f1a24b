using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// A popup button: a left click invokes ev.
/// </summary>
public class CustomButton : MonoBehaviour, IPointerClickHandler
{
    public UnityEvent ev;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            ev.Invoke();
        }
    }
}
