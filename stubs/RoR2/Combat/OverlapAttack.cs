// Stand-in for RoR2's OverlapAttack: enemy hurtboxes that reach into a hitbox's box, each HealthComponent once per attack.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public class OverlapAttack
    {
        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex = TeamIndex.None;
        public AttackerFiltering attackerFiltering = AttackerFiltering.Default;
        public float damage = 1f;
        public bool isCrit;
        public float procCoefficient = 1f;
        public HitBoxGroup hitBoxGroup;
        public float pushAwayForce;
        public Vector3 forceVector;
        public DamageType damageType = DamageType.Generic;

        // Health components this attack has hit (or been told to skip).
        private readonly List<HealthComponent> _ignoredHealthComponents = new List<HealthComponent>();

        // game: spelled with a lower-case 'a'.
        public void addIgnoredHitList(HealthComponent healthComponent)
        {
            if (healthComponent && !_ignoredHealthComponents.Contains(healthComponent))
            {
                _ignoredHealthComponents.Add(healthComponent);
            }
        }

        // Hits every new enemy hurtbox overlapping a hitbox; true if any was hit.
        public bool Fire(List<HurtBox> hitResults = null)
        {
            if (!hitBoxGroup || hitBoxGroup.hitBoxes == null)
            {
                return false;
            }
            List<HurtBox> targets = HitGeometry.Targets(attacker, teamIndex, attackerFiltering);
            List<HurtBox> newHits = new List<HurtBox>();
            foreach (HitBox hitBox in hitBoxGroup.hitBoxes)
            {
                if (!hitBox || !hitBox.enabled || !hitBox.gameObject.activeInHierarchy)
                {
                    continue;
                }
                Transform t = hitBox.transform;
                Vector3 centre = t.position;
                Quaternion rotation = t.rotation;
                Vector3 half = HitGeometry.Abs(t.lossyScale) * 0.5f;
                foreach (HurtBox hurtBox in targets)
                {
                    HealthComponent target = hurtBox.healthComponent;
                    if (_ignoredHealthComponents.Contains(target))
                    {
                        continue;
                    }
                    bool touches = HitGeometry.Touch(
                        hurtBox.ClosestPoint,
                        p => HitGeometry.ClosestPointOnBox(p, centre, rotation, half),
                        centre,
                        out Vector3 _);
                    if (touches)
                    {
                        _ignoredHealthComponents.Add(target);
                        newHits.Add(hurtBox);
                    }
                }
            }

            foreach (HurtBox hurtBox in newHits)
            {
                Vector3 position = hurtBox.transform.position;
                // Only attacker, damage, crit and position reach the DamageInfo. Inflictor,
                // procCoefficient, force, pushAwayForce and damageType are ignored here, though
                // RoR2's OverlapAttack passes them on.
                hurtBox.healthComponent.TakeDamage(new DamageInfo
                {
                    attacker = attacker,
                    damage = damage,
                    crit = isCrit,
                    position = position
                });
                hitResults?.Add(hurtBox);
            }
            return newHits.Count > 0;
        }
    }
}
