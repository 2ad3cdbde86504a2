// Stand-in for RoR2.Projectile's ProjectileManager and FireProjectileInfo: fires an in-scene copy of a projectile prefab.
using UnityEngine;

namespace RoR2.Projectile
{
    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject owner;
        public float damage;
        public float force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public bool useSpeedOverride;
        public float speedOverride;
    }

    public class ProjectileManager
    {
        public static ProjectileManager instance { get; } = new ProjectileManager();

        // Copy at position/rotation with owner, damage, crit, force, the owner's team and the speed override.
        public void FireProjectile(FireProjectileInfo fireProjectileInfo)
        {
            FireProjectileInfo info = fireProjectileInfo;
            if (!info.projectilePrefab)
            {
                return;
            }
            GameObject projectile = Object.Instantiate(info.projectilePrefab, info.position, info.rotation);

            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            if (controller)
            {
                controller.owner = info.owner;
            }

            TeamFilter teamFilter = projectile.GetComponent<TeamFilter>();
            if (!teamFilter)
            {
                teamFilter = projectile.AddComponent<TeamFilter>();
            }
            teamFilter.teamIndex = TeamComponent.GetObjectTeam(info.owner);

            // Only damage, force and crit are copied. The info's damageColorIndex is never used
            // here, while RoR2 also hands it to ProjectileDamage.
            ProjectileDamage damage = projectile.GetComponent<ProjectileDamage>();
            if (damage)
            {
                damage.damage = info.damage;
                damage.force = info.force;
                damage.crit = info.crit;
            }

            ProjectileSimple simple = projectile.GetComponent<ProjectileSimple>();
            if (simple && info.useSpeedOverride)
            {
                simple.desiredForwardSpeed = info.speedOverride;
            }
        }
    }
}
