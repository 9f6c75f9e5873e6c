using UnityEngine;

/// <summary>
/// The screen overlay of water rising as oxygen runs out, drawn by the render pipeline. PlayerUI sends it
/// the oxygen to show on a 0 to 100 scale: 100 shows no water. It sets the overlay material's level.
/// </summary>
public class OxygenWaterFeature : ScriptableObject
{
    public static OxygenWaterFeature Instance { get; private set; }

    [SerializeField] private Material overlayMaterial;
    [SerializeField] private string levelProperty = "_O2";

    private void OnEnable()
    {
        Instance = this;
    }

    public void SetO2(float value0to100)
    {
        if (overlayMaterial != null)
        {
            overlayMaterial.SetFloat(levelProperty, Mathf.Clamp01(value0to100 / 100f));
        }
    }
}
