/*
 * Keeps a static reference to the first instance to wake and, through it, hands the assigned
 * WavesGenerator to other code; OnDestroy clears the reference only when the destroyed object is
 * that instance.
 */
using UnityEngine;

public class WaterSplitScreenBridge : MonoBehaviour
{
    [SerializeField, Tooltip("Reference to the WavesGenerator in your scene")]
    private WavesGenerator wavesGenerator;

    public static WaterSplitScreenBridge Instance { get; private set; }

    public WavesGenerator WavesGenerator => wavesGenerator;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // Later instances just log this warning; they stay alive but cannot be reached through
            // Instance.
            Debug.LogWarning("Multiple WaterSplitScreenBridge instances found. Only one should exist.");
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    void OnValidate()
    {
        if (wavesGenerator == null)
        {
            // In the editor, an unset reference is filled with the first WavesGenerator found.
            wavesGenerator = FindFirstObjectByType<WavesGenerator>();
            if (wavesGenerator != null)
            {
                Debug.Log("WavesGenerator automatically found and assigned!");
            }
        }
    }
}
