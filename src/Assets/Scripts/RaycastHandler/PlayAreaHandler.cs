/*
 * Holds a static flag that is true while the pointer is over this UI element and false after it
 * leaves. All instances share the flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>  
/// UGUI射线检测
/// </summary>  
public class PlayAreaHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public static bool valid = false;
    public void OnPointerEnter(PointerEventData eventData)
    {
        valid = true;
        Debug.Log("OnPointerEnter");
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        valid = false;
        Debug.Log("OnPointerExit");
    }
}
