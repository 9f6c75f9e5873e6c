/*
 * Lets the user move, zoom and turn a UI element of the emblem. Dragging runs through EventSystem
 * callbacks, while wheel zoom and R-key rotation are polled in Update and act only while the
 * pointer is inside this element and no later active sibling covers that point. Starting a drag
 * makes the element the last sibling, so it is drawn in front and becomes the one Update lets zoom
 * and rotate.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class EmblemElement : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerClickHandler
{
    private RectTransform rectTransform;
    private Canvas canvas;
    private Vector2 dragStartPosition;

    [Header("Scaling")]
    public float scaleSpeed = 2f;
    public float minScale = 0.1f;
    public float maxScale = 10f;

    [Header("Rotation")]
    public float rotationSpeed = 120f;

    public System.Action onElementClicked;

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        canvas = GetComponentInParent<Canvas>();
    }

    void Update()
    {
        Mouse mouse = Mouse.current;
        Keyboard keyboard = Keyboard.current;

        if (mouse == null || keyboard == null)
            return;

        Vector2 mousePos = mouse.position.ReadValue();

        // The canvas camera, or null for a canvas without one, is used here, so the test is
        // against the element's rectangle, not its visible pixels.
        bool mouseIsOver = RectTransformUtility.RectangleContainsScreenPoint(
            rectTransform,
            mousePos,
            canvas != null ? canvas.worldCamera : null
        );

        if (!mouseIsOver) return;

        // Vérifier si cet élément est le premier élément comportant la souris
        if (!IsTopmostLayerUnderMouse(mousePos)) return;
        // ========================
        // SCALE avec molette
        // ========================
        Vector2 scroll = mouse.scroll.ReadValue();

        if (scroll.y != 0)
        {
            Vector3 scale = rectTransform.localScale;

            // A wheel reading of 120 with scaleSpeed 2 gives a step of 2, taking a scale of 1 to 3
            // before the clamp; negative readings shrink the element.
            float zoomStep = (scroll.y / 120f) * scaleSpeed;

            scale += Vector3.one * zoomStep;

            scale.x = Mathf.Clamp(scale.x, minScale, maxScale);
            scale.y = Mathf.Clamp(scale.y, minScale, maxScale);
            // Depth stays 1 whatever the step, unlike SetScale, which scales z as well.
            scale.z = 1f;

            rectTransform.localScale = scale;

            Debug.Log($"ZOOM : {scale.x:F2}x");
        }

        // ========================
        // ROTATION avec R / shift
        // ========================
        if (keyboard.rKey.isPressed)
        {
            // With Shift the z angle grows, without it the angle shrinks; at 120 degrees a second
            // and 60 frames a second that is 2 degrees per frame for as long as R is held.
            float direction = keyboard.leftShiftKey.isPressed || keyboard.rightShiftKey.isPressed
                ? 1f
                : -1f;

            float rotationAmount = direction * rotationSpeed * Time.deltaTime;

            rectTransform.Rotate(0f, 0f, rotationAmount);

            Debug.Log($"ROTATION : {rotationAmount:F1}°");
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        dragStartPosition = rectTransform.anchoredPosition;

        // Being last also makes IsTopmostLayerUnderMouse accept this element ahead of its former
        // covers.
        rectTransform.SetAsLastSibling(); // ramener l'objet devant
        Debug.Log("DRAG START : " + gameObject.name);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (canvas == null) return;

        Vector2 localPoint;

        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
            rectTransform.parent as RectTransform,
            eventData.position,
            eventData.pressEventCamera,
            out localPoint))
        {
            // The local point is measured from the parent's pivot, so the element's pivot lands
            // under the pointer only when its anchors sit at that pivot; a false return leaves it
            // in place.
            rectTransform.anchoredPosition = localPoint;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        Debug.Log($"DRAG END : Position {rectTransform.anchoredPosition}");
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        float moveAmount = Vector2.Distance(eventData.pressPosition, eventData.position);

        // Press and release must lie less than 5 pixels apart: (100,100) to (103,104) is exactly 5
        // and is not a click.
        if (moveAmount < 5f)
        {
            Debug.Log("CLICK : " + gameObject.name);
            onElementClicked?.Invoke();
        }
    }

    public void SetSelected(bool selected)
    {
    }

    public void SetScale(float scale)
    {
        scale = Mathf.Clamp(scale, minScale, maxScale);
        rectTransform.localScale = Vector3.one * scale;
    }

    public void SetRotation(float angle)
    {
        // This sets world rotation, so under a rotated parent the local angle differs from the one
        // given.
        rectTransform.rotation = Quaternion.Euler(0f, 0f, angle);
    }

    public void ResetTransform()
    {
        rectTransform.anchoredPosition = Vector2.zero;
        rectTransform.localScale = Vector3.one;
        rectTransform.rotation = Quaternion.identity;
    }
    
    /// <summary>
    /// Only siblings after this one are checked, since later children draw in front; inactive ones
    /// and those without a RectTransform are ignored, and an element with no parent counts as
    /// topmost.
    /// </summary>
    private bool IsTopmostLayerUnderMouse(Vector2 mousePos)
    {
        Transform parent = transform.parent;

        if (parent == null)
            return true;

        // on parcourt les layers devant nous
        for (int i = transform.GetSiblingIndex() + 1; i < parent.childCount; i++)
        {
            Transform sibling = parent.GetChild(i);

            if (!sibling.gameObject.activeInHierarchy)
                continue;

            RectTransform siblingRect = sibling.GetComponent<RectTransform>();
            if (siblingRect == null)
                continue;

            bool overSibling = RectTransformUtility.RectangleContainsScreenPoint(
                siblingRect,
                mousePos,
                canvas != null ? canvas.worldCamera : null
            );

            if (overSibling)
                return false; // un layer devant est sous la souris
        }

        return true;
    }
}
