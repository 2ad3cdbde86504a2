// Stand-in for RoR2.Projectile's impact interface and data (IProjectileImpactBehavior, ProjectileImpactInfo).
using UnityEngine;

namespace RoR2.Projectile
{
    public struct ProjectileImpactInfo
    {
        public Vector3 estimatedPointOfImpact;
        public Vector3 estimatedImpactNormal;
    }

    public interface IProjectileImpactBehavior
    {
        void OnProjectileImpact(ProjectileImpactInfo impactInfo);
    }
}
