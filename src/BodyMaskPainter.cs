/*
 * Bakes a per-vertex mask into a copy of the skinned mesh that records how strongly each vertex is
 * driven by a fixed set of hip, arm and leg bones. It runs once, in Start, and only on the local
 * player's instance. Bone names are first turned into bone indices, then each vertex's four bone
 * weights are summed over those indices. The result is written into all four channels of the
 * vertex colours, where a shader can read it.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(SkinnedMeshRenderer))]
public class BodyMaskPainter : NetworkBehaviour
{
    /// <summary>
    /// Compared with bone transform names by exact, case-sensitive string equality, so the mixed J_
    /// and j_ prefixes must match the rig exactly as written.
    /// </summary>
    string[] visibleBoneNames = new string[]
    {
        "J_butt_L", "j_butt_R",                        
        "j_shoulder_L", "j_elbow1_L", "j_elbow_L", "J_wrist_L", "j_finger_1_L", "j_finger_2_L", "j_finger_3_L",  
        "j_shoulder_R", "j_elbow1_R", "j_elbow_R", "J_wrist_R", "j_finger_1_R", "j_finger_2_R", "j_finger_3_R",  
        "j_leg_L", "j_knee_L", "j_feet_L", "j_leg_R", "j_knee_R", "j_feet_R" 
    };

    [Range(0f, 1f)]
    public float gradientThreshold = 0.15f;

    void Start()
    {
        if (isLocalPlayer)
        {
            PaintVertexColors();
        }

    }

    void PaintVertexColors()
    {
        SkinnedMeshRenderer smr = GetComponent<SkinnedMeshRenderer>();
        Mesh mesh = smr.sharedMesh;
        BoneWeight[] boneWeights = mesh.boneWeights;
        Transform[] bones = smr.bones;

        // Indices here are positions in smr.bones, which is the numbering that
        // BoneWeight.boneIndex values refer to.
        HashSet<int> visibleBoneIndices = new HashSet<int>();

        // Get the indices of the bones whose names are in the visible bone list
        for (int i = 0; i < bones.Length; i++)
        {
            if (bones[i] == null) continue;

            foreach (string name in visibleBoneNames)
            {
                if (bones[i].name == name)
                {
                    visibleBoneIndices.Add(i);
                    break;
                }
            }
        }

        // Get vertex count and paint all the vertex, giving them colors based on near bone influcence
        Color[] maskColors = new Color[mesh.vertexCount];
        // Assumes boneWeights holds one entry for each vertex.
        for (int i = 0; i < mesh.vertexCount; i++)
        {
            BoneWeight weight = boneWeights[i];
            float influence = 0f;

            if (visibleBoneIndices.Contains(weight.boneIndex0)) influence += weight.weight0;
            if (visibleBoneIndices.Contains(weight.boneIndex1)) influence += weight.weight1;
            if (visibleBoneIndices.Contains(weight.boneIndex2)) influence += weight.weight2;
            if (visibleBoneIndices.Contains(weight.boneIndex3)) influence += weight.weight3;

            // Influence is the summed weight of the listed bones. For example, 0.6 on a listed
            // bone plus 0.4 on another gives 0.6, which is kept. A sum of 0.1 falls under the
            // default 0.15 and becomes 0, so the cutoff is hard rather than a fade.
            float maskValue = (influence > gradientThreshold) ? influence : 0f;
            maskColors[i] = new Color(maskValue, maskValue, maskValue, maskValue);
        }

        // Creates a copy of the mesh with the painted colors and assigns it to the renderer
        Mesh modifiedMesh = Object.Instantiate(mesh);
        modifiedMesh.colors = maskColors;
        // Only the renderer's reference changes, so the original mesh asset and any other renderer
        // sharing it keep their old colours.
        smr.sharedMesh = modifiedMesh;
    }
}
