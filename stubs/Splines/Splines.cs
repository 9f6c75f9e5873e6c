// Stand-in for Unity's spline package: knots joined by Catmull-Rom curves, evaluated by arc length, headless.
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    public struct BezierKnot
    {
        /// <summary>
        /// Unity's BezierKnot also carries TangentIn, TangentOut and Rotation; this stub keeps only
        /// the position, so its curves pass through the knots as uniform Catmull-Rom and the
        /// tangents do not shape them as in Unity.
        /// </summary>
        public float3 Position;
        public BezierKnot(float3 position) { Position = position; }
    }

    public interface ISpline : IReadOnlyList<BezierKnot>
    {
        bool Closed { get; }
    }

    public class Spline : ISpline
    {
        readonly List<BezierKnot> knots = new List<BezierKnot>();
        bool closed;
        SplinePath path;

        public bool Closed { get => closed; set { closed = value; path = null; } }
        public int Count => knots.Count;
        public BezierKnot this[int index] { get => knots[index]; set { knots[index] = value; path = null; } }
        public void Add(BezierKnot knot) { knots.Add(knot); path = null; }
        public IEnumerator<BezierKnot> GetEnumerator() => knots.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        internal SplinePath Path => path ??= new SplinePath(this, null);
    }

    // A copy of a spline with its knots moved by a matrix (usually local to world).
    public struct NativeSpline : ISpline, IDisposable
    {
        readonly BezierKnot[] knots;
        internal readonly SplinePath path;

        /// <summary>
        /// The allocator is ignored and a managed array is used, whereas Unity's NativeSpline
        /// allocates its knot and curve buffers with it.
        /// </summary>
        public NativeSpline(ISpline spline, float4x4 transform, Allocator allocator)
        {
            knots = new BezierKnot[spline.Count];
            for (int i = 0; i < knots.Length; i++) knots[i] = new BezierKnot(math.transform(transform, spline[i].Position));
            Closed = spline.Closed;
            path = null;
            path = new SplinePath(this, null);
        }

        public bool Closed { get; }
        public int Count => knots?.Length ?? 0;
        public BezierKnot this[int index] => knots[index];
        public IEnumerator<BezierKnot> GetEnumerator() => ((IEnumerable<BezierKnot>)knots).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        /// <summary>
        /// Frees nothing here, while Unity's NativeSpline releases its native buffers on Dispose.
        /// </summary>
        public void Dispose() { }
    }

    public class SplineContainer : MonoBehaviour
    {
        [SerializeField] Spline spline = new Spline();

        public Spline Spline { get => spline; set => spline = value; }

        // t runs over the spline's length in its local space; the results are in world space.
        public float3 EvaluatePosition(float t) => transform.TransformPoint(spline.Path.Position(t));
        public float3 EvaluateTangent(float t) => transform.TransformVector(spline.Path.Tangent(t));
        public float CalculateLength() => new SplinePath(spline, transform.localToWorldMatrix).Length;
    }

    public static class SplineUtility
    {
        // Samples the spline along its length, then narrows the search around the best sample.
        public static float GetNearestPoint<T>(T spline, float3 point, out float3 nearest, out float t, int resolution = 4, int iterations = 2) where T : ISpline
        {
            var path = SplinePath.Of(spline);
            int samples = Math.Max(Math.Max(8, path.Curves * 4), (int)(MathF.Sqrt(path.Length) * resolution));
            float step = 1f / samples, best = 0f, bestDist = float.MaxValue;
            for (int i = 0; i <= samples; i++) Closer(path, point, (float)i / samples, ref best, ref bestDist);
            for (int it = 0; it < iterations; it++)
            {
                float from = best - step;
                for (int i = 0; i <= 10; i++) Closer(path, point, from + step * i / 5f, ref best, ref bestDist);
                step /= 5f;
            }
            t = path.Wrap(best);
            nearest = path.Position(t);
            return MathF.Sqrt(bestDist);
        }

        static void Closer(SplinePath path, float3 point, float t, ref float best, ref float bestDist)
        {
            float d = math.lengthsq(path.Position(t) - point);
            if (d < bestDist) { bestDist = d; best = t; }
        }
    }

    // The curves through a spline's knots (uniform Catmull-Rom), with a table of lengths to evaluate by distance.
    sealed class SplinePath
    {
        const int Steps = 16;
        readonly float3[] p;
        readonly bool closed;
        readonly float[] table;

        public int Curves { get; }
        public float Length => table.Length > 0 ? table[table.Length - 1] : 0f;

        public static SplinePath Of(ISpline s) => s is Spline sp ? sp.Path : s is NativeSpline ns && ns.path != null ? ns.path : new SplinePath(s, null);

        public SplinePath(ISpline spline, float4x4? matrix)
        {
            p = new float3[spline.Count];
            for (int i = 0; i < p.Length; i++) p[i] = matrix.HasValue ? math.transform(matrix.Value, spline[i].Position) : spline[i].Position;
            closed = spline.Closed && p.Length > 2;
            Curves = p.Length < 2 ? 0 : closed ? p.Length : p.Length - 1;
            table = new float[Curves * Steps + (Curves > 0 ? 1 : 0)];
            for (int i = 1; i < table.Length; i++)
                table[i] = table[i - 1] + math.distance(Curve((i - 1) / Steps, (float)((i - 1) % Steps) / Steps), Curve((i - 1) / Steps, (float)((i - 1) % Steps + 1) / Steps));
        }

        public float Wrap(float t) => closed ? t - MathF.Floor(t) : Math.Clamp(t, 0f, 1f);

        float3 Knot(int i) => closed ? p[(i % p.Length + p.Length) % p.Length] : p[Math.Clamp(i, 0, p.Length - 1)];

        float3 Curve(int c, float u)
        {
            float3 a = Knot(c - 1), b = Knot(c), d = Knot(c + 1), e = Knot(c + 2);
            return (b * 2f + (d - a) * u + (a * 2f - b * 5f + d * 4f - e) * (u * u) + (b * 3f - a - d * 3f + e) * (u * u * u)) * 0.5f;
        }

        float3 Derivative(int c, float u)
        {
            float3 a = Knot(c - 1), b = Knot(c), d = Knot(c + 1), e = Knot(c + 2);
            return ((d - a) + (a * 2f - b * 5f + d * 4f - e) * (2f * u) + (b * 3f - a - d * 3f + e) * (3f * u * u)) * 0.5f;
        }

        // The curve and the parameter on it at a fraction t of the length.
        (int, float) Locate(float t)
        {
            float d = (t >= 1f && !closed ? 1f : Wrap(t)) * Length;
            int lo = 0, hi = table.Length - 1;
            while (hi - lo > 1) { int mid = (lo + hi) / 2; if (table[mid] <= d) lo = mid; else hi = mid; }
            float span = table[hi] - table[lo];
            float u = (lo % Steps + (span > 0f ? (d - table[lo]) / span : 0f)) / Steps;
            return (lo / Steps, u);
        }

        public float3 Position(float t)
        {
            if (Curves == 0) return p.Length == 1 ? p[0] : default;
            var (c, u) = Locate(t);
            return Curve(c, u);
        }

        public float3 Tangent(float t)
        {
            if (Curves == 0) return default;
            var (c, u) = Locate(t);
            return Derivative(c, u);
        }
    }
}
