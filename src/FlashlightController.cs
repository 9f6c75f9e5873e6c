/*
 * Turns a spotlight on at night. Every checkInterval seconds it reads the hour from a
 * DayNightCycle, and every frame it eases the light's intensity toward the chosen target.
 */
using UnityEngine;

public class FlashlightController : MonoBehaviour
{
    [Header("Flashlight")]
    public Light flashlight;
    public float lightThreshold = 0.3f;
    public float checkInterval = 0.2f;

    [Header("Flashlight Settings")]
    public float flashlightIntensity = 2f;
    public float flashlightRange = 15f;
    public float flashlightAngle = 45f;

    [Header("Smooth Transition")]
    public float transitionSpeed = 3f;

    private float targetIntensity = 0f;
    private float timer = 0f;
    private DayNightCycle timeCycle;

    void Start()
    {
        if (flashlight == null)
        {
            Debug.LogError("FlashlightController: assigne le Spot Light dans l'inspecteur !");
            return;
        }

        // The assignment inside the condition both caches the cycle and tests it with Unity's
        // object truth check. A missing cycle only logs a warning.
        if (!(timeCycle = GameObject.FindFirstObjectByType<DayNightCycle>()))
        {
            Debug.LogWarning("Failed to find DayNightCycle");
        }
    
        // Force Spot Light
        flashlight.type = LightType.Spot;
        // Starting at 0 makes a night start fade in rather than snap on.
        flashlight.intensity = 0f;
        flashlight.range = flashlightRange;
        flashlight.spotAngle = flashlightAngle;
    }

    void Update()
    {
        timer += Time.deltaTime;
        // Resetting to 0 instead of subtracting drops leftover time, so checks come at least
        // checkInterval apart.
        if (timer >= checkInterval)
        {
            timer = 0f;
            CheckDayTime();
        }

        // Each frame closes a fraction deltaTime x transitionSpeed of the gap. At 60 fps with
        // speed 3, that is 5% per frame.
        flashlight.intensity = Mathf.Lerp(flashlight.intensity, targetIntensity, Time.deltaTime * transitionSpeed);
    }

    void CheckDayTime()
    {
        // Without a day-night cycle (Start warned of it) the light keeps its state.
        if (timeCycle == null) return;
        // Both ranges are exclusive: 19.5 and 3 count as dark, while exactly 18, 0 and 7 do not.
        bool isDark = timeCycle.currentHour > 18f && timeCycle.currentHour < 24f || timeCycle.currentHour > 00f && timeCycle.currentHour < 07f;

        if (isDark)
        {
            targetIntensity = flashlightIntensity;
        }
        else
        {
            targetIntensity = 0f;
        }
    }
}
