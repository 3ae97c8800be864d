using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A toggle that shows its checkmark object while it is on; a click turns it over.
/// </summary>
public class CustomCheckmarkToggle : Selectable, IPointerClickHandler
{
    public GameObject checkmark;

    public void OnPointerClick(PointerEventData eventData)
    {
        // The on/off state is only the checkmark's active flag. Clicks while not interactable
        // leave it unchanged.
        if (interactable)
            checkmark.SetActive(!checkmark.activeSelf);
    }
}
