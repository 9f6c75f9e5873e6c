using UnityEngine;

public class WeatherManager : MonoBehaviour
{
    public WindJFAProcessor wind;

    void Start()
    {
        // An oval a quarter as wide as it is tall; neither scale may be zero, which the shader
        // divides by.
        wind.AddInfluencer(
            pos: new Vector2(0f, 0f),
            radius: 2000f,
            strength: 25f,
            angle: 0f,
            type: WindJFAProcessor.WindType.Cyclone,
            rotationBias: 0.75f,
            scale: new Vector2(0.25f, 1f)   // oval test
        );
    }
}
