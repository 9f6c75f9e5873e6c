/*
 * Keeps one persistent sound player that other systems reach through Instance to play named cues;
 * each cue pairs an inspector-assigned clip with its own volume and goes through the one
 * AudioSource on this object.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance { get; private set; }

    [Header("Clips Audio")]
    [SerializeField] private AudioClip successClip;
    [SerializeField] private AudioClip greatClip;
    [SerializeField] private AudioClip failClip;
    [SerializeField] private AudioClip appearClip;
    [SerializeField] private AudioClip completionClip;

    [Header("Volumes")]
    [SerializeField, Range(0f, 1f)] private float successVolume = 0.8f;
    [SerializeField, Range(0f, 1f)] private float greatVolume = 1f;
    [SerializeField, Range(0f, 1f)] private float failVolume = 0.9f;
    [SerializeField, Range(0f, 1f)] private float appearVolume = 0.5f;
    [SerializeField, Range(0f, 1f)] private float completionVolume = 1f;

    private AudioSource _audioSource;

    private void Awake()
    {
        // A second copy destroys its whole GameObject and returns before touching Instance, so the
        // first manager stays in place across scene loads.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        _audioSource = GetComponent<AudioSource>();
    }

    public void PlaySuccess() => Play(successClip, successVolume);
    public void PlayGreat() => Play(greatClip, greatVolume);
    public void PlayFail() => Play(failClip, failVolume);
    public void PlayAppear() => Play(appearClip, appearVolume);
    public void PlayCompletion() => Play(completionClip, completionVolume);

    /// <summary>
    /// A missing clip is a silent no-op; PlayOneShot lets cues overlap on the same source instead
    /// of cutting each other off.
    /// </summary>
    private void Play(AudioClip clip, float volume)
    {
        if (clip == null) return;
        _audioSource.PlayOneShot(clip, volume);
    }
}
