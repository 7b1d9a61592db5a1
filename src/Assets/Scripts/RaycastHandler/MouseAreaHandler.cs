/*
 * Keeps a static flag that is true while the pointer is over this UI element, for other scripts to
 * read. Every instance shares the flag, so leaving any of them clears it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>  
/// UGUI射线检测
/// </summary>  
public class MouseAreaHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public static bool mouseAreaValid = false;
    public void OnPointerEnter(PointerEventData eventData)
    {
        mouseAreaValid = true;
        Debug.Log("OnPointerEnter");
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        mouseAreaValid = false;
        Debug.Log("OnPointerExit");
    }
}
