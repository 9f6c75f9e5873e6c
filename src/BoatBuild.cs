using System.Collections;
using UnityEngine;

public class BoatBuild : MonoBehaviour
{
    [SerializeField]
    private int m_baseHp;
    public int m_currentHp;

    public BuildData buildData;

    public bool isDestroyed = false;

    void Start()
    {
        // Hit points start full each time the component starts.
        m_currentHp = m_baseHp;
        StartCoroutine(SetVisible());
    }

    public void UpdateHierarchy(Transform boatTransform, bool keepWorldPosition)
    {
        // An already parented build keeps its parent.
        if (transform.parent != null)
            return;

        if (boatTransform == null)
        {
            Debug.LogWarningFormat("Failed to find parent Build {0} to Boat, there should always be a boat present.", transform.name);
            return;
        }

        transform.SetParent(boatTransform, keepWorldPosition);
    }

    IEnumerator SetVisible(float duration = 1.0f)
    {
        Renderer[] renderers = GetComponentsInChildren<Renderer>();

        float elapsed = 0f;

        // Update the value over the desired duration
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;

            // Calculate the interpolation factor (0 to 1)
            float lerpValue = Mathf.Lerp(1.0f, 0.0f, elapsed / duration);

            foreach (var renderer in renderers)
            {
                // Renderer.materials gives per-renderer material instances, so other objects
                // sharing the material are not affected.
                foreach (var material in renderer.materials)
                {
                    material.SetFloat("_Dissolve", lerpValue);
                }
            }

            // Wait until the next frame
            yield return null;
        }

        // Ensure the final value is set to 0 (optional if you want to avoid floating-point precision issues)
        foreach (var renderer in renderers)
        {
            foreach (var material in renderer.materials)
            {
                material.SetFloat("_Dissolve", 0.0f);
            }
        }
    }

    public IEnumerator SetInvisible(float duration = 1.0f)
    {
        // Set before the fade starts so other code can see the build is leaving during its fade.
        isDestroyed = true;

        Renderer[] renderers = GetComponentsInChildren<Renderer>();

        float elapsed = 0f;

        // Update the value over the desired duration
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;

            // Calculate the interpolation factor (0 to 1)
            float lerpValue = Mathf.Lerp(0.0f, 1.0f, elapsed / duration);

            foreach (var renderer in renderers)
            {
                foreach (var material in renderer.materials)
                {
                    material.SetFloat("_Dissolve", lerpValue);
                }
            }

            // Wait until the next frame
            yield return null;
        }

        // Destroy the GameObject after lerping is done
        Destroy(gameObject);
    }
}
