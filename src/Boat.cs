/*
 * Keeps the physics of a boat built from child parts in step with those parts. UpdateBoat only
 * raises a flag, and the next Update (once a Rigidbody is known) runs one refresh. That refresh
 * re-collects Connectors, buckets them in a spatial grid for neighbour lookups, picks four float
 * points below and four above the centre of mass for BuoyancyFourPoint, recomputes mass from
 * collider bounds and material densities, and has BoatController re-read its tiller, masts and
 * anchors. On the server, BuildBoat respawns each plain child part through BuildingManager, waits
 * for the networked copies, then sets a synced flag whose hook destroys the plain originals.
 * TakeDamage removes the part nearest a hit point through DeleteBuild.
 */
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Mirror;
using UnityEngine;

public class Boat : NetworkBehaviour
{
    /// <summary>
    /// Refilled by every refresh from the Connector components under the boat; the spatial grid is
    /// built from this list, so the list must be refreshed first.
    /// </summary>
    public List<Connector> cachedConnectors { get; private set; } = new List<Connector>();

    /// <summary>
    /// 1 = Full
    /// 0.1 = Hollow
    /// </summary>
    [Range(0.01f, 1f)] [Tooltip("1 = Full, 0.1 = Hollow")]
    public float solidFraction = 1f;

    /// <summary>
    /// Mass per unit of bounds volume for each material. ComputeMassFromVolume indexes this
    /// directly, so a part whose material is not listed throws KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<MaterialType, float> MaterialDensities = new()
    {
        { MaterialType.Wood, 500f },
        { MaterialType.HeavyWood, 3000f },
        { MaterialType.Plastic, 900f },
        { MaterialType.Metal, 7800f }
    };

    /// <summary>
    /// Maps a grid cell to the connectors whose world positions fall in it; it is cleared and
    /// rebuilt on each refresh and passed with CellSize to every connector.
    /// </summary>
    public Dictionary<Vector3Int, List<Connector>> _spatialGrid = new();
    public float CellSize = 1f; // taille adaptée à l’échelle de tes parts

    /// <summary>
    /// Floors rather than truncates, so negative coordinates land in the right cell: with CellSize
    /// 1, x = -0.2 goes to cell -1, not 0.
    /// </summary>
    private Vector3Int GetCell(Vector3 pos)
    {
        return new Vector3Int(
            Mathf.FloorToInt(pos.x / CellSize),
            Mathf.FloorToInt(pos.y / CellSize),
            Mathf.FloorToInt(pos.z / CellSize)
        );
    }

    private BoatController controller;
    private BoatManager boatManager;
    private Rigidbody rb;
    private DeleteBuild deleteBuild;
    private BuoyancyFourPoint buoyancyFourPoint;
    private int partsCount;
    /// <summary>
    /// Lets many UpdateBoat calls in one frame collapse into a single refresh.
    /// </summary>
    private bool needUpdate;

    /// <summary>
    /// Set once by the server when the rebuild coroutine ends; the hook below then cleans up the
    /// original parts.
    /// </summary>
    [SyncVar(hook = nameof(BoatInitRebuildFinished))]
    private bool boatInitRebuildFinished;

    public void Start()
    {
        boatManager = FindFirstObjectByType<BoatManager>();
        foreach (var build in FindObjectsByType<BoatBuild>(FindObjectsSortMode.None))
            build.UpdateHierarchy(transform, false);
        // OnEnable runs before Start and has already queued a refresh, but Update holds it until
        // rb is set here; controller must also be set, because the refresh calls it.
        controller = GetComponent<BoatController>();
        rb = GetComponent<Rigidbody>();
        UpdateBoat();
    }

    /// <summary>
    /// Server only: builds at once if the game is running, otherwise waits for the start event;
    /// OnDestroy removes that subscription.
    /// </summary>
    public void SetupBuild()
    {
        var networkIdentity = GetComponent<NetworkIdentity>();
        if (networkIdentity != null && networkIdentity.isServer)
        {
            if (LobbyRoomManager.singleton.HasGameStarted)
                BuildBoat();
            else
                LobbyRoomManager.singleton.onGameStartEvent += BuildBoat;
        }
    }

    private void OnEnable()
    {
        // UpdateSize writes its float points into this component.
        buoyancyFourPoint = GetComponent<BuoyancyFourPoint>();
        UpdateBoat();
    }

    /// <summary>
    /// Rebuild at runtime all the parts to set it parent to local object
    /// </summary>
    public void BuildBoat()
    {
        StartCoroutine(BuildBoatCoroutine());
    }

    private System.Collections.IEnumerator BuildBoatCoroutine()
    {
        Debug.Log("Start building boat");
        var networkIdentity = GetComponent<NetworkIdentity>();
        if (networkIdentity != null && !networkIdentity.isServer)
            yield break;

        var buildingManager = FindFirstObjectByType<BuildingManager>();
        if (buildingManager == null)
            yield break;

        // Counted before any spawn so that the wait can spot the new children: 12 children with 10
        // plain parts give a target of 22.
        var initialPartsCount = transform.childCount;
        var spawnedCount = 0;

        // Parcourir chaque part actuelle
        for (var i = 0; i < initialPartsCount; i++)
        {
            var child = transform.GetChild(i);
            var build = child.gameObject.GetComponent<BoatBuild>();
            if (build == null)
                continue;

            if (child.gameObject.GetComponent<NetworkIdentity>() != null)
                continue; //skip if NetworkIdentity

            // The part is named by its index in buildDatas; IndexOf gives -1 when its data is not
            // in that list.
            buildingManager.CmdBuildServer(buildingManager.buildDatas.IndexOf(build.buildData), child.transform.position, child.transform.rotation);
            spawnedCount++;
        }

        // Each part asked for yields one networked copy, and skipped children none; if any spawn
        // fails, this wait never ends.
        yield return new WaitUntil(() => transform.childCount == initialPartsCount + spawnedCount);

        Debug.Log("Finished building");
        // Setting the SyncVar on the server sends it to clients, and the hook there deletes the
        // plain originals.
        boatInitRebuildFinished = true;
        if (isServer)
            LobbyRoomManager.singleton.NotifyOnLoadingFinished();
    }

    private void BoatInitRebuildFinished(bool oldB, bool newB)
    {
        // Destroy is deferred to the end of the frame, so childCount and the indices stay stable
        // while this loop deletes children. Networked copies and MergedContainers are kept.
        boatInitRebuildFinished = newB;
        if (!boatInitRebuildFinished) return;
        for (var i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i);
            if (child.gameObject.GetComponent<NetworkIdentity>() != null) continue;
            if (child.gameObject.GetComponent<MergedContainers>() != null) continue;
            Destroy(child.gameObject);
        }

        UpdateBoat();
    }

    private void Update()
    {
        // The coroutine runs synchronously up to its first yield, so the whole refresh happens
        // within this frame.
        if (needUpdate && rb != null)
        {
            StartCoroutine(UpdateBoatCoroutine());
            needUpdate = false;
        }
    }

    private System.Collections.IEnumerator UpdateBoatCoroutine()
    {
        // Order matters: connectors are listed before the grid is built, and UpdateSize runs
        // before ComputeMassFromVolume, so the float points are picked around the centre of mass
        // left by the previous refresh.
        RecreateCachedConnectorsList();
        UpdateConnectors();
        UpdateSize();
        ComputeMassFromVolume();

        //call tiller position
        var tiller = FindFirstObjectByType<Tiller>();
        if (tiller) tiller.UpdateBoat();
        controller.UpdateBoatSize();
        yield return null;
    }

    private void OnDestroy()
    {
        var networkIdentity = GetComponent<NetworkIdentity>();
        if (networkIdentity != null && networkIdentity.isServer && LobbyRoomManager.singleton != null)
            LobbyRoomManager.singleton.onGameStartEvent -= BuildBoat;
    }

    public Rigidbody GetRigidbody()
    {
        return rb;
    }

    /// <summary>
    /// With CellSize 1, connectors at (0.4,0,0.9) and (0.6,0,0.1) share cell (0,0,0), while one at
    /// (1.2,0,0) goes to (1,0,0).
    /// </summary>
    private void RebuildSpatialGrid()
    {
        _spatialGrid.Clear();

        foreach (var connector in cachedConnectors)
        {
            var cell = GetCell(connector.transform.position);
            if (!_spatialGrid.TryGetValue(cell, out var list))
            {
                list = new List<Connector>();
                _spatialGrid[cell] = list;
            }

            list.Add(connector);
        }
    }

    /// <summary>
    /// Return the number of parts of the boat
    /// </summary>
    public int GetPartsCount()
    {
        // Counts every direct child, whether or not it carries a BoatBuild.
        partsCount = transform.childCount;
        return partsCount;
    }

    public void UpdateBoat()
    {
        needUpdate = true;
    }

    private void RecreateCachedConnectorsList()
    {
        cachedConnectors.Clear();
        // GetComponentsInChildren also includes this object's own Connectors.
        cachedConnectors.AddRange(GetComponentsInChildren<Connector>());
    }

    private void UpdateConnectors()
    {
        RebuildSpatialGrid();
        foreach (var connector in cachedConnectors) connector.UpdateConnectors(_spatialGrid, CellSize);
    }

    /// <summary>
    /// If no part qualifies below, it returns before the top points, so both arrays keep their old
    /// values. Fewer than four picks are padded with the last one: two parts give [a, b, b, b].
    /// </summary>
    private void UpdateSize()
    {
        var children = new List<GameObject>();
        foreach (Transform child in transform)
            children.Add(child.gameObject);

        List<GameObject> parts;

        // Below Water
        parts = GetFourpoints(children, true);
        if (parts.Count == 0) return;

        Vector3[] floatPoints = new Vector3[4];
        for (var i = 0; i < 4; i++)
            if (i < parts.Count)
                floatPoints[i] = transform.InverseTransformPoint(parts[i].transform.position);
            else
                floatPoints[i] = transform.InverseTransformPoint(parts[parts.Count - 1].transform.position);
        buoyancyFourPoint.floatPointsBottom = floatPoints;

        // Above Water
        parts = GetFourpoints(children, false);
        if (parts.Count == 0) return;
        floatPoints = new Vector3[4];
        for (var i = 0; i < 4; i++)
            if (i < parts.Count)
                floatPoints[i] = transform.InverseTransformPoint(parts[i].transform.position);
            else
                floatPoints[i] = transform.InverseTransformPoint(parts[parts.Count - 1].transform.position);
        buoyancyFourPoint.floatPointsTop = floatPoints;
    }

    /// <summary>
    /// Uses world axis-aligned bounds, so rotated parts count larger: a unit cube turned 45 degrees
    /// about y has bounds of about 1.414 x 1 x 1.414, which is roughly 2. A wood part with bounds
    /// 0.5 x 0.5 x 2 weighs 0.5 * 500 = 250. The centre of mass is the mass-weighted mean of the
    /// bounds centres, in boat-local space.
    /// </summary>
    public void ComputeMassFromVolume()
    {
        var colliders = GetComponentsInChildren<Collider>();

        var totalMass = 0f;
        var centerOfMassLocal = Vector3.zero;

        foreach (var col in colliders)
        {
            // Connector colliders and colliders outside any BoatBuild add no mass.
            if (col.GetComponent<Connector>() != null) continue;
            if (col.gameObject.GetComponentInParent<BoatBuild>() == null) continue;

            // Size of the part
            var size = col.bounds.size;
            var data = col.gameObject.GetComponentInParent<BoatBuild>().buildData;
            var volume = size.x * size.y * size.z;
            var density = MaterialDensities[data.material];

            var mass = volume * density * solidFraction;

            totalMass += mass;
            centerOfMassLocal += transform.InverseTransformPoint(col.bounds.center) * mass;
        }

        // With no qualifying collider there is nothing to weigh: the mass and its centre stay as they were.
        if (totalMass <= 0f) return;
        rb.centerOfMass = centerOfMassLocal / totalMass;
        rb.mass = totalMass;
    }

    /// <summary>
    /// Farthest-point sampling in the X/Z plane around rb.centerOfMass, which is already local.
    /// </summary>
    public List<GameObject> GetFourMostDistant(List<GameObject> parts, bool below)
    {
        // With four or fewer parts, all are returned without the side filter, so a part above the
        // centre can still be among the "below" picks.
        if (parts.Count <= 4) return new List<GameObject>(parts);

        var localParts = new List<LocalPart>();
        var localPos = rb.centerOfMass;

        foreach (var p in parts)
        {
            LocalPart lp;
            lp.obj = p;
            lp.pos = transform.InverseTransformPoint(p.transform.position);
            localParts.Add(lp);
        }

        // filtrage des pièces en dessous ou au-dessus selon AboveWater
        var filtered = localParts.Where(p =>
            below ? p.pos.y <= localPos.y : p.pos.y > localPos.y
        ).ToList();

        if (filtered.Count <= 4) return filtered.Select(p => p.obj).ToList();

        var selected = new List<LocalPart>();

        // Premier point : le plus éloigné du centre X/Z
        var first = filtered.OrderByDescending(p => Vector2.Distance(new Vector2(p.pos.x, p.pos.z), new Vector2(localPos.x, localPos.z))).First();
        selected.Add(first);
        filtered.Remove(first);

        // Points suivants : les plus éloignés des points déjà sélectionnés
        while (selected.Count < 4 && filtered.Count > 0)
        {
            // Takes the candidate whose nearest selected point is farthest away. With (5,0)
            // selected, (-5,0) scores 10 and (0,3) scores about 5.83, so (-5,0) wins. The sort is
            // stable, so ties go to the earlier child.
            var next = filtered
                .OrderByDescending(candidate =>
                {
                    float minDist = float.MaxValue;
                    foreach (var s in selected)
                    {
                        var d = Vector2.Distance(new Vector2(candidate.pos.x, candidate.pos.z), new Vector2(s.pos.x, s.pos.z));
                        if (d < minDist) minDist = d;
                    }

                    return minDist;
                })
                .First();

            selected.Add(next);
            filtered.Remove(next);
        }

        return selected.Select(p => p.obj).ToList();
    }

    /// <summary>
    /// Picks the parts at the extremes of local x and z on one side of the centre of mass.
    /// alignThreshold defaults to 0.01 when there is no BuildingManager.
    /// </summary>
    public List<GameObject> GetFourpoints(List<GameObject> parts, bool below)
    {
        var buildingManager = FindFirstObjectByType<BuildingManager>();
        var alignThreshold = 0.01f;
        if (buildingManager)
            alignThreshold = buildingManager.alignThreshold;

        if (parts.Count <= 4) return new List<GameObject>(parts);

        var localParts = new List<LocalPart>();
        // Parts up to alignThreshold above the centre count as below, while above needs strictly
        // higher, so parts within the threshold fall in both sets.
        var localPos = transform.InverseTransformPoint(rb.worldCenterOfMass);

        foreach (var p in parts)
        {
            LocalPart lp;
            lp.obj = p;
            lp.pos = transform.InverseTransformPoint(p.transform.position);
            localParts.Add(lp);
        }

        // Filtrage sous/sur l'eau
        var filtered = localParts.Where(p =>
            below ? p.pos.y <= localPos.y + alignThreshold : p.pos.y > localPos.y
        ).ToList();

        if (filtered.Count <= 4) return filtered.Select(p => p.obj).ToList();

        // Déterminer les 4 extrêmes
        LocalPart xMin = default, xMax = default, zMax = default, zMin = default;

        foreach (var p in filtered)
        {
            if (xMin.obj == null || p.pos.x < xMin.pos.x - alignThreshold)
                xMin = p;
            else if (Mathf.Abs(p.pos.x - xMin.pos.x) <= alignThreshold)
            {
                // décalage -> prendre le plus proche du centre
                var dCurrent = Vector3.Distance(xMin.pos, localPos);
                var dCandidate = Vector3.Distance(p.pos, localPos);
                if (dCandidate < dCurrent) xMin = p;
            }

            if (xMax.obj == null || p.pos.x > xMax.pos.x + alignThreshold)
                xMax = p;
            else if (Mathf.Abs(p.pos.x - xMax.pos.x) <= alignThreshold)
            {
                var dCurrent = Vector3.Distance(xMax.pos, localPos);
                var dCandidate = Vector3.Distance(p.pos, localPos);
                if (dCandidate < dCurrent) xMax = p;
            }

            if (zMax.obj == null || p.pos.z > zMax.pos.z + alignThreshold)
                zMax = p;
            else if (Mathf.Abs(p.pos.z - zMax.pos.z) <= alignThreshold)
            {
                var dCurrent = Vector3.Distance(zMax.pos, localPos);
                var dCandidate = Vector3.Distance(p.pos, localPos);
                if (dCandidate < dCurrent) zMax = p;
            }

            if (zMin.obj == null || p.pos.z < zMin.pos.z - alignThreshold)
                zMin = p;
            else if (Mathf.Abs(p.pos.z - zMin.pos.z) <= alignThreshold)
            {
                var dCurrent = Vector3.Distance(zMin.pos, localPos);
                var dCandidate = Vector3.Distance(p.pos, localPos);
                if (dCandidate < dCurrent) zMin = p;
            }
        }

        // One part can fill several slots, such as a corner that is both min x and min z;
        // UpdateSize then uses it twice.
        var selected = new List<LocalPart> { xMin, xMax, zMax, zMin };
        return selected.Select(p => p.obj).ToList();
    }

    /// <summary>
    /// A part paired with its position in boat-local space.
    /// </summary>
    private struct LocalPart
    {
        public GameObject obj;
        public Vector3 pos;
    }

    private void OnDrawGizmos()
    {
        if (!rb) return;
        var com = rb.worldCenterOfMass;

        Gizmos.color = Color.magenta;
        Gizmos.DrawCube(com, new Vector3(0.5f, 0.5f, 0.5f));
    }

    public void TakeDamage(Vector3 hitPoint)
    {
        if (deleteBuild == null)
        {
            deleteBuild = FindFirstObjectByType<DeleteBuild>();
            if (!deleteBuild)
            {
                Debug.LogWarning("no deleteBuild in scene");
                return;
            }
        }
        // Boats with ten or fewer parts ignore damage.
        var boatParts = GetComponentsInChildren<BoatBuild>();
        if( boatParts.Length <= 10) return;
        
        BoatBuild target = null;
        var min = float.MaxValue;
        // Finds the part whose pivot is nearest the hit point in world space.
        foreach (var boatPart in boatParts)
        {
            var dist = Vector3.Distance(boatPart.transform.position, hitPoint);
            if (dist < min)
            {
                min = dist;
                target = boatPart;
            }
        }

        if (target != null)
        {
            if( !deleteBuild.CheckCanDestroy(target)) return;
            
            // DeleteBuild receives the part's index among its own siblings, not the part itself.
            var index = target.transform.GetSiblingIndex();
            deleteBuild.CmdDestroyBuild(index);
        }
    }
}
