/*
 * Runs a continuous day and moon cycle: each frame it advances the hour and a separate moon-phase
 * clock, turns the sun and moon lights, and feeds the skybox material, URP color adjustments, fog
 * and ambient settings. Update calls its steps in an order that later steps depend on. The dawn,
 * dusk and night hours set in the inspector shape every blend. RemapHour is a separate public
 * mapping that stretches dawn and dusk, used by LightningMaterial.
 */
using System;
using System.Xml.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

[ExecuteInEditMode]
public class DayNightCycle : MonoBehaviour {
	[Header("References")]
	[SerializeField] Volume                  volume;
	[SerializeField] Material                skybox;
	[SerializeField] Light                   sunLight;
	[SerializeField] Light                   moonLight;
	ColorAdjustments                         colorAdjustments;

	[Header("Hour")]
	[Range(0, 24)] public float currentHour = 12f;             // TIME OF DAY

	[Header("Cycle")]
	[SerializeField] Vector3   baseAngle;                      // TILT
	[SerializeField] float     durationMinutes = 24f;          // PLAY TIME
	[SerializeField] float     startHour = 8f;                 // START TIME
	[SerializeField] float     equatorTilt = 23.5f;            // DEGREES

	[ColorUsage(true, true)]
	[SerializeField] Color     SunTint;
	[Header("Sun")]
	[SerializeField] float     sunSize = 0.1f;
	[SerializeField] float     sunIntensity = 1f;

	[SerializeField] float moonCycleStartPhase;
	[Header("Moon Phase Cycle")]
	[SerializeField] float moonCycleDurationMinutes = 708f;
	[SerializeField] bool overrideMoonPhase;
	[Range(0.0f, 1.0f)] [SerializeField] float moonPhaseOverride = 0.0f;
	float currentMoonPhase;
	/// <summary>
	/// Seconds into the moon's cycle; Update adds real time to it each frame and divides by the
	/// cycle length to get the phase.
	/// </summary>
	public float moonCycleTime;

	[Header("Moon Orbit")]
	[SerializeField] float moonOrbitInclinationDeg = 5f;
	[SerializeField] float moonEclipseOffsetDeg;

	[ColorUsage(true, true)]
	[SerializeField] Color moonTint;
	[Header("Moon")]
	[SerializeField] float moonSizeMin = 0.05f;
	[SerializeField] float moonSizeMax = 0.1f;
	[SerializeField] float moonTexOffset;
	[SerializeField] float moonIntensityLow;
	[SerializeField] float moonIntensityFull = 5f; // Максимальная яркость при полнолунии
	[SerializeField] float moonFullBoostMultiplier = 0.5f; // Множитель усиления для пика фазы

	[Header("Day")]
	[SerializeField] float dayExposure;
	[SerializeField] float dayContrast;
	[SerializeField] float daySaturation = 25f;
	[ColorUsage(true, true)]
	[SerializeField] Color dayColor = Color.white;
	[SerializeField] Color daySkyColor = Color.white;

	[Header("Night")]
	[SerializeField] float nightExposure = -3f;
	[SerializeField] float nightContrast = 15f;
	[SerializeField] float nightSaturation;
	[ColorUsage(true, true)]
	[SerializeField] Color nightColor = new Color(0.5f, 0.5f, 0.5f);
	[SerializeField] Color nightSkyColor = new Color(0.5f, 0.5f, 0.5f);

	[Header("Eclipse")]
	[SerializeField] Color eclipseColor = new Color(1f, 0.3f, 0.05f);
	[SerializeField] float eclipseSaturation = -20f;
	[SerializeField] float eclipseAddExposure = 1f;
	[SerializeField] float eclipseAddContrast;
	[SerializeField] float eclipseAlignmentThreshold = 0.9995f;
	[SerializeField] float eclipseAlignmentSharpness = 0.005f;
	float                  eclipseBlend;

	[Header("Global Sky")]
	[SerializeField] float zenithBlend = 0.5f;      // смешивание над головой
	[SerializeField] float nadirBlend = 0.1f;       // смешивание в надире
	[SerializeField] float horizonBlend = 2f;       // смешивание на горизонте
	[SerializeField] Color groundColor;             // цвет для нижней полусферы
	[SerializeField] Gradient dayHorizonGradient;   // градиент у горизонта для света
	[SerializeField] Color dayHorizonColor;         // горизонт для градиента неба
	[SerializeField] Color nightHorizonColor;       // ночной цвет неба

	[Header("Stars")]
	[SerializeField]                float starHeight = 200f;
	[SerializeField]                float starPower = 40f;
	[SerializeField]                float starIntensity = 150f;

	[Header("Sun Orbit")]
	[SerializeField]                float sunRiseHour = 6.5f;  // час восхода по орбите
	[SerializeField]                float sunSetHour = 21.5f;  // час заката по орбите

	[SerializeField]                float dawnStart = 6f;          // рассвет начинается
	[SerializeField]                float dawnEnd = 10f;           // рассвет заканчивается
	[SerializeField]                float duskStart = 16f;         // закат начинается
	[SerializeField]                float duskEnd = 21.5f;           // закат заканчивается
	[SerializeField]                float nightFullHour = 22f;    // ночь наступает полностью

	[SerializeField]                float dawnStretch = 2f;       // растянуть рассвет
	[SerializeField]                float duskStretch = 2f;       // растянуть закат

	[Header("Fog")]
	[SerializeField]                Color fogDayColor = new Color(0.7f, 0.8f, 0.9f);
	[SerializeField]                Color fogNightColor = new Color(0.05f, 0.05f, 0.15f);
	[SerializeField]                float fogDayDensity = 0.005f;
	[SerializeField]                float fogNightDensity = 0.0005f;

	[Header("Ambient")]
	[SerializeField]                float ambientDayIntensity = 1.0f;
	[SerializeField]                float ambientNightIntensity;

	void Awake() {
		// Without both lights Awake returns before finding the Volume or seeding the clocks.
		if (!sunLight || !moonLight) {
			Debug.LogError("DayNightCycle requires Lights");
			return;
		}

		// Replaces the serialized Volume with one found in the scene; colorAdjustments stays null
		// when there is no Volume or no ColorAdjustments override, and SetColors then skips it.
		volume = FindAnyObjectByType<Volume>();
		if (volume != null) volume.profile.TryGet(out colorAdjustments);
		currentHour = startHour;

		// Seeds the moon clock with the start phase plus the real time the day would take to reach
		// startHour: with a 708-minute cycle (42480 s), phase 0, startHour 8 and a 24-minute day,
		// that is 8 / 24 × 1440 = 480 s, a phase of about 0.011.
		var cycleSec = moonCycleDurationMinutes * 60f;
		moonCycleTime = moonCycleStartPhase * cycleSec;
		moonCycleTime += startHour / 24f * durationMinutes * 60f;
		moonCycleTime %= cycleSec;
		currentMoonPhase = moonCycleStartPhase;
	}

	void Update() {
		if (!sunLight) {
			return;
		}

		// 1) Sky animation
		var hoursPerSecond = 24f / (durationMinutes * 60f);
		// With durationMinutes 24 the hour advances 1/60 hour per real second, so a day takes 24
		// minutes; the modulo wraps 24 back to 0.
		currentHour += hoursPerSecond * Time.deltaTime;
		currentHour %= 24f;
		// The moon clock is never wrapped; the modulo on the phase below keeps the phase in 0..1.
		moonCycleTime += Time.deltaTime;

		var MoonCycleSec = moonCycleDurationMinutes * 60f;
		// moonCycleTime already holds the start phase (Awake seeds it from moonCycleStartPhase).
		currentMoonPhase = (moonCycleTime / MoonCycleSec) % 1f;

		skybox.SetFloat("_Hour", currentHour);

		// 2) Select Light
		LightRotation();   // поворот солнца и луны
		// ComputeEclipse must follow LightRotation because it reads both lights' new directions;
		// LightIntensity and SetColors read eclipseBlend, and MoonUpdate reads the moon intensity
		// that LightIntensity has just set.
		ComputeEclipse();  // вычисляет степень солнечного затмения
		LightIntensity();  // интенс. в зависимости от высоты тел
		SunUpdate();
		MoonUpdate();

		// 4) Colors
		SetColors();
	}

	void ComputeEclipse() {
		float dot = Vector3.Dot(-sunLight.transform.forward, -moonLight.transform.forward);

		// The dot is the cosine between the two light directions. The blend is 0 below threshold
		// minus sharpness and 1 at the threshold: with 0.9995 and 0.005, a dot of 0.9945 gives 0,
		// 0.997 gives 0.5 and 0.9995 or more gives 1.
		eclipseBlend = Mathf.Clamp01((dot - (eclipseAlignmentThreshold - eclipseAlignmentSharpness)) / eclipseAlignmentSharpness);
	}

	void LightIntensity() {
		float sun  = 0.001f;
		float moon = 0.001f;

		// --- Показать/спрятать солнце ---
		bool shouldShow = (currentHour >= dawnStart + 0.7) && (currentHour < duskEnd - 1.3f);
		// The sun object is active from dawnStart + 0.7 to duskEnd − 1.3 (6.7 to 20.2 with the
		// defaults); SetActive runs only when the state changes.
		if (sunLight.gameObject.activeSelf != shouldShow) 
			sunLight.gameObject.SetActive(shouldShow);

		// --- 1) Солнечная интенсивность (Dawn/Day/Dusk) ---
		if (currentHour >= dawnStart && currentHour < dawnEnd) {
			float t  = Mathf.InverseLerp(dawnStart, dawnEnd, currentHour);
			// Example: dawn from 6 to 10 with sunIntensity 1; hour 8 gives t 0.5 and an intensity
			// of about 0.5.
			sun = Mathf.Lerp(0.001f, sunIntensity, t);
		}
		else if (currentHour >= dawnEnd && currentHour < duskStart) {
			sun = sunIntensity;
		}
		else if (currentHour >= duskStart && currentHour < duskEnd) {
			float t = Mathf.InverseLerp(duskStart, duskEnd, currentHour);
			sun = Mathf.Lerp(sunIntensity, 0.001f, t);
		}
		else {
			sun = 0.001f;
		}

		// A full eclipse pulls the sun down to the 0.001 floor at any hour.
		sunLight.intensity = Mathf.Lerp(sun, 0.001f, eclipseBlend);

		// --- 2) Лунная интенсивность (нарастание до nightFullHour) --
		if (currentHour >= duskStart && currentHour < nightFullHour) {
			float t0 = Mathf.InverseLerp(duskStart, nightFullHour, currentHour);
			// Squaring makes the rise slow at first: from 16 to 22, hour 19 gives t0 0.25 and,
			// with moonIntensityFull 5, about 1.25.
			t0 *= t0;  // ease-in фаза
			moon = Mathf.Lerp(0.001f, moonIntensityFull, t0);
		}
		else if (currentHour >= nightFullHour || currentHour < dawnStart) {
			moon = moonIntensityFull;
		}
		else if (currentHour >= dawnStart && currentHour < dawnEnd) {
			float t2 = Mathf.InverseLerp(dawnStart, dawnEnd, currentHour);
			// The ease-out makes the fall fast at first: a linear t2 of 0.5 becomes 0.75.
			t2 = 1f - (1f - t2) * (1f - t2);  // ease-out
			moon = Mathf.Lerp(moonIntensityFull, 0.001f, t2);
		}
		else {
			moon = 0.001f;
		}

		// --- 3) Фазовый множитель луны ---
		var phase = overrideMoonPhase ? moonPhaseOverride : currentMoonPhase;

		// треугольник: 0 → 0 (новолуние), 0.5 → 1 (полнолуние), 1 → 0 снова
		float triangle = 1f - Mathf.Abs(phase * 2f - 1f);

		// множитель, который линейно интерполирует между 0 и 1
		float intensityMultiplier = Mathf.Lerp(0f, 1f, triangle);

		// усиление вблизи phase=0.5
		// t ∈ [0..1], где 1 — ровно 0.5, 0 — при удалении от 0.5 на 0.3 и более
		var dist = Mathf.Abs(phase - 0.5f);
		var t3 = 1f - Mathf.InverseLerp(0f, 0.3f, dist);
		// Example: at phase 0.5 the multiplier is 1 + moonFullBoostMultiplier (1.5 by default); at
		// 0.35 it is 0.7 from the triangle plus a smoothed 0.5 × 0.5, giving 0.95; more than 0.3
		// from full, only the triangle remains.
		t3 = Mathf.SmoothStep(0f, 1f, t3);
		// добавляем бонус
		intensityMultiplier += t3 * moonFullBoostMultiplier;

		// --- 4) Высота луны ---
		float altitude = Mathf.Clamp01(-moonLight.transform.forward.y);
				
		// --- 5) Управление Moon.Light видимостью ---
		// значения 0..1: 1 = абсолютно видно, 0 = полностью невидимо
		float hiddenOnDawn = 1f - Mathf.SmoothStep(0f, 1f,
		                                           Mathf.InverseLerp(dawnStart, dawnStart + 0.7f, currentHour)
		                                          );

		// Rises from 0 at duskEnd − 1.3 to 1 at duskEnd, matching the dawn fade, so the moon light
		// is hidden for exactly the hours the sun object is shown; the product below is floored at
		// 0.0001.
		float hiddenOnDusk = Mathf.SmoothStep(0f, 1f,
		                                      Mathf.InverseLerp(duskEnd - 1.3f, duskEnd, currentHour)
		                                     );

		// берём максимум — луна видна, если утро ещё не наступило ЛИБО вечер уже наступил
		float moonVisibility = Mathf.Max(hiddenOnDawn, hiddenOnDusk);

		// --- 6) Итоговая интенсивность луны с учётом этого ---
		moonLight.intensity = Mathf.Max(
		                                moon
		                                * intensityMultiplier
		                                * altitude
		                                * moonVisibility,
		                                0.0001f
		                               );
	}

	void LightRotation() {
		// Outside the daylight window the sun is parked at X −90, pointing straight up before the
		// tilt, instead of following its arc.
		if (currentHour < sunRiseHour || currentHour > sunSetHour) {
			// под горизонтом — статичный угол (ночь)
			var tilt = Quaternion.Euler(0, 0, equatorTilt);
			var fixedBase = Quaternion.Euler(-90f, baseAngle.y, baseAngle.z);
			sunLight.transform.rotation = tilt * fixedBase;
		}
		else {
			// над горизонтом — полный полукруг и наклон вместе
			var tLinear = Mathf.InverseLerp(sunRiseHour, sunSetHour, currentHour);
			const float startAngle   = -90f;   // на восходе
			const float endAngle     = 270f;   // на закате
			// The arc covers a full 360° turn over the daylight window: with 6.5 to 21.5, hour 14
			// gives t 0.5 and X 90, pointing the light straight down before the tilt.
			var sunXAngle            = Mathf.Lerp(startAngle, endAngle, tLinear);
			var tilt                 = Quaternion.Euler(0, 0, equatorTilt);
			var orbit                = Quaternion.Euler(sunXAngle, baseAngle.y, baseAngle.z);

			// tilt * orbit applies the orbit first, then tilts the whole path by equatorTilt about
			// Z.
			sunLight.transform.rotation = tilt * orbit;
		}

		ApplyMoonRotation(overrideMoonPhase? moonPhaseOverride : currentMoonPhase);
	}

	void ApplyMoonRotation(float _phase) {
		// Hour 0 gives −90 and hour 12 gives 90; the phase adds a share of a full turn, so at hour
		// 0 and phase 0.5 X is 90 and the moon points straight down before the tilt.
		var hourAngle = (currentHour / 24f * 360f) - 90f; // -90° сдвиг по часовой роте
		var phaseAngle = _phase * 360f;
		var moonXAngle = hourAngle + phaseAngle;

		// Синусоидальный наклон: максимум в точке фазы 0.25, ноль в 0.0 и 0.5
		var moonZAngle = Mathf.Sin(phaseAngle * Mathf.Deg2Rad) * moonOrbitInclinationDeg;

		var tilt = Quaternion.Euler(0, 0, equatorTilt);
		// moonEclipseOffsetDeg turns the moon's orbit about Y away from the sun's baseAngle.y,
		// which changes how closely the two can line up in ComputeEclipse.
		var orbit = Quaternion.Euler(moonXAngle, baseAngle.y + moonEclipseOffsetDeg, moonZAngle);

		moonLight.transform.rotation = tilt * orbit;
	}

	void SunUpdate() {
		// Values are pushed to the skybox every frame, so inspector edits show at once.
		skybox.SetFloat("_SunSize", sunSize);
		skybox.SetColor("_SunTint", SunTint);
	}

	void MoonUpdate() {
		var phase      = overrideMoonPhase ? moonPhaseOverride : currentMoonPhase;
		// t is 0 at full moon (phase 0.5) and 1 at new moon, so the drawn moon uses moonSizeMin
		// when full and moonSizeMax when new.
		var t          = Mathf.Abs(phase * 2f - 1f);
		var moonRadius = Mathf.Lerp(moonSizeMin, moonSizeMax, t);
		skybox.SetFloat("_MoonSize", moonRadius);

		var shaderPhase = (phase + 0.5f) % 1f; // сдвигаем так, что full at phase=0.5
		// The tint scales with the moon light's intensity plus one, which is why LightIntensity
		// must run first; shaderPhase maps phase 0.5 to 0 and phase 0 to 0.5.
		skybox.SetColor("_MoonTint", moonTint * (moonLight.intensity + 1f));
		skybox.SetFloat("_MoonTexOffset", moonTexOffset);
		skybox.SetFloat("_MoonPhase", shaderPhase);

		var moonPos = moonLight.transform.forward;
		var sunPos  = sunLight.transform.forward;

		skybox.SetVector("_MoonDirection", new Vector4(moonPos.x, moonPos.y, moonPos.z, 0));
		skybox.SetVector("_SunDirection",  new Vector4(sunPos.x,  sunPos.y,  sunPos.z,  0));
	}

	float Remap(float value, float inMin, float inMax, float outMin, float outMax) {
		// InverseLerp clamps, so inputs outside inMin..inMax land on outMin or outMax.
		return Mathf.Lerp(outMin, outMax, Mathf.InverseLerp(inMin, inMax, value));
	}

	void SetColors() {
		// A) Day/Night Blend
		var blend = GetDayNightBlend(); // возвращает 0..1 (0=Ночь,1=День)

		// Переменные для градиентов
		var normalized    = Remap(currentHour, 8f, 20f, 0f, 1f);
		// The gradient is sampled only over hours 8 to 20: hour 14 reads its middle, and earlier
		// or later hours read its ends. The sampled color also becomes the sun's light color.
		dayHorizonColor   = dayHorizonGradient.Evaluate(normalized);
		sunLight.color    = dayHorizonColor;

		// 1) Интерполируем обычные (не затменные) значения
		var normExposure = Mathf.Lerp(nightExposure,   dayExposure,   blend);
		var normContrast = Mathf.Lerp(nightContrast,   dayContrast,   blend);
		var normSat      = Mathf.Lerp(nightSaturation, daySaturation, blend);
		var normColor    = Color.Lerp(nightColor,      dayColor,      blend);

		// 2) Затменные значения
		var eclExposure = nightExposure + eclipseAddExposure;
		var eclContrast = nightContrast + eclipseAddContrast;
		var eclSat      = eclipseSaturation;
		var eclColor    = eclipseColor;

		// 3) Итоговый смешивающий параметр — eclipseBlend (0..1)
		var finalExposure = Mathf.Lerp(normExposure, eclExposure, eclipseBlend);
		var finalContrast = Mathf.Lerp(normContrast, eclContrast, eclipseBlend);
		var finalSat      = Mathf.Lerp(normSat,      eclSat,      eclipseBlend);
		var finalColor    = Color.Lerp(normColor,    eclColor,    eclipseBlend);

		if (colorAdjustments != null) {
			colorAdjustments.postExposure.value = finalExposure;
			colorAdjustments.contrast.value = finalContrast;
			colorAdjustments.saturation.value = finalSat;
			colorAdjustments.colorFilter.value = finalColor;
		}

		// FOG
		RenderSettings.fogColor = Color.Lerp(
		                                    Color.Lerp(fogNightColor, fogDayColor, blend),
		                                    eclipseColor,
		                                    eclipseBlend
		                                   );

		// Density and ambient intensity follow only the day/night blend; the eclipse affects only
		// the fog color.
		RenderSettings.fogDensity = Mathf.Lerp(fogNightDensity, fogDayDensity, blend);
		RenderSettings.ambientIntensity = Mathf.Lerp(ambientNightIntensity, ambientDayIntensity, blend);

		// 4) Глобальное небо, цвет Земли
		skybox.SetFloat("_RemapHour", 1f - blend);
		skybox.SetColor("_DaySkyColor",   daySkyColor);
		skybox.SetColor("_NightSkyColor", nightSkyColor);
		skybox.SetFloat("_ZenithBlend",   zenithBlend);
		skybox.SetFloat("_NadirBlend",    nadirBlend);
		skybox.SetFloat("_HorizonBlend",  horizonBlend);
		skybox.SetColor("_GroundColor",   Color.Lerp(Color.black, groundColor, blend));
		skybox.SetColor("_DayHorizonColor",   dayHorizonColor);
		skybox.SetColor("_NightHorizonColor", nightHorizonColor);

		// 5) Звезды
		skybox.SetFloat("_StarHeight",    starHeight);
		skybox.SetFloat("_StarPower",     starPower);
		skybox.SetFloat("_StarIntensity", starIntensity);
	}


	// Возвращает 0..1: 0 = полностью ночь, 1 = полностью день,
	// переходы — dawnStart→dawnEnd (0→1), duskStart→duskEnd (1→0)
	float GetDayNightBlend() {
		// The night test runs first, so it wins for any hour it covers, even if nightFullHour
		// falls before duskEnd.
		if (currentHour >= nightFullHour || currentHour < dawnStart) {
			// чистая ночь
			return 0f;
		}
		if (currentHour >= dawnStart && currentHour < dawnEnd) {
			// от 0 до 1
			return Mathf.InverseLerp(dawnStart, dawnEnd, currentHour);
		}
		if (currentHour >= dawnEnd && currentHour < duskStart) {
			// полностью день
			return 1f;
		}
		if (currentHour >= duskStart && currentHour < duskEnd) {
			// от 1 до 0
			return 1f - Mathf.InverseLerp(duskStart, duskEnd, currentHour);
		}

		// From duskEnd to nightFullHour (when duskEnd comes first) the blend stays at the 0 the dusk
		// range ended at.
		return 0f;
	}

	// Стретчим ночь/день
	public float RemapHour(float _hour) {
		// Builds a five-segment piecewise-linear map (night, dawn, day, dusk, late night),
		// multiplies the dawn and dusk lengths by their stretch and rescales the total back to 24
		// hours. With the defaults the lengths are 6, 8, 6, 11 and 2.5, for a total of 33.5.
		var dawnDist = (dawnEnd - dawnStart) * dawnStretch; // растянуть рассвет в N раз
		var duskDist = (duskEnd - duskStart) * duskStretch; // растянуть закат в N раз
		var hours = new[] { 0,   dawnStart,        dawnEnd, duskStart,        duskEnd };
		var originalBreakpoints = new[]    { dawnStart, dawnEnd, duskStart, duskEnd, 24f };
		var adjustedDurations   = new[]    { dawnStart, dawnDist, duskStart - dawnEnd, duskDist, 24 - duskEnd };
		float t       = 0;
		var cumAdjusted = new float[5];
		// cumAdjusted holds where each segment starts on the stretched scale: 0, 6, 14, 20 and 31
		// with the defaults.
		for (var i = 0; i < 5; i++) {
			cumAdjusted[i] =  t;
			t              += adjustedDurations[i];
		}
		var totalAdjusted = t;
		for (var i = 0; i < 5; i++) {
			// Ranges include both ends and the first match wins; a shared boundary gives the same
			// result from either side. Hour 8 falls in dawn: frac 0.5, 6 + 0.5 × 8 = 10, and 10 /
			// 33.5 × 24 ≈ 7.16.
			if (_hour >= hours[i] && _hour <= originalBreakpoints[i]) {
				var orig       = originalBreakpoints[i] - hours[i];
				// A zero-length segment, such as dawnStart equal to dawnEnd, uses frac 0 instead
				// of dividing by zero.
				var frac       = orig > 0 ? (_hour - hours[i]) / orig : 0f;
				var cumStretch = cumAdjusted[i] + frac * adjustedDurations[i];

				return (cumStretch / totalAdjusted) * 24f;
			}
		}

		// Hours outside 0..24 match no segment and come back unchanged.
		return _hour;
	}
}
