// Stand-in for RoR2's BlastAttack: enemy hurtboxes within the radius, one per HealthComponent (its nearest), damaged with falloff.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public class BlastAttack
    {
        public enum FalloffModel
        {
            None,
            Linear,
            SweetSpot
        }

        public struct HitPoint
        {
            public HurtBox hurtBox;
            public Vector3 hitPosition;
            public float distanceSqr;
        }

        public struct Result
        {
            public int hitCount;
            public HitPoint[] hitPoints;
        }

        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex = TeamIndex.None;
        public AttackerFiltering attackerFiltering = AttackerFiltering.Default;
        public Vector3 position;
        public float radius;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public float baseDamage;
        public float baseForce;
        public Vector3 bonusForce;
        public bool crit;
        public DamageType damageType = DamageType.Generic;
        public float procCoefficient = 1f;

        // Hit points are sorted nearest first.
        public Result Fire()
        {
            Dictionary<HealthComponent, HitPoint> nearest = new Dictionary<HealthComponent, HitPoint>();
            List<HealthComponent> order = new List<HealthComponent>();
            float radiusSqr = radius * radius;
            foreach (HurtBox hurtBox in HitGeometry.Targets(attacker, teamIndex, attackerFiltering))
            {
                HealthComponent target = hurtBox.healthComponent;
                Vector3 point = hurtBox.ClosestPoint(position);
                Vector3 offset = point - position;
                float distanceSqr = offset.sqrMagnitude;
                if (distanceSqr > radiusSqr)
                {
                    continue;
                }
                if (nearest.TryGetValue(target, out HitPoint known) && known.distanceSqr <= distanceSqr)
                {
                    continue;
                }
                if (!nearest.ContainsKey(target))
                {
                    order.Add(target);
                }
                nearest[target] = new HitPoint
                {
                    hurtBox = hurtBox,
                    hitPosition = point,
                    distanceSqr = distanceSqr
                };
            }

            List<HitPoint> hits = order.Select(target => nearest[target]).OrderBy(hit => hit.distanceSqr).ToList();

            foreach (HitPoint hit in hits)
            {
                float distance = Mathf.Sqrt(hit.distanceSqr);
                float scale = Falloff(distance);
                // Only attacker, damage, crit and position reach the DamageInfo here. RoR2's
                // BlastAttack also passes force, proc coefficient, damage type and inflictor.
                hit.hurtBox.healthComponent.TakeDamage(new DamageInfo
                {
                    attacker = attacker,
                    damage = baseDamage * scale,
                    crit = crit,
                    position = hit.hitPosition
                });
            }
            return new Result { hitCount = hits.Count, hitPoints = hits.ToArray() };
        }

        private float Falloff(float distance)
        {
            switch (falloffModel)
            {
                case FalloffModel.Linear:
                    return 1f - Mathf.Clamp01(radius > 0f ? distance / radius : 0f);
                case FalloffModel.SweetSpot:
                    return distance > radius * 0.5f ? 0.25f : 1f;
                default:
                    return 1f;
            }
        }
    }
}
