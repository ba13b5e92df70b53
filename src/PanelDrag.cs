/*
 * Turns pointer events on a UI panel into callbacks and does not move anything itself: each drag
 * step reports its delta in the parent's units, the end of a drag raises Dropped, and a double
 * click raises Reset.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ChestHeim
{
    /// <summary>Reports drags of a panel in its parent's units, and a double click to reset it.</summary>
    internal class PanelDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
    {
        public RectTransform Target;
        public Action<Vector2> Moved;
        public Action Dropped;
        public Action Reset;

        public void OnBeginDrag(PointerEventData eventData) { }
        public void OnDrag(PointerEventData eventData)
        {
            if (Target == null || Target.parent == null) return;
            // Screen delta over the parent's scale: 10 px at scale 2 reports 5; the floor avoids
            // dividing by zero.
            Moved?.Invoke(eventData.delta / Mathf.Max(0.0001f, Target.parent.lossyScale.x));
        }
        public void OnEndDrag(PointerEventData eventData) => Dropped?.Invoke();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.clickCount >= 2) Reset?.Invoke();
        }
    }
}
