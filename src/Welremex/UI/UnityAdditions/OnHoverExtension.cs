/*
 * Raises two inspector-assigned UnityEvents when the pointer enters or leaves this UI element, so
 * hover reactions can be wired up in the scene. Unity's event system calls the interface methods,
 * and the null checks skip events that were never assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Welremex.UI.UnityAdditions
{
    public class OnHoverExtension : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public UnityEvent onPointerEnter;
        public UnityEvent onPointerExit;

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (onPointerEnter != null)
                onPointerEnter.Invoke();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (onPointerExit != null)
                onPointerExit.Invoke();
        }
    } 
}
