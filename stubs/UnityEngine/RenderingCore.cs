// Stand-in for the Unity engine's UnityEngine.Rendering types: settings enums, GPU readback of the kept texels, and a render pipeline that renders nothing.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }

    public struct ScriptableRenderContext { }

    // Nothing raises these: no camera renders.
    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
    }

    public abstract class RenderPipeline
    {
        /// <summary>
        /// Always false here, so callers never submit a render request; in Unity this reports
        /// whether the active pipeline supports the given request type.
        /// </summary>
        public static bool SupportsRenderRequest<RequestData>(Camera camera, RequestData data) => false;
        public static void SubmitRenderRequest<RequestData>(Camera camera, RequestData data) { }
    }

    // The texels are taken when asked for; the callback runs at the end of the frame (after the scripts' updates).
    public struct AsyncGPUReadbackRequest
    {
        readonly byte[] data;
        readonly bool error;

        internal AsyncGPUReadbackRequest(byte[] data, int width, int height)
        {
            this.data = data;
            error = data == null;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Always true because the texels are copied when the request is made, unlike Unity, where
        /// a request completes a few frames later.
        /// </summary>
        public bool done => true;
        public bool hasError => error;
        public int width { get; }
        public int height { get; }
        public int layerCount => 1;
        public int layerDataSize => data?.Length ?? 0;

        public NativeArray<T> GetData<T>(int layer = 0) where T : struct
        {
            if (error) throw new InvalidOperationException("Cannot access the data as the readback has an error.");
            if (layer != 0) throw new ArgumentException("Layer index is out of range.", nameof(layer));
            return new NativeArray<T>(MemoryMarshal.Cast<byte, T>(data).ToArray(), Allocator.Temp);
        }
    }

    public static class AsyncGPUReadback
    {
        static readonly List<(AsyncGPUReadbackRequest request, Action<AsyncGPUReadbackRequest> callback)> pending = new List<(AsyncGPUReadbackRequest, Action<AsyncGPUReadbackRequest>)>();
        static bool hooked;

        public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex = 0, Action<AsyncGPUReadbackRequest> callback = null)
        {
            // Any mip level other than 0 gives an error request here, whereas Unity reads back the
            // requested mip.
            var request = src == null || mipIndex != 0 ? new AsyncGPUReadbackRequest(null, 0, 0) : new AsyncGPUReadbackRequest(src.RawBytes(), src.width, src.height);
            if (callback != null)
            {
                pending.Add((request, callback));
                if (!hooked) { hooked = true; Engine.AfterFrame += Deliver; }
            }
            return request;
        }

        static void Deliver()
        {
            var due = pending.ToArray();
            pending.Clear();
            foreach (var (request, callback) in due)
            {
                try { callback(request); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
