/*
 * Plays randomly chosen ambient sound events one after another while the player is outside trigger
 * zones, with fades and silent gaps between them. Zone triggers call OnAmbienceEnter, which fades
 * out and releases the current event, and OnAmbienceExit, which starts a new one if nothing is
 * playing. WatchForEndRoutine then follows each event, fades it out near its end, waits a random
 * silence and chains the next one. Every routine acts on the single shared activeInstance handle.
 */
using System.Collections;
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

public class AmbienceManager : MonoBehaviour {
	/// <summary>
	/// Set by the first Awake; any later copy destroys its own GameObject, so Instance keeps the
	/// first.
	/// </summary>
	public static AmbienceManager Instance { get; private set; }

	public List<EventReference> oceanSoundEvents;

	[Header("Settings")]
	public float                fadeDuration = 5.0f;
	public float                silenceMin   = 2.0f;
	public float                silenceMax   = 8.0f;

	private EventInstance       activeInstance;
	private EventReference      activeEventRef;
	private Coroutine           activeFadeCoroutine;
	private bool                isPlayerInside = false;
	public void Awake()
	{
// Singleton check
		if (Instance == null) {
			Instance = this;
		}
		else {
			Destroy(gameObject);
		}
	}

	void OnDestroy() {
		if (activeInstance.isValid()) {
			// Force stop immediately and release
			activeInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
			activeInstance.release();
			activeInstance.clearHandle();
		}
	}

	// Вызывается триггером при входе
	public void OnAmbienceEnter(Collider collider) {
		isPlayerInside = true;
		activeInstance.getPlaybackState(out PLAYBACK_STATE state);
		// An event that is already stopping or stopped is left alone; otherwise the fade ends by
		// stopping and releasing it at zero volume.
		if (state != PLAYBACK_STATE.STOPPING && state != PLAYBACK_STATE.STOPPED) {
			StartGlobalFade(0f, true);
		}
	}

	// Вызывается триггером при выходе -> запускает следующий звук
	public void OnAmbienceExit(Collider collider) {
		isPlayerInside = false;
		activeInstance.getPlaybackState(out PLAYBACK_STATE state);
		// A live event keeps playing, so a new one is created only when there is none or it has
		// fully stopped.
		if (activeInstance.isValid() && state != PLAYBACK_STATE.STOPPED)
			return;

		activeEventRef = GetNextEvent(activeEventRef);
		activeInstance = RuntimeManager.CreateInstance(activeEventRef);
		// Starts silent so the fade below can raise it from 0 to 1.
		activeInstance.setVolume(0f);
		activeInstance.start();

		StartCoroutine(WatchForEndRoutine());

		StartGlobalFade(1f, false);
	}

	private void StartGlobalFade(float targetVol, bool stopAtZero) {
		// Stopping the previous fade first keeps two routines from setting the volume at once.
		if (activeFadeCoroutine != null) StopCoroutine(activeFadeCoroutine);
		activeFadeCoroutine = StartCoroutine(FadeRoutine(targetVol, stopAtZero));
	}

	IEnumerator FadeRoutine(float targetVol, bool stopAtZero) {
		if (!activeInstance.isValid())
			yield break;

		activeInstance.getVolume(out var startVol, out _);
		var elapsed  = 0f;
		// A zero or negative fadeDuration falls back to a 0.1 s fade instead of dividing by zero.
		var duration = fadeDuration > 0 ? fadeDuration : 0.1f;

		while (elapsed < duration) {
			if (!activeInstance.isValid())
				yield break;
			elapsed += Time.deltaTime;
			var curVol = Mathf.Lerp(startVol, targetVol, elapsed / duration);
			activeInstance.setVolume(curVol);
			yield return null;
		}

		if (activeInstance.isValid()) {
			activeInstance.setVolume(targetVol);
			if (targetVol <= 0f && stopAtZero) {
				activeInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
				activeInstance.release();
				activeInstance.clearHandle();
			}
		}
	}
	// Вызывается триггером при выходе -> запускает следующий звук 
	IEnumerator WatchForEndRoutine() {
		if (!activeInstance.isValid())
			yield break;

		PLAYBACK_STATE state;
		do {
			activeInstance.getPlaybackState(out state);
			yield return null;
		} while (state == PLAYBACK_STATE.STARTING);

		// Length is read once STARTING is over; the loop below exits when the time left is within
		// fadeDuration, so a 30 s event with a 5 s fade begins fading at 25 s.
		activeInstance.getDescription(out EventDescription desc);
		desc.getLength(out int lengthMs);
		var length = lengthMs / 1000f;

		while (true) {
			if (!activeInstance.isValid())
				yield break;
			
			activeInstance.getPlaybackState(out state);
			
			if (state == PLAYBACK_STATE.STOPPED)
				yield break;
			
			activeInstance.getTimelinePosition(out int posMs);
			float pos = posMs / 1000f;
			
			if (length - pos <= fadeDuration) {
				break;                    
			}
			yield return null;
		}

		yield return FadeRoutine(0f, true);

		// With 2 and 8 the gap is 2 to 8 s, and one time in five it is doubled to 4 to 16 s.
		var wait = Random.Range(silenceMin, silenceMax);
		if (Random.value < 0.2f)
			wait *= 2f;
		yield return new WaitForSeconds(wait);
		
// 4) Если игрок вернулся — выходим
		if (isPlayerInside)
			yield break;
		
		activeEventRef = GetNextEvent(activeEventRef);
		activeInstance = RuntimeManager.CreateInstance(activeEventRef);
		activeInstance.setVolume(0f);
		activeInstance.start();
		yield return FadeRoutine(1f, false);
		StartCoroutine(WatchForEndRoutine());
	}

	private EventReference GetNextEvent(EventReference current) {
		if (oceanSoundEvents.Count == 1)
			return oceanSoundEvents[0];

		EventReference next;
		int safety = 10;
		do {
			// Up to ten draws try to avoid repeating the current event's Guid; after that a repeat
			// is returned. An empty list throws when indexed.
			next = oceanSoundEvents[Random.Range(0, oceanSoundEvents.Count)];
			safety--;
		} while (next.Guid == current.Guid && safety > 0);
		return next;
	}
}
