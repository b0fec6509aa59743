/*
 * A scroll-list item: a press shows the pressed sprite and reports the item to IPUG.Instance, a
 * drag clears IsSelecting, and Deselecting restores the normal sprite and recentres only within
 * snapRange.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class IPUGSelection : MonoBehaviour, IPointerDownHandler, IBeginDragHandler
{
    public int pugId;
    public Image preview;
    public Sprite normal;
    public Sprite pressed;
    public float snapRange;

    public void OnPointerDown(PointerEventData eventData)
    {
        preview.sprite = pressed;
        IPUG.Instance.Selecting(this);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        IPUG.Instance.IsSelecting = false;
    }

    public bool Deselecting()
    {
        preview.sprite = normal;
        // Horizontal-list items measure along y, others along x; e.g. x 500 on a 720-wide screen
        // gives 140, within a snapRange of 300.
        float distance = (transform.parent == IPUG.Instance._horizontalselectionTransform) ?
            transform.position.y - Screen.height / 2 : transform.position.x - Screen.width / 2;
        if (Mathf.Abs(distance) > snapRange) return false;
        IPUG.Instance.Recenter(this);
        return true;
    }
}
