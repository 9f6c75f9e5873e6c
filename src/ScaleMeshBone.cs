/*
 * Resets each listed bone's local scale to its configured value in every LateUpdate, after
 * animation has posed the bones, and skips entries with no bone.
 */
using System;
using UnityEngine;

public class ScaleMeshBone : MonoBehaviour
{
    [Serializable]
    public struct BoneScale {
        public Transform bone;
        public Vector3 scale;
    }
    
    public BoneScale[] bones;

    void LateUpdate()
    {
        foreach (var item in bones)
        {
            if (item.bone == null) continue;
            item.bone.localScale = item.scale;
        }
    }
}
