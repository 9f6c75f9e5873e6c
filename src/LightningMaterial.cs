/*
 * Scales a material's _Intensity and a point light's intensity between day and night values. It
 * takes the hour from the first DayNightCycle found and passes it through that cycle's RemapHour
 * stretch. The blend is 0 at remapped noon and 1 at remapped midnight, eased by SmoothStep.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LightningMaterial : MonoBehaviour {
	private DayNightCycle dayNightCycle;


	[Header("Material")]
	[SerializeField] private Material    material;
	[SerializeField] private float       dayIntensity = 5;
	[SerializeField] private float       nightIntensity = 10;

	[Header("Light")]
	[SerializeField] private Light       lightPoint;
	[SerializeField] private float       dayLightIntensity = 200;
	[SerializeField] private float       nightLightIntensity = 1000;

	private void Start() {
		dayNightCycle = FindFirstObjectByType<DayNightCycle>();
	}

	private void Update() {
		// Warns on every frame while no cycle was found at Start.
		if (dayNightCycle == null) { Debug.LogWarning("No DayNightCycle in scene"); return; }

		// Ремаппим в 0…24
		var hr         = dayNightCycle.RemapHour(dayNightCycle.currentHour);
		// Example with the default cycle: hour 8 remaps to about 7.16, normalized 0.298, t 0.403
		// and blend about 0.36, giving a material intensity near 6.8 and a light intensity near
		// 485.
		var normalized = hr / 24f;

		// Отклонение от полудня [0…1]
		var t = Mathf.Abs(normalized - 0.5f) * 2f;

		// Smoothstep-фронт между полудней и полночью
		var blend = Mathf.SmoothStep(0f, 1f, t);

		// Интенсивность материала и света
		if (material != null) {
			var matIntensity = Mathf.Lerp(dayIntensity, nightIntensity, blend);
			material.SetFloat("_Intensity", matIntensity);
		}

		if (lightPoint != null) {
			var lightInt = Mathf.Lerp(dayLightIntensity, nightLightIntensity, blend);
			lightPoint.intensity = lightInt;
		}
	}
}
