using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Used to replicate OnMouseUpAsButton in shared code as UGUI currently doesn't support it.
/// </summary>
public class PointerClickEvent : UnityEngine.MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Custom UnityEvent with integer param to pass the clickCount of the PointerEventData.
    /// </summary>
    [Serializable]
    public class ClickEvent : UnityEvent<int> { }

    /// <summary>
    /// Fires the pointer click event when tapped and released within the boundaries of the GameObject.
    /// </summary>
    public ClickEvent onPointerClick = new ClickEvent();

    /// <summary>
    /// The EventSystem calls this only when press and release land on this object. clickCount is 2
    /// for a double click.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (onPointerClick != null)
        {
            onPointerClick.Invoke(eventData.clickCount);
        }
    }
}
