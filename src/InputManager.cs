/*
 * Handles per-frame input for the local networked player, and does nothing until the Mirror client
 * is active and a local Player exists. The pause action opens or closes the pause menu and saves
 * or restores the cursor state. While the menu is closed, a raycast from the main camera finds the
 * interactable being looked at and turns on its outlines and label. Interact, long-interact,
 * cancel, build and delete presses then go to that target or to the building and delete managers.
 * Start must run first, because it looks up the actions and managers that Update uses.
 */
using UnityEngine;
using UnityEngine.InputSystem;


public class InputManager : MonoBehaviour
{
    // Serializable fields
    [Header("Values")]
    [SerializeField] private float interactDistance = 5f;
    /// <summary>
    /// The mask is inverted in the raycast, so layers picked here are skipped and every other layer
    /// can be hit.
    /// </summary>
    [SerializeField] private LayerMask raycastIgnoreLayer;

    // Private fields
    private Player player;
    private InputAction interactInput, buildInput, deleteInput, cancelInput, pauseInput;
    public BuildingManager buildingManager;
    public DeleteBuild deleteBuild;
    private PauseMenu pauseMenu;
    private bool wasCursorVisible = false;

    /// <summary>
    /// Save Interactions so we can be more efficient
    /// </summary>
    private GameObject oldInteractable, currentInteractable;

    void Start()
    {
        interactInput = InputSystem.actions.FindAction("Interact");

        buildInput = InputSystem.actions.FindAction("Build");

        deleteInput = InputSystem.actions.FindAction("DeleteBuild");

        cancelInput = InputSystem.actions.FindAction("Cancel");

        pauseInput = InputSystem.actions.FindAction("Player/Pause");

        // Inactive objects are included so managers that start disabled are still found.
        buildingManager = FindFirstObjectByType<BuildingManager>(FindObjectsInactive.Include);

        deleteBuild = FindFirstObjectByType<DeleteBuild>(FindObjectsInactive.Include);

        pauseMenu = FindFirstObjectByType<PauseMenu>(FindObjectsInactive.Include);
    }

    void Update()
    {
        if (!Mirror.NetworkClient.active)
        {
            return;
        }

        // The player is cached once the local player spawns, and Update returns early every frame
        // until then.
        if (player == null)
        {
            if (Mirror.NetworkClient.localPlayer == null)
            {
                return;
            }
            player = Mirror.NetworkClient.localPlayer.GetComponent<Player>();
        }      

        if (player != null && !player.GetComponent<Mirror.NetworkIdentity>().isLocalPlayer)
        {
            return;
        }

        if (pauseMenu != null)
        {
            // This is read before the toggle, so on the frame the menu opens gameplay input still
            // runs, and on the frame it closes input is skipped.
            bool pauseMenuOpen = pauseMenu.gameObject.activeSelf;
            if (pauseInput.WasPressedThisFrame())
            {
                if (!pauseMenuOpen)
                {
                    // Visibility is saved so closing the menu can restore it; for example, a
                    // hidden cursor before pausing comes back hidden and Locked.
                    wasCursorVisible = Cursor.visible;
                    Cursor.visible = true;
                    Cursor.lockState = CursorLockMode.None;
                }
                else
                {
                    Cursor.visible = wasCursorVisible;
                    Cursor.lockState = wasCursorVisible ? CursorLockMode.None : CursorLockMode.Locked;
                }

                pauseMenu.gameObject.SetActive(!pauseMenuOpen);
            }

            if (pauseMenuOpen)
            {
                return;
            }
        }

        RaycastInteract();
        if (interactInput.WasPressedThisFrame())
        {
            Interact();
        }
        // IsPressed is true on every held frame, including the first, so a press calls both
        // Interact and LongInteract on that frame.
        if (interactInput.IsPressed())
        {
            LongInteract();
        }

        if (cancelInput.WasPressedThisFrame())
        {
            Cancel();
        }
        if (buildInput.WasPressedThisFrame())
        {
            Toggle(buildInput);
        }
        if (deleteInput.WasPressedThisFrame())
        {
            Toggle(deleteInput);
        }

        // This is set after the raycast, so next frame's RaycastInteract compares against this
        // frame's target.
        oldInteractable = currentInteractable;
    }

    private void RaycastInteract()
    {
        if (Camera.main == null)
        {
            return;
        }

        if (Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out RaycastHit hitInfo, interactDistance, ~raycastIgnoreLayer))
        {
            GameObject hitObject = hitInfo.collider.gameObject;
            IInteractable interactable = hitObject.GetComponentInParent<IInteractable>() ?? hitObject.GetComponent<IInteractable>();

            // The GameObject that owns the interactable component is stored, so a hit on a child
            // collider resolves to that owner.
            currentInteractable = interactable != null ? ((Component)interactable).gameObject : null;
        }
        else
        {
            currentInteractable = null;
        }

        // If has not changed, do not update effects
        if (oldInteractable == currentInteractable)
        {
            return;
        }

        // Disable Outline of old Interactable
        if (oldInteractable != null)
        {
            Outline[] outlines = oldInteractable.GetComponentsInChildren<Outline>();
            foreach (Outline outline in outlines)
            {
                outline.enabled = false;
            }


            // Passing true searches inactive children too, which is needed because labels are
            // hidden with SetActive(false).
            InteractionLabel oldLabel = oldInteractable.GetComponentInChildren<InteractionLabel>(true);
            if (oldLabel != null)
            {
                oldLabel.gameObject.SetActive(false);
            }

        }

        // Enable Outline of new Interactable
        if (currentInteractable != null)
        {
            Outline[] outlines = currentInteractable.GetComponentsInChildren<Outline>();
            foreach (Outline outline in outlines)
            {
                outline.enabled = true;
            }

            InteractionLabel label = currentInteractable.GetComponentInChildren<InteractionLabel>(true);
            if (label != null)
            {
                label.gameObject.SetActive(true);
            }
        }
    }

    private void Interact()
    {
        if (currentInteractable != null)
        {
            // The stored object owns the interactable component, so this lookup finds it again.
            currentInteractable.GetComponentInChildren<IInteractable>().Interact(player);
        }
    }

    private void LongInteract()
    {
        if (currentInteractable != null)
        {
            currentInteractable.GetComponentInChildren<IInteractable>().LongInteract(player);
        }
    }

    private void Cancel()
    {
        // Both modes are cancelled whichever one is active.
        buildingManager.Cancel();
        deleteBuild.Cancel();
    }

    /// <summary>
    /// The pressed mode is toggled and the other is cancelled, so build and delete stay mutually
    /// exclusive; for example, pressing delete cancels building, raises the DeleteBuilt event, then
    /// toggles delete.
    /// </summary>
    private void Toggle(InputAction _input)
    {
        if (_input == buildInput)
        {
            GameEventsManager.instance.miscEvents.GameButtonAction(GameEventsManager.ActionOn.BuiltUI);
            buildingManager.Toggle();
        }
        else
        {
            buildingManager.Cancel();
        }

        if (_input == deleteInput)
        {
            GameEventsManager.instance.miscEvents.GameButtonAction(GameEventsManager.ActionOn.DeleteBuilt);
            deleteBuild.Toggle();
        }
        else
        {
            deleteBuild.Cancel();
        }
    }
}
