// Stand-in for Unity's Physics queries (UnityEngine): Raycast against the Box, Sphere and
// Capsule colliders of live scene objects; Ray, RaycastHit, LayerMask. No solver.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity also defines Collide = 2. Here UseGlobal always lets trigger colliders be hit, which
    /// matches Unity only while its queriesHitTriggers setting is true (its default).
    /// </summary>
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        /// <summary>
        /// This is fixed at (0, -30, 0) and read-only in this stub, while Unity's default is (0,
        /// -9.81, 0) and can be set.
        /// </summary>
        public static Vector3 gravity { get; } = new Vector3(0f, -30f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            var dir = direction.normalized;
            if (dir.sqrMagnitude == 0f)
            {
                return false;
            }
            bool found = false;
            foreach (var collider in Candidates(layerMask, queryTriggerInteraction))
            {
                if (collider.RaycastLocal(origin, dir, out float distance, out var normal) && distance <= maxDistance
                    && (!found || distance < hitInfo.distance))
                {
                    found = true;
                    hitInfo = new RaycastHit { point = origin + dir * distance, normal = normal, distance = distance, collider = collider };
                }
            }
            return found;
        }

        private static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction triggers)
        {
            foreach (var collider in HostLoop.Live<Collider>())
            {
                if (collider.enabled && (layerMask & (1 << collider.gameObject.layer)) != 0
                    && !(collider.isTrigger && triggers == QueryTriggerInteraction.Ignore))
                {
                    yield return collider;
                }
            }
        }
    }

    public struct Ray
    {
        private Vector3 _origin;
        private Vector3 _direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            _origin = origin;
            _direction = direction.normalized;
        }

        public Vector3 origin
        {
            get => _origin;
        }

        public Vector3 direction
        {
            get => _direction;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    public struct LayerMask
    {
        private int _mask;

        public static implicit operator int(LayerMask mask) => mask._mask;

        public static implicit operator LayerMask(int intVal) => new LayerMask { _mask = intVal };
    }
}
