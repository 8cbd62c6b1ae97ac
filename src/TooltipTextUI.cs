/*
 * Copies this element's text into the static Tooltip fields when the pointer enters, and clears
 * the UI flag when it leaves.
 */
using UnityEngine.EventSystems;
using UnityEngine;

public class TooltipTextUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public string text;
    public void OnPointerEnter(PointerEventData e)
    {
        Tooltip.text = text;
        Tooltip.isUI = true;
    }
    public void OnPointerExit(PointerEventData e)
    {
        Tooltip.isUI = false;
    }
}
