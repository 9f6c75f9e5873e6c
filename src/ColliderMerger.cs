/*
 * Rebuilds a set of merged box colliders under a child container from the BoxColliders found
 * beneath this object. BakeMergedCollider runs the steps in order: gather the source boxes while
 * skipping earlier output, turn each into an axis-aligned box in this transform's local space,
 * drop degenerate ones, snap their corners to a grid of snapThreshold, repeatedly fuse pairs that
 * touch and share two axes, then replace the container's children with one BoxCollider per result.
 * Start does nothing, so a bake happens only when BakeMergedCollider is called.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColliderMerger : MonoBehaviour
{
    [Header("Fuse Value")]
    [SerializeField] float snapThreshold = 0.1f;

    [Header("References")]
    List<BoxCollider> colliders = new List<BoxCollider>();

    [SerializeField] GameObject mergedContainer;

    void Start()
    {
    }

    public void BakeMergedCollider()
    {
        // 1. Create merge container
        if (mergedContainer == null)
        {
            // Created at this transform's origin, since SetParent with false keeps a zero local
            // position, so bounds in this transform's local space can be used directly as child
            // positions.
            mergedContainer = new GameObject("MergedContainers");
            mergedContainer.transform.SetParent(transform, false);

            // 3. Add helper component (optional)
            mergedContainer.AddComponent<MergedContainers>();

            Debug.Log("Create Merge Collider");
        }


        // 2. Use colliders assigned via field on the BoatMap component
        CollectColliders();

        // 3. Collect valid bounds relative to boat
        var bounds = CollectValidBounds();

        // 4. Snap and merge bounds
        var snapped = SnapBounds(bounds);
        var merged = MergeBoundsList(snapped);

        // 5. Create final colliders
        ApplyMergedBoxColliders(merged);
    }

    // ---------------------------------------------------------------
    //  CORE LOGIC
    // ---------------------------------------------------------------

    void CollectColliders()
    {
        colliders.Clear();

        // Collect only BoxCollider components in children, not the boxes of an earlier bake
        foreach (var bc in GetComponentsInChildren<BoxCollider>())
        {
            if (mergedContainer != null && bc.transform.IsChildOf(mergedContainer.transform)) continue;
            colliders.Add(bc);
        }
    }

    List<Bounds> CollectValidBounds()
    {
        List<Bounds> bounds = new List<Bounds>();

        foreach (var col in colliders)
        {
            // col.bounds is the world-space AABB, so a source box that is rotated relative to this
            // transform comes back larger than itself.
            Bounds b = WorldToLocalBounds(col.bounds);

            if (IsBoundsValid(b))
            {
                bounds.Add(b);
            }
        }

        return bounds;
    }

    void ApplyMergedBoxColliders(List<Bounds> mergedBounds)
    {
        // --- Delete only child colliders, not container itself ---
        if (mergedContainer != null)
        {
            // Destroy takes effect at the end of the frame, so this loop over the children is not
            // disturbed and the old boxes still exist until then.
            foreach (Transform child in mergedContainer.transform)
            {
                Destroy(child.gameObject);
            }
        }

        // --- Create merged BoxColliders ---
        foreach (Bounds b in mergedBounds)
        {
            if (!IsBoundsValid(b)) continue;

            GameObject go = new GameObject("MergedBox");
            // Passing false keeps the local values set below, so the bounds centre and size stay
            // in this transform's local units, scale included.
            go.transform.SetParent(mergedContainer.transform, false);

            go.transform.localPosition = b.center;

            BoxCollider box = go.AddComponent<BoxCollider>();
            box.center = Vector3.zero;
            box.size = b.size;
        }

        Debug.Log($"ColliderMerger {mergedBounds.Count} BoxColliders generate.");
    }

    // ---------------------------------------------------------------
    //  UTILITIES
    // ---------------------------------------------------------------
    List<Bounds> SnapBounds(List<Bounds> bounds)
    {
        List<Bounds> snapped = new List<Bounds>();

        foreach (var b in bounds)
        {
            // Each coordinate rounds to the nearest multiple of the step: with 0.1, 1.234 becomes
            // round(12.34) * 0.1 = 1.2.
            Vector3 min = SnapVector(b.min, snapThreshold);
            Vector3 max = SnapVector(b.max, snapThreshold);

            Bounds newB = new Bounds();
            // A box thinner than about one step can snap flat here; it still takes part in merging
            // and is skipped only when colliders are created.
            newB.SetMinMax(min, max);
            snapped.Add(newB);
        }

        return snapped;
    }

    Vector3 SnapVector(Vector3 v, float tolerance)
    {
        return new Vector3(
            Mathf.Round(v.x / tolerance) * tolerance,
            Mathf.Round(v.y / tolerance) * tolerance,
            Mathf.Round(v.z / tolerance) * tolerance
        );
    }

    List<Bounds> MergeBoundsList(List<Bounds> input)
    {
        var boxes = new List<Bounds>(input);
        bool changed = true;

        // Each merge removes one box and restarts the scan from the start, so the loop ends after
        // at most n-1 merges and a grown box is tested again against all others.
        while (changed)
        {
            changed = false;

            for (int i = 0; i < boxes.Count; i++)
            {
                for (int j = i + 1; j < boxes.Count; j++)
                {
                    if (BoundsCanMerge(boxes[i], boxes[j]))
                    {
                        Bounds mergedBox = boxes[i];
                        mergedBox.Encapsulate(boxes[j]);
                        boxes[i] = mergedBox;
                        boxes.RemoveAt(j);
                        changed = true;
                        break;
                    }
                }

                if (changed) break;
            }
        }

        return boxes;
    }

    bool BoundsCanMerge(Bounds a, Bounds b)
    {
        // Grows a by snapThreshold on every side, so boxes separated by up to that gap still count
        // as touching.
        Bounds grow = new Bounds(a.center, a.size + Vector3.one * snapThreshold * 2);
        // Only boxes that span the same on two axes make one box; an L or a corner would fill
        // space no source covered.
        int sameAxes = 0;
        for (int axis = 0; axis < 3; axis++)
            if (Mathf.Approximately(a.min[axis], b.min[axis]) && Mathf.Approximately(a.max[axis], b.max[axis])) sameAxes++;
        // With a spanning 0..1 on every axis and b spanning 1.05..2 on x and 0..1 on y and z, two
        // axes match and grown a reaches 1.1 on x, so they fuse into one box spanning 0..2 on x.
        return grow.Intersects(b) && sameAxes >= 2;
    }
    bool IsBoundsValid(Bounds b)
    {
        Vector3 size = b.size;
        Vector3 center = b.center;

        // NaN check
        if (float.IsNaN(center.x) || float.IsNaN(size.x))
            return false;

        // Infinity check
        if (float.IsInfinity(center.x) || float.IsInfinity(size.x))
            return false;

        // Minimal size check (avoid flat bounds)
        return size.x >= 0.001f && size.y >= 0.001f && size.z >= 0.001f;
    }

    // Helper: convert world-space bounds into local-space AABB
    Bounds WorldToLocalBounds(Bounds worldBounds)
    {
        Vector3[] corners = GetBoundsCorners(worldBounds);

        Vector3 min = Vector3.one * float.MaxValue;
        Vector3 max = Vector3.one * float.MinValue;

        foreach (Vector3 w in corners)
        {
            // A 1-unit cube aligned with this transform, with the transform turned 45 degrees
            // about y, has world bounds about 1.414 wide, and those corners mapped back give a
            // local box 2 units wide.
            Vector3 local = transform.InverseTransformPoint(w);
            min = Vector3.Min(min, local);
            max = Vector3.Max(max, local);
        }

        // SANITY CLAMP — prevents inverted AABB
        if (min.x > max.x || min.y > max.y || min.z > max.z)
        {
            // Returns a zero-size box, which IsBoundsValid then rejects because each size is under
            // 0.001.
            Debug.LogWarning($"ColliderMerger local bounds invalide after : min={min} max={max}");
            return new Bounds(Vector3.zero, Vector3.zero);
        }

        Bounds localBounds = new Bounds();
        localBounds.SetMinMax(min, max);
        return localBounds;
    }

    Vector3[] GetBoundsCorners(Bounds b)
    {
        Vector3 min = b.min;
        Vector3 max = b.max;

        return new Vector3[]
        {
            new Vector3(min.x, min.y, min.z),
            new Vector3(max.x, min.y, min.z),
            new Vector3(min.x, max.y, min.z),
            new Vector3(max.x, max.y, min.z),
            new Vector3(min.x, min.y, max.z),
            new Vector3(max.x, min.y, max.z),
            new Vector3(min.x, max.y, max.z),
            new Vector3(max.x, max.y, max.z)
        };
    }
}
