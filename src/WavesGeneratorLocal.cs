using UnityEngine;

/// <summary>
/// The ocean computed on this machine alone, for the local physics copies that run with no network
/// check (BuoyancyFourPointLocal, LocalPlanarReflection): the same waves as the scene's WavesGenerator,
/// whose wind settings it shares.
/// </summary>
public class WavesGeneratorLocal : WavesGenerator
{
    void Start()
    {
        foreach (WavesGenerator generator in FindObjectsByType<WavesGenerator>(FindObjectsSortMode.None))
        {
            if (!(generator is WavesGeneratorLocal))
            {
                wavesSettings = generator.wavesSettings;
                break;
            }
        }
    }
}
