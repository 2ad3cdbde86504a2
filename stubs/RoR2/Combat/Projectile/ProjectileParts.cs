// Stand-in for RoR2.Projectile's ProjectileDamage and the components the mod strips (impact explosion, single-target impact, steering, target finders), which only hold data here.
using UnityEngine;

namespace RoR2.Projectile
{
    public class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public bool crit;
        public float force;
        public DamageColorIndex damageColorIndex = DamageColorIndex.Default;
        public DamageType damageType = DamageType.Generic;
    }

    public class ProjectileImpactExplosion : MonoBehaviour
    {
        public float blastRadius;
        public float blastDamageCoefficient = 1f;
        public float lifetime;
    }

    public class ProjectileSingleTargetImpact : MonoBehaviour
    {
        public bool destroyOnWorld;
    }

    public class ProjectileSteerTowardTarget : MonoBehaviour
    {
        public float rotationSpeed;
    }

    public class ProjectileDirectionalTargetFinder : MonoBehaviour
    {
        public float lookRange;
        public float lookCone;
    }

    public class ProjectileSphereTargetFinder : MonoBehaviour
    {
        public float lookRange;
    }

    public class ProjectileTargetComponent : MonoBehaviour
    {
        public Transform target;
    }
}
