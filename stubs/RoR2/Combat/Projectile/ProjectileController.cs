// Stand-in for RoR2.Projectile's ProjectileController: owner and ghost, and contact with other colliders handed to the impact behaviours.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2.Projectile
{
    public class ProjectileController : MonoBehaviour
    {
        public GameObject ghostPrefab;
        // game: an AssetReference; here an address that is never loaded (the mod clears it).
        public string ghostPrefabAddress;
        public float procCoefficient = 1f;
        public GameObject owner;

        private readonly HashSet<Collider> _touching = new HashSet<Collider>();
        private Vector3 _lastPosition;

        private void Start()
        {
            _lastPosition = transform.position;
            if (ghostPrefab)
            {
                GameObject ghostObject = Instantiate(ghostPrefab, transform.position, transform.rotation);
                ProjectileGhostController ghostController = ghostObject.GetComponent<ProjectileGhostController>();
                if (!ghostController)
                {
                    ghostController = ghostObject.AddComponent<ProjectileGhostController>();
                }
                ghostController.authorityTransform = transform;
            }
        }

        // A collider touched now that was not touched last frame is an impact (as OnCollisionEnter).
        private void FixedUpdate()
        {
            Collider own = GetComponent<Collider>();
            if (!own)
            {
                return;
            }
            List<(Collider Other, Vector3 Point, Vector3 Normal)> contacts = new List<(Collider, Vector3, Vector3)>();
            HashSet<Collider> touchingNow = new HashSet<Collider>();
            // Unlike the game's projectiles, which take impacts from Unity's physics collision
            // callbacks, this polls every live collider each fixed step with closest-point tests,
            // so no Rigidbody or layer collision matrix is involved.
            foreach (Collider other in HostLoop.Live<Collider>())
            {
                if (!IsCandidate(other))
                {
                    continue;
                }
                if (Contact(own, other, out Vector3 point, out Vector3 normal))
                {
                    contacts.Add((other, point, normal));
                    touchingNow.Add(other);
                }
            }
            _lastPosition = transform.position;

            foreach ((Collider other, Vector3 point, Vector3 normal) in contacts)
            {
                if (_touching.Contains(other))
                {
                    continue;
                }
                ProjectileImpactInfo info = new ProjectileImpactInfo
                {
                    estimatedPointOfImpact = point,
                    estimatedImpactNormal = normal
                };
                foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
                {
                    if (behaviour is IProjectileImpactBehavior impact && behaviour && behaviour.enabled)
                    {
                        impact.OnProjectileImpact(info);
                    }
                    // An impact behaviour may destroy the projectile at once.
                    if (!this)
                    {
                        return;
                    }
                }
            }
            _touching.Clear();
            _touching.UnionWith(touchingNow);
        }

        // Not itself, not under its owner, not another projectile or a ghost.
        private bool IsCandidate(Collider other)
        {
            if (!other || !other.enabled)
            {
                return false;
            }
            Transform t = other.transform;
            if (t.IsChildOf(transform))
            {
                return false;
            }
            if (owner && t.IsChildOf(owner.transform))
            {
                return false;
            }
            for (Transform p = t; p; p = p.parent)
            {
                if (p.GetComponent<ProjectileController>() || p.GetComponent<ProjectileGhostController>())
                {
                    return false;
                }
            }
            return true;
        }

        // A sphere is swept from last frame's position (fast rocks do not pass through thin boxes); other shapes are tested where they are.
        private bool Contact(Collider own, Collider other, out Vector3 point, out Vector3 normal)
        {
            if (own is SphereCollider sphere)
            {
                Vector3 scale = HitGeometry.Abs(transform.lossyScale);
                float radius = sphere.radius * Mathf.Max(scale.x, Mathf.Max(scale.y, scale.z));
                Vector3 offset = transform.rotation * new Vector3(sphere.center.x * scale.x, sphere.center.y * scale.y, sphere.center.z * scale.z);
                Vector3 from = _lastPosition + offset;
                Vector3 to = transform.position + offset;
                // Unlike Unity's continuous collision detection, the path is sampled in steps of
                // half the radius, never under 0.05; for example 2 units of travel with radius 0.5
                // gives 2 / 0.25 = 8 samples.
                int steps = Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(from, to) / Mathf.Max(0.05f, radius * 0.5f)));
                for (int i = 1; i <= steps; i++)
                {
                    Vector3 centre = Vector3.Lerp(from, to, (float)i / steps);
                    Vector3 closest = other.ClosestPoint(centre);
                    Vector3 away = centre - closest;
                    if (away.sqrMagnitude <= radius * radius)
                    {
                        point = closest;
                        normal = away.sqrMagnitude > 1e-8f ? away.normalized : FallbackNormal(from, to);
                        return true;
                    }
                }
                point = Vector3.zero;
                normal = Vector3.up;
                return false;
            }
            if (HitGeometry.Touch(other.ClosestPoint, own.ClosestPoint, transform.position, out point))
            {
                Vector3 away = transform.position - point;
                normal = away.sqrMagnitude > 1e-8f ? away.normalized : FallbackNormal(_lastPosition, transform.position);
                return true;
            }
            normal = Vector3.up;
            return false;
        }

        private static Vector3 FallbackNormal(Vector3 from, Vector3 to)
        {
            Vector3 travel = to - from;
            return travel.sqrMagnitude > 1e-8f ? -travel.normalized : Vector3.up;
        }
    }
}
