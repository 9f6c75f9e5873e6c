// Stand-in for Unity's mathematics package: the vector, matrix and quaternion types and math functions the scripts use.
#pragma warning disable CS8981
using System;

namespace Unity.Mathematics
{
    public struct float3
    {
        public float x, y, z;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator *(float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);
        public static float3 operator *(float a, float3 b) => b * a;
        public static implicit operator UnityEngine.Vector3(float3 v) => new UnityEngine.Vector3(v.x, v.y, v.z);
        public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);
    }

    public struct float4
    {
        public float x, y, z, w;
        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    // Column-major like the engine's Matrix4x4, which it converts to and from.
    public struct float4x4
    {
        /// <summary>
        /// The package's float4x4 has public columns c0 to c3 and arithmetic; this one only wraps
        /// an engine matrix.
        /// </summary>
        internal UnityEngine.Matrix4x4 m;
        public static implicit operator UnityEngine.Matrix4x4(float4x4 v) => v.m;
        public static implicit operator float4x4(UnityEngine.Matrix4x4 v) => new float4x4 { m = v };
    }

    public struct quaternion
    {
        public float4 value;
        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);
        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }
        /// <summary>
        /// The package also converts the engine's Quaternion to quaternion; only this direction
        /// exists here.
        /// </summary>
        public static implicit operator UnityEngine.Quaternion(quaternion q) => new UnityEngine.Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);
    }

    public static class math
    {
        public static float abs(float x) => Math.Abs(x);
        public static float lengthsq(float3 v) => v.x * v.x + v.y * v.y + v.z * v.z;
        public static float length(float3 v) => MathF.Sqrt(lengthsq(v));
        public static float distance(float3 a, float3 b) => length(b - a);
        public static float3 transform(float4x4 m, float3 p) => m.m.MultiplyPoint3x4(p);
    }
}
