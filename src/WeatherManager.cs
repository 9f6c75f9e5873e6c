using UnityEngine;

public class WeatherManager : MonoBehaviour
{
    public WindJFAProcessor wind;

    void Start()
    {
        // A scale of (0.25, 0) is kept as given, since only an exact (0, 0) is replaced by (1, 1),
        // so the vertical scale reaches the shader as zero.
        wind.AddInfluencer(
            pos: new Vector2(0f, 0f),
            radius: 2000f,
            strength: 25f,
            angle: 0f,
            type: WindJFAProcessor.WindType.Cyclone,
            rotationBias: 0.75f,
            scale: new Vector2(0.25f, 0f)   // oval test
        );
    }
}
