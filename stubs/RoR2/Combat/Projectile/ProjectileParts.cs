// Stand-in for RoR2.Projectile's ProjectileDamage and the components the mod strips (impact explosion, single-target impact, steering, target finders), which do nothing here.
using UnityEngine;

namespace RoR2.Projectile
{
    public class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public bool crit;
        public float force;
    }

    public class ProjectileImpactExplosion : MonoBehaviour
    {
    }

    public class ProjectileSingleTargetImpact : MonoBehaviour
    {
    }

    public class ProjectileSteerTowardTarget : MonoBehaviour
    {
    }

    public class ProjectileDirectionalTargetFinder : MonoBehaviour
    {
    }

    public class ProjectileSphereTargetFinder : MonoBehaviour
    {
    }

    public class ProjectileTargetComponent : MonoBehaviour
    {
    }
}
