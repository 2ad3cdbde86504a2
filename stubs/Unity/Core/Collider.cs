// Stand-in for Unity's Collider, BoxCollider, SphereCollider and CapsuleCollider (UnityEngine): shapes in the
// transform's world position, rotation and lossyScale, for ClosestPoint and the Physics queries.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] private bool _enabled = true;

        /// <summary>
        /// There is no setter in this stub, unlike Unity, where enabled can be set false to switch
        /// the collider off.
        /// </summary>
        public bool enabled
        {
            get => _enabled;
        }

        /// <summary>
        /// This is read-only here, though Unity lets isTrigger be set at runtime.
        /// </summary>
        [field: SerializeField] public bool isTrigger { get; }

        // The point of the shape nearest to position (position itself when inside).
        public virtual Vector3 ClosestPoint(Vector3 position) => transform.position;

        // Nearest entry of a ray (unit direction) that starts outside the shape.
        internal virtual bool RaycastLocal(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            return false;
        }

        internal static bool RaySphere(Vector3 origin, Vector3 direction, Vector3 center, float radius, out float distance)
        {
            distance = 0f;
            var oc = origin - center;
            float b = Vector3.Dot(oc, direction);
            float c = oc.sqrMagnitude - radius * radius;
            float disc = b * b - c;
            if (c <= 0f || disc < 0f)
            {
                return false;
            }
            distance = -b - (float)Math.Sqrt(disc);
            return distance >= 0f;
        }
    }

    public class BoxCollider : Collider
    {
        /// <summary>
        /// The box centre is read-only in this stub, unlike Unity's settable BoxCollider.center.
        /// </summary>
        [field: SerializeField] public Vector3 center { get; }
        [field: SerializeField] public Vector3 size { get; set; } = Vector3.one;

        public override Vector3 ClosestPoint(Vector3 position)
        {
            // in the box's own (scaled) frame the box is axis aligned, so clamping per axis is exact
            var local = transform.InverseTransformPoint(position) - center;
            var half = size * 0.5f;
            var clamped = new Vector3(
                Mathf.Clamp(local.x, -Math.Abs(half.x), Math.Abs(half.x)),
                Mathf.Clamp(local.y, -Math.Abs(half.y), Math.Abs(half.y)),
                Mathf.Clamp(local.z, -Math.Abs(half.z), Math.Abs(half.z)));
            return clamped == local ? position : transform.TransformPoint(clamped + center);
        }

        internal override bool RaycastLocal(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            // the ray in the box frame keeps its parameter: t is still the world distance
            var o = transform.InverseTransformPoint(origin) - center;
            var d = transform.InverseTransformVector(direction);
            float[] oo = { o.x, o.y, o.z };
            float[] dd = { d.x, d.y, d.z };
            float[] hh = { Math.Abs(size.x) * 0.5f, Math.Abs(size.y) * 0.5f, Math.Abs(size.z) * 0.5f };
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            int axis = -1;
            float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dd[i]) < 1e-12f)
                {
                    if (Math.Abs(oo[i]) > hh[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (-hh[i] - oo[i]) / dd[i];
                float t2 = (hh[i] - oo[i]) / dd[i];
                if (t1 > t2)
                {
                    (t1, t2) = (t2, t1);
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    axis = i;
                    sign = dd[i] > 0f ? -1f : 1f;
                }
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax)
                {
                    return false;
                }
            }
            if (axis < 0 || tMin < 0f)
            {
                return false;
            }
            distance = tMin;
            var scale = transform.lossyScale;
            float[] ss = { scale.x, scale.y, scale.z };
            var local = new Vector3(axis == 0 ? sign : 0f, axis == 1 ? sign : 0f, axis == 2 ? sign : 0f) * (ss[axis] < 0f ? -1f : 1f);
            normal = transform.TransformDirection(local).normalized;
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        /// <summary>
        /// The sphere centre is read-only in this stub, unlike Unity's settable
        /// SphereCollider.center.
        /// </summary>
        [field: SerializeField] public Vector3 center { get; }
        [field: SerializeField] public float radius { get; set; } = 0.5f;

        private float WorldRadius
        {
            get
            {
                var s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            var c = transform.TransformPoint(center);
            float r = WorldRadius;
            var offset = position - c;
            return offset.sqrMagnitude <= r * r ? position : c + offset.normalized * r;
        }

        internal override bool RaycastLocal(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            var c = transform.TransformPoint(center);
            normal = Vector3.zero;
            if (!RaySphere(origin, direction, c, WorldRadius, out distance))
            {
                return false;
            }
            normal = (origin + direction * distance - c).normalized;
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public float radius { get; set; } = 0.5f;
        [field: SerializeField] public float height { get; set; } = 2f;
        // 0 = x, 1 = y, 2 = z
        [field: SerializeField] public int direction { get; } = 1;

        // The world segment between the two cap centres, and the world radius.
        private void Shape(out Vector3 a, out Vector3 b, out float r)
        {
            var s = transform.lossyScale;
            float sx = Math.Abs(s.x), sy = Math.Abs(s.y), sz = Math.Abs(s.z);
            var axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            float axisScale = direction == 0 ? sx : direction == 2 ? sz : sy;
            float radial = direction == 0 ? Math.Max(sy, sz) : direction == 2 ? Math.Max(sx, sy) : Math.Max(sx, sz);
            r = radius * radial;
            float half = Math.Max(height * axisScale * 0.5f - r, 0f);
            var c = transform.TransformPoint(center);
            var worldAxis = transform.rotation * axis;
            a = c - worldAxis * half;
            b = c + worldAxis * half;
        }

        private static Vector3 OnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            var ab = b - a;
            float sqr = ab.sqrMagnitude;
            float t = sqr < 1e-12f ? 0f : Mathf.Clamp01(Vector3.Dot(p - a, ab) / sqr);
            return a + ab * t;
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Shape(out var a, out var b, out float r);
            var q = OnSegment(position, a, b);
            var offset = position - q;
            return offset.sqrMagnitude <= r * r ? position : q + offset.normalized * r;
        }

        internal override bool RaycastLocal(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            Shape(out var a, out var b, out float r);
            distance = float.PositiveInfinity;
            normal = Vector3.zero;
            if ((origin - OnSegment(origin, a, b)).sqrMagnitude <= r * r)
            {
                return false;
            }
            if (RaySphere(origin, dir, a, r, out float t))
            {
                distance = Math.Min(distance, t);
            }
            if (RaySphere(origin, dir, b, r, out t))
            {
                distance = Math.Min(distance, t);
            }
            // the side of the cylinder between the caps
            var ba = b - a;
            var oa = origin - a;
            float baba = Vector3.Dot(ba, ba);
            float bard = Vector3.Dot(ba, dir);
            float baoa = Vector3.Dot(ba, oa);
            float qa = baba - bard * bard;
            if (baba > 1e-12f && qa > 1e-9f)
            {
                float qb = baba * Vector3.Dot(dir, oa) - baoa * bard;
                float qc = baba * Vector3.Dot(oa, oa) - baoa * baoa - r * r * baba;
                float h = qb * qb - qa * qc;
                if (h >= 0f)
                {
                    t = (-qb - (float)Math.Sqrt(h)) / qa;
                    float y = baoa + t * bard;
                    if (t >= 0f && y > 0f && y < baba)
                    {
                        distance = Math.Min(distance, t);
                    }
                }
            }
            if (float.IsPositiveInfinity(distance))
            {
                return false;
            }
            var point = origin + dir * distance;
            normal = (point - OnSegment(point, a, b)).normalized;
            return true;
        }
    }
}
