// Stand-in for RoR2's HurtBox and HurtBoxGroup: the colliders attacks look for, each pointing at a HealthComponent.
using UnityEngine;

namespace RoR2
{
    public class HurtBox : MonoBehaviour
    {
        public enum DamageModifier
        {
            Normal
        }

        public HealthComponent healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        public bool isBullseye;
        public bool isSniperTarget;
        public DamageModifier damageModifier;

        public Collider collider => GetComponent<Collider>();

        // The team of the health component's object.
        public TeamIndex teamIndex => healthComponent ? TeamComponent.GetObjectTeam(healthComponent.gameObject) : TeamIndex.None;

        // The point of the collider nearest to the given point (the object's position without a collider).
        internal Vector3 ClosestPoint(Vector3 point)
        {
            Collider c = collider;
            return c ? c.ClosestPoint(point) : transform.position;
        }
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes;
        public HurtBox mainHurtBox;
    }
}
