/*
 * Lets a row of the layer list be dragged to a new place in its parent's order. Beginning a drag
 * fades the row, lets raycasts pass through it, takes it out of layout and makes it last so it
 * follows the pointer above the others. On release the row rejoins layout and the nearest other
 * row sets its new sibling index, which is also passed to the manager. With no other row it
 * returns to its starting slot.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LayerDragHandler : MonoBehaviour,
    IBeginDragHandler,
    IDragHandler,
    IEndDragHandler
{
    public EmblemLayer layer;
    public EmblemEditorManager manager;

    private RectTransform rectTransform;
    private Canvas canvas;
    private CanvasGroup canvasGroup;
    private Vector2 originalPosition;
    private int originalSiblingIndex;
    
    private LayoutElement layoutElement;

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        canvas = GetComponentInParent<Canvas>();

        canvasGroup = gameObject.GetComponent<CanvasGroup>();
        if (canvasGroup == null)
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        
        layoutElement = gameObject.GetComponent<LayoutElement>();
        if (layoutElement == null)
            layoutElement = gameObject.AddComponent<LayoutElement>();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        originalPosition = rectTransform.anchoredPosition;
        originalSiblingIndex = rectTransform.GetSiblingIndex();

        canvasGroup.alpha = 0.6f;
        // While raycasts pass through, whatever lies under the row still receives pointer events
        // during the drag.
        canvasGroup.blocksRaycasts = false;

        // Any layout group on the parent stops placing this row, so it can follow the pointer
        // while the other rows close up.
        layoutElement.ignoreLayout = true;
        transform.SetAsLastSibling();

        Debug.Log($"Début du drag du layer : {layer.gameObject.name}");
    }

    public void OnDrag(PointerEventData eventData)
    {
        rectTransform.position = eventData.position;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        canvasGroup.alpha = 1f;
        canvasGroup.blocksRaycasts = true;
        
        layoutElement.ignoreLayout = false;

        int newIndex = FindDropIndex(eventData.position);

        if (newIndex >= 0)
        {
            rectTransform.SetSiblingIndex(newIndex);

            if (manager != null && layer != null)
                manager.MoveLayer(layer, newIndex);
        }
        else
        {
            rectTransform.SetSiblingIndex(originalSiblingIndex);
        }

        Debug.Log($"Fin du drag. Nouvelle position : {newIndex}");
    }

    private int FindDropIndex(Vector2 mousePosition)
    {
        Transform parent = rectTransform.parent;
        int closestIndex = -1;
        float closestDistance = float.MaxValue;

        // The nearest sibling's centre wins; the dragged row (last meanwhile) takes that row's slot,
        // so a row that stood after it gives its index in the whole list, one more.
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (child == transform) continue;

            RectTransform childRect = child as RectTransform;
            if (childRect == null) continue;

            float distance = Vector2.Distance(childRect.position, mousePosition);
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestIndex = i;
            }
        }

        // Example: the row at index 2 of five is dragged, so the others sit at 0, 1, 2, 3; nearest
        // at 2 (formerly 3) returns 3, nearest at 1 returns 1, and with no other row -1 is
        // returned.
        return closestIndex >= originalSiblingIndex ? closestIndex + 1 : closestIndex;
    }
}
