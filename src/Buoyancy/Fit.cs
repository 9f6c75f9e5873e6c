using System.Collections.Generic;
using UnityEngine;

namespace Buoyancy
{
    /// <summary>
    /// Fits the water surface under a floating body.
    /// </summary>
    public static class Fit
    {
        /// <summary>
        /// Least-squares plane through the points, taken as heights over x and z: the center is their
        /// mean and the normal points up. Points that span no area give a flat plane.
        /// </summary>
        public static void Plane(List<Vector3> points, out Vector3 center, out Vector3 normal)
        {
            center = Vector3.zero;
            foreach (Vector3 p in points) center += p;
            center /= Mathf.Max(1, points.Count);

            float xx = 0f, xz = 0f, zz = 0f, xy = 0f, zy = 0f;
            foreach (Vector3 p in points)
            {
                Vector3 d = p - center;
                xx += d.x * d.x; xz += d.x * d.z; zz += d.z * d.z;
                xy += d.x * d.y; zy += d.z * d.y;
            }
            float det = xx * zz - xz * xz;
            if (Mathf.Abs(det) < 1e-6f)
            {
                normal = Vector3.up;
                return;
            }
            // Slopes of y = a x + b z through the center.
            float a = (xy * zz - zy * xz) / det;
            float b = (zy * xx - xy * xz) / det;
            normal = new Vector3(-a, 1f, -b).normalized;
        }
    }
}
