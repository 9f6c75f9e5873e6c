using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Build mode: the build menu, the preview of the chosen part that follows where the local player
/// aims at the boat, and the server side that spawns each part on the boat with its FakeBoat copy.
/// </summary>
public class BuildingManager : NetworkBehaviour
{
    /// <summary>
    /// Every part that can be built; commands address a part by its index here.
    /// </summary>
    public List<BuildData> buildDatas = new List<BuildData>();

    /// <summary>
    /// Parts this close along an axis count as aligned when the boat picks its float points
    /// (Boat.GetFourpoints).
    /// </summary>
    public float alignThreshold = 0.01f;

    [SerializeField] private GameObject buildMenu;

    /// <summary>
    /// Put on every mesh of the preview; without it the preview shows the part's own materials.
    /// </summary>
    [SerializeField] private Material ghostMaterial;

    [SerializeField] private float buildDistance = 10f;

    /// <summary>
    /// Raised on the server with the data of each part built, the boat's starting parts included.
    /// </summary>
    public event Action<BuildData> OnBuild;

    private BoatManager boatManager;
    private FakeBoat fakeBoat;
    private InputAction placeInput;
    private bool isBuilding;
    private BuildData selectedBuild;
    private int selectedFrame = -1;
    private GameObject preview;
    private readonly List<Vector3> selectedConnectorOffsets = new List<Vector3>();

    private void Start()
    {
        placeInput = InputSystem.actions.FindAction("Attack");
        if (buildMenu != null)
            buildMenu.SetActive(false);
    }

    private void Update()
    {
        if (selectedBuild == null)
            return;

        // While the menu is open the mouse is on the UI, so nothing is aimed at or placed.
        var boat = GetBoat();
        if ((buildMenu != null && buildMenu.activeSelf) || boat == null
            || !TryGetPlacement(boat, out var position, out var rotation))
        {
            preview.SetActive(false);
            return;
        }

        preview.SetActive(true);
        preview.transform.SetPositionAndRotation(position, rotation);

        // The click that picked the part in the menu must not place it too.
        if (placeInput != null && placeInput.WasPressedThisFrame() && Time.frameCount != selectedFrame)
            Place(position, rotation);
    }

    private void OnDestroy()
    {
        DropPreview();
    }

    /// <summary>
    /// Opens build mode on the menu, or leaves it when already building.
    /// </summary>
    public void Toggle()
    {
        if (isBuilding)
        {
            Cancel();
            return;
        }

        isBuilding = true;
        if (buildMenu != null)
            buildMenu.SetActive(true);
        SetMenuCursor(true);
    }

    /// <summary>
    /// Leaves build mode: closes the menu if open and drops the part being placed.
    /// </summary>
    public void Cancel()
    {
        if (buildMenu != null && buildMenu.activeSelf)
            CloseMenu();

        isBuilding = false;
        DropPreview();
    }

    /// <summary>
    /// Closes the menu and gives the cursor back to the game; the part chosen stays in hand.
    /// </summary>
    public void CloseMenu()
    {
        if (buildMenu != null)
            buildMenu.SetActive(false);
        SetMenuCursor(false);
    }

    /// <summary>
    /// Starts placing the given part: its preview follows the aim until Attack places it.
    /// </summary>
    public void SelectBuild(BuildData buildData)
    {
        DropPreview();
        if (buildData == null || buildData.prefab == null)
        {
            Debug.LogWarning("SelectBuild: the part has no prefab to build.");
            return;
        }

        isBuilding = true;
        selectedBuild = buildData;
        selectedFrame = Time.frameCount;

        // Where the part's own connectors sit around its origin, with the prefab unrotated.
        var root = buildData.prefab.transform;
        foreach (var connector in buildData.prefab.GetComponentsInChildren<Connector>(true))
            selectedConnectorOffsets.Add(Quaternion.Inverse(root.rotation) * (connector.transform.position - root.position));

        preview = CreatePreview(buildData);
        preview.SetActive(false);
    }

    /// <summary>
    /// Server: spawns the part as a direct child of the boat at the given world pose; every client
    /// then adds its FakeBoat copy (RpcPartBuilt).
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdBuildServer(int buildDataIndex, Vector3 position, Quaternion rotation)
    {
        if (buildDataIndex < 0 || buildDataIndex >= buildDatas.Count || buildDatas[buildDataIndex] == null
            || buildDatas[buildDataIndex].prefab == null)
        {
            Debug.LogError("CmdBuildServer: no part to build at index " + buildDataIndex);
            return;
        }

        var buildData = buildDatas[buildDataIndex];
        if (buildData.prefab.GetComponent<NetworkIdentity>() == null)
        {
            Debug.LogError("CmdBuildServer: " + buildData.prefab.name + " has no NetworkIdentity and can't be spawned.");
            return;
        }

        var boat = GetBoat();
        if (boat == null)
        {
            Debug.LogError("CmdBuildServer: no boat to build on.");
            return;
        }

        var part = Instantiate(buildData.prefab, position, rotation, boat.transform);
        SetBuildData(part, buildData);
        NetworkServer.Spawn(part);

        RpcPartBuilt(part, buildDataIndex);
        boat.UpdateBoat();
        OnBuild?.Invoke(buildData);
    }

    /// <summary>
    /// Parents the part to the boat where the spawn left it at the root (the spawn carries its pose
    /// local to the boat), and adds its local physics copy under the FakeBoat at the same sibling index.
    /// </summary>
    [ClientRpc]
    private void RpcPartBuilt(GameObject part, int buildDataIndex)
    {
        var boat = GetBoat();
        if (part == null || boat == null || buildDataIndex < 0 || buildDataIndex >= buildDatas.Count)
            return;

        var buildData = buildDatas[buildDataIndex];
        SetBuildData(part, buildData).UpdateHierarchy(boat.transform, false);

        if (fakeBoat == null)
            fakeBoat = FindFirstObjectByType<FakeBoat>(FindObjectsInactive.Include);
        if (fakeBoat == null)
        {
            Debug.LogWarning("No FakeBoat in the scene: " + buildData.buildName + " has no physics copy.");
        }
        else
        {
            var copy = Instantiate(buildData.prefab, fakeBoat.transform);
            copy.transform.localPosition = part.transform.localPosition;
            copy.transform.localRotation = part.transform.localRotation;
            copy.transform.localScale = part.transform.localScale;
            copy.transform.SetSiblingIndex(part.transform.GetSiblingIndex());
            SetBuildData(copy, buildData);

            // PlayerBoatFollower turns the FakeBoat colliders on only while the local player is aboard.
            var follower = NetworkClient.localPlayer != null ? NetworkClient.localPlayer.GetComponent<PlayerBoatFollower>() : null;
            if (follower != null && !follower.IsOnBoat)
                foreach (var col in copy.GetComponentsInChildren<Collider>())
                    col.enabled = false;
        }

        boat.UpdateBoat();
    }

    /// <summary>
    /// Pays the part from the inventory and asks the server to build it; if the inventory can't pay,
    /// nothing is taken and the reason is logged.
    /// </summary>
    private void Place(Vector3 position, Quaternion rotation)
    {
        var index = buildDatas.IndexOf(selectedBuild);
        if (index < 0)
        {
            Debug.LogWarning("Can't build " + selectedBuild.buildName + ": it is not in the build list.");
            return;
        }

        var inventory = Inventory.instance;
        if (inventory == null)
        {
            Debug.LogWarning("Can't build " + selectedBuild.buildName + ": there is no inventory to pay from.");
            return;
        }

        var missing = GetMissingCost(inventory);
        if (missing != null)
        {
            Debug.Log("Can't build " + selectedBuild.buildName + ": not enough " + missing.data.displayName
                      + " (needs " + missing.count + ").");
            return;
        }

        if (selectedBuild.costList != null)
            foreach (var cost in selectedBuild.costList)
                inventory.CmdRemoveItem(cost);

        CmdBuildServer(index, position, rotation);
    }

    /// <summary>
    /// The first cost the inventory can't cover, with costs of the same item added up, or null.
    /// </summary>
    private Item GetMissingCost(Inventory inventory)
    {
        var totals = new Dictionary<string, Item>();
        if (selectedBuild.costList != null)
        {
            foreach (var cost in selectedBuild.costList)
            {
                if (cost == null || cost.data == null || cost.count <= 0)
                    continue;
                if (totals.TryGetValue(cost.data.name, out var total))
                    total.count += cost.count;
                else
                    totals[cost.data.name] = new Item(cost.data, cost.count);
            }
        }

        foreach (var total in totals.Values)
        {
            if (!inventory.HasItem(total))
                return total;
        }

        return null;
    }

    /// <summary>
    /// The pose for the chosen part at the boat part nearest along the camera's aim. On a free
    /// connector, the part's own connector facing back goes onto it; on a plain face, the part goes
    /// one cell (Boat.CellSize) out, on the grid of the part that was hit. Fails on an occupied spot.
    /// </summary>
    private bool TryGetPlacement(Boat boat, out Vector3 position, out Quaternion rotation)
    {
        position = Vector3.zero;
        rotation = Quaternion.identity;
        var cam = Camera.main;
        if (cam == null)
            return false;

        RaycastHit hit = default;
        BoatBuild hitPart = null;
        var nearest = float.MaxValue;
        foreach (var candidate in Physics.RaycastAll(cam.transform.position, cam.transform.forward, buildDistance,
                     Physics.DefaultRaycastLayers, QueryTriggerInteraction.Collide))
        {
            if (candidate.distance >= nearest)
                continue;

            var part = candidate.collider.GetComponentInParent<BoatBuild>();
            if (part == null || part.isDestroyed || part.transform.parent != boat.transform)
                continue;
            // Triggers count only as connectors, not as surfaces to build on.
            if (candidate.collider.isTrigger && candidate.collider.GetComponent<Connector>() == null)
                continue;

            hit = candidate;
            hitPart = part;
            nearest = candidate.distance;
        }

        if (hitPart == null)
            return false;

        var partTransform = hitPart.transform;
        rotation = partTransform.rotation;
        var cellSize = boat.CellSize > 0f ? boat.CellSize : 1f;

        var connector = hit.collider.GetComponent<Connector>();
        if (connector != null)
        {
            var point = connector.transform.position;
            var outward = point - partTransform.position;
            var offset = -outward;
            var best = float.MinValue;
            foreach (var own in selectedConnectorOffsets)
            {
                var rotated = rotation * own;
                var facing = Vector3.Dot(rotated.normalized, -outward.normalized);
                if (facing > best)
                {
                    best = facing;
                    offset = rotated;
                }
            }

            position = point - offset;
        }
        else
        {
            var local = Quaternion.Inverse(rotation) * (hit.point + hit.normal * (cellSize * 0.5f) - partTransform.position);
            local = new Vector3(
                Mathf.Round(local.x / cellSize) * cellSize,
                Mathf.Round(local.y / cellSize) * cellSize,
                Mathf.Round(local.z / cellSize) * cellSize
            );
            position = partTransform.position + rotation * local;
        }

        foreach (Transform child in boat.transform)
        {
            var build = child.GetComponent<BoatBuild>();
            if (build != null && !build.isDestroyed
                && (child.position - position).sqrMagnitude < cellSize * cellSize * 0.0625f)
                return false;
        }

        return true;
    }

    /// <summary>
    /// A copy of the prefab's meshes only, so the preview runs none of the part's scripts and has no
    /// collider to block the aim.
    /// </summary>
    private GameObject CreatePreview(BuildData buildData)
    {
        var root = buildData.prefab.transform;
        var ghost = new GameObject(buildData.buildName + " (Preview)");
        ghost.transform.localScale = root.localScale;

        foreach (var filter in buildData.prefab.GetComponentsInChildren<MeshFilter>(true))
        {
            var source = filter.GetComponent<MeshRenderer>();
            if (source == null)
                continue;

            var piece = new GameObject(filter.name);
            piece.transform.SetParent(ghost.transform, false);
            piece.transform.localPosition = root.InverseTransformPoint(filter.transform.position);
            piece.transform.localRotation = Quaternion.Inverse(root.rotation) * filter.transform.rotation;
            var scale = filter.transform.lossyScale;
            var rootScale = root.lossyScale;
            piece.transform.localScale = new Vector3(
                rootScale.x != 0f ? scale.x / rootScale.x : scale.x,
                rootScale.y != 0f ? scale.y / rootScale.y : scale.y,
                rootScale.z != 0f ? scale.z / rootScale.z : scale.z
            );

            piece.AddComponent<MeshFilter>().sharedMesh = filter.sharedMesh;
            var materials = source.sharedMaterials;
            if (ghostMaterial != null)
                for (var i = 0; i < materials.Length; i++)
                    materials[i] = ghostMaterial;
            piece.AddComponent<MeshRenderer>().sharedMaterials = materials;
        }

        return ghost;
    }

    private void DropPreview()
    {
        selectedBuild = null;
        selectedConnectorOffsets.Clear();
        if (preview != null)
            Destroy(preview);
        preview = null;
    }

    /// <summary>
    /// The open menu frees the cursor and stops the local player's walking, as the other menus do.
    /// </summary>
    private static void SetMenuCursor(bool menuOpen)
    {
        Cursor.lockState = menuOpen ? CursorLockMode.None : CursorLockMode.Locked;
        Cursor.visible = menuOpen;
        var player = NetworkClient.localPlayer != null ? NetworkClient.localPlayer.GetComponent<Player>() : null;
        if (player != null)
            player.inMenu = menuOpen;
    }

    private Boat GetBoat()
    {
        if (boatManager == null)
            boatManager = FindFirstObjectByType<BoatManager>(FindObjectsInactive.Include);
        var boat = boatManager != null ? boatManager.GetBoat() : null;
        return boat != null ? boat : FindFirstObjectByType<Boat>();
    }

    private static BoatBuild SetBuildData(GameObject part, BuildData buildData)
    {
        var build = part.GetComponent<BoatBuild>();
        if (build == null)
            build = part.AddComponent<BoatBuild>();
        build.buildData = buildData;
        return build;
    }
}
