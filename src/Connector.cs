using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An attachment point of a boat part. Connectors of two parts that meet are linked; a linked point
/// is taken, so it goes to the layer that raycasts pass through and only free points can be aimed at
/// when building. Its colliders stay on, so a part standing on another is seen to overlap it (DeleteBuild).
/// Its colliders never count toward the boat's mass (Boat.ComputeMassFromVolume).
/// </summary>
public class Connector : MonoBehaviour
{
    /// <summary>
    /// Connectors of different parts this close or closer are linked.
    /// </summary>
    [SerializeField] private float linkDistance = 0.1f;

    private readonly List<Connector> links = new List<Connector>();

    /// <summary>
    /// Links this connector to the connectors of other parts within linkDistance, looking in its own
    /// grid cell and the cells around it (a cell is floor(position / cellSize) per axis, as Boat fills
    /// the grid). Parts fading out after a delete are ignored, so their neighbours come free.
    /// </summary>
    public void UpdateConnectors(Dictionary<Vector3Int, List<Connector>> grid, float cellSize)
    {
        links.Clear();
        if (cellSize <= 0f) return;

        var position = transform.position;
        var part = GetComponentInParent<BoatBuild>();
        var cell = new Vector3Int(
            Mathf.FloorToInt(position.x / cellSize),
            Mathf.FloorToInt(position.y / cellSize),
            Mathf.FloorToInt(position.z / cellSize)
        );
        // One ring of cells is enough while linkDistance fits in a cell.
        var reach = Mathf.Max(1, Mathf.CeilToInt(linkDistance / cellSize));

        for (var x = -reach; x <= reach; x++)
        for (var y = -reach; y <= reach; y++)
        for (var z = -reach; z <= reach; z++)
        {
            if (!grid.TryGetValue(cell + new Vector3Int(x, y, z), out var list))
                continue;

            foreach (var other in list)
            {
                if (other == null || other == this)
                    continue;

                var otherPart = other.GetComponentInParent<BoatBuild>();
                if (otherPart == part || (otherPart != null && otherPart.isDestroyed))
                    continue;

                if ((other.transform.position - position).sqrMagnitude <= linkDistance * linkDistance)
                    links.Add(other);
            }
        }

        gameObject.layer = LayerMask.NameToLayer(links.Count == 0 ? "Default" : "Ignore Raycast");
    }
}
