/*
 * Runs a jump flooding pipeline on the GPU. An init kernel seeds a float texture from the source.
 * Repeated JFA passes then halve their step each time, ping-ponging between two render textures. A
 * final kernel fills the distance result. The caller receives the output texture and must release
 * it.
 */
using UnityEngine;

public static class JFAProcessor
{
    public static RenderTexture Run(ComputeShader shader, Texture source)
    {
        int w = source.width;
        int h = source.height;

        // Récupère les kernels une seule fois
        int initKernel = shader.FindKernel("InitJFA");
        int jfaKernel = shader.FindKernel("JFA");
        int finalKernel = shader.FindKernel("FillDistanceTransform");

        RenderTexture pingRT = CreateRT(w, h);
        RenderTexture pongRT = CreateRT(w, h);

        // Each dispatch covers the image in 8×8 blocks, rounded up; a width of 300 gives 38
        // groups.
        int threadGroupsX = Mathf.CeilToInt(w / 8f);
        int threadGroupsY = Mathf.CeilToInt(h / 8f);

        // Uniforms communs — mis en dehors des boucles
        shader.SetInt("Width", w);
        shader.SetInt("Height", h);

        // Init
        shader.SetTexture(initKernel, "Input", source);
        shader.SetTexture(initKernel, "Source", pingRT);
        shader.Dispatch(initKernel, threadGroupsX, threadGroupsY, 1);

        // JFA passes
        int passes = (int)Mathf.Log(Mathf.Max(w, h), 2);

        for (int i = 0; i < passes; i++)
        {
            int stride = (int)Mathf.Pow(2, passes - i - 1);
            shader.SetInt("Step", stride);

            shader.SetTexture(jfaKernel, "Source", pingRT);
            shader.SetTexture(jfaKernel, "Result", pongRT);
            shader.Dispatch(jfaKernel, threadGroupsX, threadGroupsY, 1);

            (pingRT, pongRT) = (pongRT, pingRT); // swap propre
        }

        // Final
        shader.SetTexture(finalKernel, "Source", pingRT);
        shader.SetTexture(finalKernel, "Result", pongRT);
        shader.Dispatch(finalKernel, threadGroupsX, threadGroupsY, 1);

        // Only the scratch texture is freed here; the returned pongRT belongs to the caller.
        pingRT.Release();
        Object.Destroy(pingRT);
        return pongRT; // ← résultat propre, pas de lecture inutile
    }

    private static RenderTexture CreateRT(int w, int h)
    {
        // Compute kernels can write to these textures only because enableRandomWrite is set, and
        // the float format keeps unclamped values.
        var rt = new RenderTexture(w, h, 0, RenderTextureFormat.ARGBFloat, RenderTextureReadWrite.Linear)
        { enableRandomWrite = true };
        rt.Create();
        return rt;
    }
}
