/*
 * Turns interactions into a per-frame press flag and draws a two-point rope from the button to a
 * link point every frame.
 */
using UnityEngine;

public class RotateButton : MonoBehaviour, IInteractable
{
    public bool isPressed;

    bool setPressed;

    [SerializeField] Transform ropeLinkPoint;

    LineRenderer line;

    void Start()
    {
        if (GetComponentInParent<FakeBoat>())
        {
            enabled = false; Destroy(this); // no Update in this frame either
            return;
        }


        line = GetComponent<LineRenderer>();
    }

    /// <summary>
    /// Copies the latch that Interact or LongInteract set since the previous Update into isPressed,
    /// then clears it, so isPressed stays true only while interactions keep arriving.
    /// </summary>
    void Update()
    {
        if (setPressed)
            isPressed = true;
        else
            isPressed = false;

        setPressed = false;

        UpdateRope();
    }

    public void Interact(Player player)
    {
        setPressed = true;
    }

    public void LongInteract(Player player)
    {
        setPressed = true;
    }

    public string GetLabel(Player player)
    {
        return "Rotate mast";
    }

    void UpdateRope()
    {
        line.SetPosition(0, transform.position);
        line.SetPosition(1, ropeLinkPoint.position);
    }
}
