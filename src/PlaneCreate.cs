/*
 * Builds four mesh walls around a square area and moves them each frame so the square stays
 * centred, in steps, under a viewer. CreatePlanes derives the cell size from lengthScale and
 * vertexDensity, then has CreateVerticalPlane replace any same-named child with a fresh object
 * holding a grid mesh from CreateWallMesh. Update adopts the main camera when no viewer is set,
 * rebuilds the walls when vertexDensity changes, and calls UpdatePosition. UpdatePosition snaps
 * the root to a grid of twice the cell size and puts each wall on one side of the square.
 * CreatePlaneMesh and the Seams flags build a flat grid whose edges can be coarsened.
 */
using UnityEngine;
using System;
public class PlaneCreate : MonoBehaviour
{
    [SerializeField] private Material planeMaterial;
    [SerializeField] private Transform viewer;
    /// <summary>
    /// Half the square's width: the cell size times the 2 × GridSize segments comes to exactly 2 ×
    /// lengthScale, so each wall sits lengthScale from the centre.
    /// </summary>
    [SerializeField] private float lengthScale = 10f;
    /// <summary>
    /// Sets GridSize to 4 × vertexDensity + 1, so 30 gives 121; a change at runtime is picked up by
    /// Update and rebuilds the walls.
    /// </summary>
    [SerializeField, Range(1, 40)] private int vertexDensity = 30;
    [SerializeField, Range(0, 8)] private int clipLevels = 8;
    [SerializeField] private Vector3 offset = Vector3.zero;
    
    /// <summary>
    /// Each wall's anchor sits cubeHeight / 2 above the root.
    /// </summary>
    [SerializeField] private float cubeHeight = 10f;
    /// <summary>
    /// Vertical segments per wall mesh; each is one unit tall before the 1000× y scale.
    /// </summary>
    [SerializeField, Range(1, 20)] private int wallVerticalDensity = 5;
    [SerializeField] private Vector3 offsetNorth = Vector3.zero; // Individual offset for north plane
    [SerializeField] private Vector3 offsetSouth = Vector3.zero; // Individual offset for south plane
    [SerializeField] private Vector3 offsetEast = Vector3.zero;  // Individual offset for east plane
    [SerializeField] private Vector3 offsetWest = Vector3.zero;  // Individual offset for west plane
    
    private GameObject planeObject;
    private GameObject planeObject1;
    private GameObject planeNorth;
    private GameObject planeSouth;
    private GameObject planeEast;
    private GameObject planeWest;
    /// <summary>
    /// Cell size in world units, set by CreatePlanes; it scales the meshes horizontally and sets
    /// the snapping step in UpdatePosition.
    /// </summary>
    private float scale;

    /// <summary>
    /// Starts at 0, below the slider minimum of 1, so the first Update that has a viewer rebuilds
    /// the walls made in Start.
    /// </summary>
    private int previousVertexDensity;

    private void Start()
    {
        CreatePlanes();
    }

    private void CreatePlanes()
    {
        // With level -1 and activeLevels equal to clipLevels, the exponent is 0, so scale is
        // lengthScale / GridSize: 10 / 121 ≈ 0.0826 with the defaults.
        this.scale = this.ClipLevelScale(-1, this.clipLevels);
        int gridSize = this.GridSize();

        {
            // Each wall gets 2 × GridSize horizontal segments, 242 by default, so its width
            // matches the square; the position given here is replaced by UpdatePosition every
            // frame.
            planeNorth = CreateVerticalPlane("CustomPlane_North", 
                new Vector3(0, 0, cubeHeight - 1), 
                Quaternion.Euler(0f, 180f, -180f), 
                gridSize * 2, wallVerticalDensity);
            
            planeSouth = CreateVerticalPlane("CustomPlane_South", 
                new Vector3(0, 0, cubeHeight - 1), 
                Quaternion.Euler(0f, 0f, 180f), 
                gridSize * 2, wallVerticalDensity);
            
            planeEast = CreateVerticalPlane("CustomPlane_East", 
                new Vector3(0, 0, cubeHeight - 1), 
                Quaternion.Euler(0f, 270f, 180f), 
                gridSize * 2, wallVerticalDensity);
            
            planeWest = CreateVerticalPlane("CustomPlane_West", 
                new Vector3(0, 0, cubeHeight - 1), 
                Quaternion.Euler(0f, 90f, -180f), 
                gridSize * 2, wallVerticalDensity);
        }
    }

    /// <summary>
    /// Same replace-by-name steps as CreateVerticalPlane, but with a flat CreatePlaneMesh grid of 2
    /// × gridSize cells per side, scaled by the cell size on x and z.
    /// </summary>
    private GameObject CreateHorizontalPlane(string name, Vector3 localPosition, Quaternion localRotation, int gridSize)
    {
        Transform existingPlane = base.transform.Find(name);
        if (existingPlane != null)
        {
            // Its mesh, made here, doesn't go with the object.
            UnityEngine.Object.Destroy(existingPlane.GetComponent<MeshFilter>().mesh);
            UnityEngine.Object.Destroy(existingPlane.gameObject);
        }
        
        GameObject plane = new GameObject(name);
        plane.transform.SetParent(base.transform);
        
        plane.transform.localPosition = localPosition;
        plane.transform.localRotation = localRotation;
        
        MeshFilter meshFilter = plane.AddComponent<MeshFilter>();
        MeshRenderer meshRenderer = plane.AddComponent<MeshRenderer>();
        
        meshFilter.mesh = this.CreatePlaneMesh(gridSize * 2, gridSize * 2, 1f);
        
        plane.transform.localScale = new Vector3(this.scale, 1f, this.scale);
        
        if (planeMaterial != null)
            meshRenderer.material = planeMaterial;
            
        meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        meshRenderer.receiveShadows = true;
        
        return plane;
    }
   private GameObject CreateVerticalPlane(string name, Vector3 localPosition, Quaternion localRotation, int horizontalSegments, int verticalSegments)
    {
        // Find looks only at direct children by name, so a rebuild replaces the wall of the same
        // name; Destroy waits until frame end, so old and new objects coexist until then.
        Transform existingPlane = base.transform.Find(name);
        if (existingPlane != null)
        {
            // Its mesh, made here, doesn't go with the object.
            UnityEngine.Object.Destroy(existingPlane.GetComponent<MeshFilter>().mesh);
            UnityEngine.Object.Destroy(existingPlane.gameObject);
        }
        
        GameObject plane = new GameObject(name);
        plane.transform.SetParent(base.transform);
        
        plane.transform.localPosition = localPosition;
        // Each rotation rolls 180° about z, which turns the mesh's local +y, its height, downward
        // so the walls hang below their anchors; the yaw then turns each wall's forward normal
        // toward the centre.
        plane.transform.localRotation = localRotation;
        
        MeshFilter meshFilter = plane.AddComponent<MeshFilter>();
        MeshRenderer meshRenderer = plane.AddComponent<MeshRenderer>();
        
        meshFilter.mesh = this.CreateWallMesh(horizontalSegments, verticalSegments);
        
        float verticalScale = cubeHeight / verticalSegments;
        // Width is segments × cell size; height is wallVerticalDensity × 1000 units, so 5 segments
        // make a 5000-unit wall.
        plane.transform.localScale = new Vector3(this.scale, 1000f, 1f);
        
        if (planeMaterial != null)
            meshRenderer.material = planeMaterial;
            
        meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        meshRenderer.receiveShadows = true;
        
        return plane;
    }

    /// <summary>
    /// Builds a width × height grid of unit quads in the local x–y plane, starting at the origin,
    /// with every normal along +z.
    /// </summary>
    private Mesh CreateWallMesh(int width, int height)
{
    Mesh mesh = new Mesh();
    mesh.name = "Wall Mesh";
    
    // 16-bit indices reach only 65535, so larger grids switch to 32-bit; 242 × 5 cells make 243 ×
    // 6 = 1458 vertices and stay 16-bit.
    if ((width + 1) * (height + 1) >= 65536)
    {
        mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
    }
    
    Vector3[] vertices = new Vector3[(width + 1) * (height + 1)];
    int[] triangles = new int[width * height * 2 * 3];
    Vector3[] normals = new Vector3[(width + 1) * (height + 1)];

    for (int y = 0; y < height + 1; y++)
    {
        for (int x = 0; x < width + 1; x++)
        {
            // Vertices are stored row by row, so vertex (x, y) sits at x + y × (width + 1).
            vertices[x + y * (width + 1)] = new Vector3(x, y, 0);
            normals[x + y * (width + 1)] = Vector3.forward;
        }
    }

    int index = 0;
    for (int y = 0; y < height; y++)
    {
        for (int x = 0; x < width; x++)
        {
            int vertIndex = x + y * (width + 1);

            // First triangle
            triangles[index++] = vertIndex;
            // vertIndex + width + 1 is the vertex above and + width + 2 the one above-right; both
            // triangles share the diagonal from vertIndex to that corner.
            triangles[index++] = vertIndex + width + 2;
            triangles[index++] = vertIndex + width + 1;

            // Second triangle
            triangles[index++] = vertIndex;
            triangles[index++] = vertIndex + 1;
            triangles[index++] = vertIndex + width + 2;
        }
    }

    mesh.vertices = vertices;
    mesh.triangles = triangles;
    mesh.normals = normals;

    return mesh;
}

    /// <summary>
    /// Flat grid in the x–z plane, scaled by lengthScale. Seams pull edge vertices onto every
    /// second position so an edge can meet a grid of half the resolution, and trianglesShift sets
    /// the diagonal pattern.
    /// </summary>
    private Mesh CreatePlaneMesh(int width, int height, float lengthScale, Seams seams = Seams.None, int trianglesShift = 0)
    {
        Mesh mesh = new Mesh();
        mesh.name = "Clipmap plane";

        if ((width + 1) * (height + 1) >= 65536)
        {
            mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        }

        Vector3[] vertices = new Vector3[(width + 1) * (height + 1)];
        int[] triangles = new int[width * height * 2 * 3];
        Vector3[] normals = new Vector3[(width + 1) * (height + 1)];

        for (int y = 0; y < height + 1; y++)
        {
            for (int x = 0; x < width + 1; x++)
            {
                int x2 = x;
                int y2 = y;

                // && binds tighter than ||, so this reads as (bottom row and Bottom) or (top row
                // and Top); on such a row an odd x rounds down to even, so x 3 moves onto 2.
                if (y == 0 && (seams.HasFlag(Seams.Bottom)) || y == height && (seams.HasFlag(Seams.Top)))
                {
                    x2 = (x2 / 2) * 2;
                }

                if (x == 0 && (seams.HasFlag(Seams.Left)) || x == width && (seams.HasFlag(Seams.Right)))
                {
                    y2 = (y2 / 2) * 2;
                }

                vertices[x + y * (width + 1)] = new Vector3(x2, 0, y2) * lengthScale;
                normals[x + y * (width + 1)] = Vector3.up;
            }
        }

        int index = 0;
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                int vertIndex = x + y * (width + 1);

                // Diagonals alternate in a checkerboard: when x + y + trianglesShift is even the
                // split runs from vertIndex to the upper-right corner, otherwise from vertIndex +
                // 1 to the upper-left; a shift of 1 swaps the pattern.
                if ((y + x + trianglesShift) % 2 == 0)
                {
                    triangles[index++] = vertIndex;
                    triangles[index++] = vertIndex + width + 1;
                    triangles[index++] = vertIndex + width + 2;

                    triangles[index++] = vertIndex;
                    triangles[index++] = vertIndex + width + 2;
                    triangles[index++] = vertIndex + 1;
                }
                else
                {
                    triangles[index++] = vertIndex;
                    triangles[index++] = vertIndex + width + 1;
                    triangles[index++] = vertIndex + 1;

                    triangles[index++] = vertIndex + 1;
                    triangles[index++] = vertIndex + width + 1;
                    triangles[index++] = vertIndex + width + 2;
                }
            }
        }

        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.normals = normals;

        return mesh;
    }

    private void Update()
    {
        if (viewer == null)
        {
            // The frame that picks up the main camera returns early, so positioning starts on the
            // next frame.
            if (Camera.main != null)
                viewer = Camera.main.transform;
            return;
        }

        if (previousVertexDensity != vertexDensity)
        {
            CreatePlanes();
            previousVertexDensity = vertexDensity;
        }
        UpdatePosition();
    }

    private void UpdatePosition()
{
    Vector3 viewerPosition = viewer.position;
    // Moving the root only by whole pairs of cells keeps vertices on the same world spots and the
    // alternating diagonals lined up. With cell 0.0826 the step is 0.165, and viewer x 1.0 gives
    // floor(6.05) = 6, so 0.99.
    Vector3 center = Snap(viewerPosition, this.scale * 2f);
    Vector3 snappedOffset = this.SnapOffset(this.offset, this.scale * 2f);
    base.transform.position = center + snappedOffset;

    int gridSize = this.GridSize();
    // fullSpan = 2 × GridSize × scale = 2 × lengthScale, 20 with the defaults; each wall sits half
    // of it from the centre.
    float fullSpan = gridSize * 2 * this.scale;

    if (planeNorth != null)
    {
        Vector3 snappedNorthOffset = this.SnapOffset(this.offsetNorth, this.scale * 2f);
        planeNorth.transform.localPosition = new Vector3(0, cubeHeight / 2f, fullSpan / 2f) + snappedNorthOffset;
    }

    if (planeSouth != null)
    {
        Vector3 snappedSouthOffset = this.SnapOffset(this.offsetSouth, this.scale * 2f);
        planeSouth.transform.localPosition = new Vector3(0, cubeHeight / 2f, -fullSpan / 2f) + snappedSouthOffset;
    }

    if (planeEast != null)
    {
        Vector3 snappedEastOffset = this.SnapOffset(this.offsetEast, this.scale * 2f);
        planeEast.transform.localPosition = new Vector3(fullSpan / 2f, cubeHeight / 2f, 0) + snappedEastOffset;
    }

    if (planeWest != null)
    {
        Vector3 snappedWestOffset = this.SnapOffset(this.offsetWest, this.scale * 2f);
        planeWest.transform.localPosition = new Vector3(-fullSpan / 2f, cubeHeight / 2f, 0) + snappedWestOffset;
    }
}
    private Vector3 Snap(Vector3 coords, float snapScale)
    {
        // Floors to the step at or below, negative coordinates too: with a step of 2, x = -0.5 gives -2.
        coords.x = Mathf.Floor(coords.x / snapScale) * snapScale;
        coords.z = Mathf.Floor(coords.z / snapScale) * snapScale;

        // y is dropped, so the root follows the viewer only horizontally and sits at height zero
        // before the offset.
        coords.y = 0f;
        return coords;
    }

    private Vector3 SnapOffset(Vector3 offsetCoords, float snapScale)
    {
        // Offsets round to the nearest step instead of flooring and keep their y: with step 0.165,
        // x 0.3 gives round(1.82) = 2, so 0.33.
        offsetCoords.x = Mathf.Round(offsetCoords.x / snapScale) * snapScale;
        offsetCoords.z = Mathf.Round(offsetCoords.z / snapScale) * snapScale;
        return offsetCoords;
    }

    /// <summary>
    /// Each edge is its own bit so edges combine, and All is 1 | 2 | 4 | 8 = 15.
    /// </summary>
    [Flags]
    private enum Seams
    {
        None = 0,
        Left = 1,
        Right = 2,
        Top = 4,
        Bottom = 8,
        All = 15
    }

    private int GridSize()
    {
        // Always odd: 4 × density + 1.
        return 4 * this.vertexDensity + 1;
    }

    private float ClipLevelScale(int level, int activeLevels)
    {
        return this.lengthScale / this.GridSize() * Mathf.Pow(2f, this.clipLevels - activeLevels + level + 1);
    }
}
