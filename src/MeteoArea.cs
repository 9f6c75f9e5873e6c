/*
 * Ramps the wind speed of the shared WavesGenerator's local wave settings over five seconds
 * whenever an object tagged Player enters this trigger (toward 5) or leaves it (toward 0.1).
 */
using UnityEngine;

public class MeteoArea : MonoBehaviour
{
    [SerializeField] private WavesGenerator wavesGenerator;
    private float targetWindSpeed;

    private bool waveChange;
    float startWindSpeed = 0.1f;
    float timer = 0;

    
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (waveChange)
        {
            timer += Time.deltaTime;
            float t = timer / 5f;
            // Mathf.Lerp clamps t to 0..1; e.g. start 0.1, target 5 and timer 2.5 give t 0.5 and
            // wind speed 2.55.
            wavesGenerator.wavesSettings.local.windSpeed = Mathf.Lerp(startWindSpeed, targetWindSpeed, t);
            Debug.Log($"Timer: {timer}, Progress: {t}");

            
            if (timer >= 5)
            {
                wavesGenerator.wavesSettings.local.windSpeed = targetWindSpeed;
                waveChange = false;
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Player"))
        {
            Debug.Log("Enter");
            targetWindSpeed = 5;

            waveChange = true;

            // The ramp starts from the current wind speed, so entering or leaving during a ramp
            // continues from wherever it reached.
            startWindSpeed = wavesGenerator.wavesSettings.local.windSpeed;
            timer = 0;
        }

    }

    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.CompareTag("Player"))
        {
            Debug.Log("Exit");
            targetWindSpeed = 0.1f;

            waveChange = true;
            startWindSpeed = wavesGenerator.wavesSettings.local.windSpeed;
            timer = 0;
        }
        
    }
}
