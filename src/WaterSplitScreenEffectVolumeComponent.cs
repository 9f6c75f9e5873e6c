using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Volume settings of the water split-screen effect; the reflection cameras take their background colour
/// under water from underwaterFogColor.
/// </summary>
public class WaterSplitScreenEffectVolumeComponent : VolumeComponent
{
    public ColorParameter underwaterFogColor = new ColorParameter(new Color(0.05f, 0.25f, 0.3f, 1f));
}
